/*
 * Downloads shared files that Melleno holds for an application into a local folder and marks their
 * shipments as used. Execute checks the parameters and lists the files currently valid for
 * receipt. It saves the files the TrackFilesService says still need saving, then sets status
 * WYKORZYSTANA on each shipment that had a file saved in this run. Each async step is awaited
 * synchronously, and its errors are logged rather than thrown. Once the parameters pass, Execute
 * returns true even if listing, saving or status changes fail.
 */
using Dravodor.AutoUpdater.MellenoNetModules.Dto;
using Dravodor.AutoUpdater.MellenoNetModules.Services;
using Dravodor.AutoUpdater.MellenoNetModules.Utils;
using MelleNo2Klient;
using FensaRio;
using FensaRio.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dravodor.AutoUpdater.MellenoNetModules
{
    public class MellenoPobierzPlikiWspoldzieloneModule : MellenoModuleBase
    {
        public override bool Execute(string jsonParams, string propertyContext = null)
        {
            var parameters = DeserializeParameters<MellenoPobierzPlikiWspoldzieloneParametersDto>(jsonParams);
            // A null parameters object also ends here and returns false.
            if (string.IsNullOrEmpty(parameters?.ApplicationId))
            {
                LogError("Bład konfiguracji - brak id aplikacji");
                return false;
            }
            if (string.IsNullOrEmpty(parameters?.TempFolder))
            {
                LogError("Bład konfiguracji - brak folderu zapisu plików");
                return false;
            }

            // The same instance id, possibly null, is sent with both the listing and the status
            // changes.
            var instanceId = Host.GetProperty<string>("Melleno.InstanceId");
            var listaPlikow = PobierzListePlikowWspoldzielonych(parameters.ApplicationId, parameters.PackageType, instanceId).GetAwaiter().GetResult();

            // A listing error yields an empty list, so the run ends as if nothing was shared.
            if (listaPlikow.Count > 0)
            {
                ZapiszPliki(parameters.TempFolder, listaPlikow).GetAwaiter().GetResult();

                // Only files flagged CzyZapisany by ZapiszPliki count, so files skipped as already
                // saved do not change their shipment's status.
                var idPrzesylki = PobierzListePrzesylekDoZmianyStatusu(listaPlikow);
                if (idPrzesylki?.Count > 0)
                {
                    // Status WYKORZYSTANA is set for each package; a failure on one does not stop
                    // the rest.
                    ZmienStatusPrzesylek(instanceId, MellenoConsts.Status.WYKORZYSTANA, idPrzesylki).GetAwaiter().GetResult();
                }
            }

            return true;
        }

        /// <summary>
        /// Never throws: a failed result or an exception is logged and returns an empty list. Each
        /// returned entry starts with CzyZapisany set to false.
        /// </summary>
        private async Task<List<MellenoPlikInfoDto>> PobierzListePlikowWspoldzielonych(string applicationId, string packageType, string instanceId)
        {
            try
            {
                // Package type defaults to "AKT". Only shipments valid now are requested (valid from
                // up to now, valid to from now on), both bounds taken at call time.
                var result = await Melleno2Klient.ListaPlikowTyped(
                    idPrzesylki: null,
                    plikNazwa: null,
                    plikTyp: null,
                    plikWersja: null,
                    typPrzesylki: packageType ?? "AKT",
                    idAplikacjiZrodlo: null,
                    idAplikacjiCel: applicationId,
                    wersja: null,
                    wersjaPoprzednia: null,
                    kierunek: MellenoConsts.Kierunek.ODBIOR,
                    dataOdbWysPoczatek: null,
                    dataOdbWysKoniec: null,
                    dataWykOdPoczatek: null,
                    dataWykOdKoniec: DateTime.Now,
                    dataWykDoPoczatek: DateTime.Now,
                    dataWykDoKoniec: null,
                    dataWpisuPoczatek: null,
                    dataWpisuKoniec: null,
                    status: null,
                    crc: null,
                    idInstalacji: instanceId);

                if (!result.IsSuccess)
                {
                    LogError("Błąd pobrania listy plików:" + result.Error?.ToString());
                    return new List<MellenoPlikInfoDto>();
                }

                return result.Value.Pliki.Select(p => new MellenoPlikInfoDto()
                {
                    NazwaPliku = p.Nazwa,
                    IdPliku = p.IdPliku,
                    IdPrzesylki = p.IdPrzesylki,
                    CzyZapisany = false
                }).ToList();
            }
            catch (Exception ex)
            {
                LogError("Błąd pobierania listy plików:" + ex.Message);
                return new List<MellenoPlikInfoDto>();
            }
        }

        private async Task ZapiszPliki(string destFolder, List<MellenoPlikInfoDto> listaPlikow)
        {
            try
            {
                if ((listaPlikow?.Count ?? 0) == 0)
                {
                    return;
                }
                if (string.IsNullOrEmpty(destFolder))
                {
                    LogWarning("Błąd zapisu plików: nie określono folderu zapisu plików");
                    return;
                }

                // A relative folder resolves against the application base directory, while
                // Path.Combine keeps an absolute one as given. CreateDirectory does nothing when
                // the folder already exists.
                var directoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, destFolder);
                Directory.CreateDirectory(directoryPath);
                var trackFilesService = TrackFilesService.GetInstance(loggerFactory.CreateLogger("TrackFilesService"), "TrackedFilesInfo.json");

                foreach (var plik in listaPlikow)
                {
                    // Files the tracker says need no save are not downloaded. Their record is
                    // still refreshed below with SavedOnDisk true and a new
                    // LastSeenInLocalMellenoDb.
                    if (trackFilesService.ShouldSaveFile(plik.IdPliku))
                    {

                        var result = await Melleno2Klient.ZapiszPlik(plik.IdPliku, directoryPath);
                        if (result.IsSuccess)
                        {
                            // Marking the file as saved is what makes its shipment eligible for
                            // the status change.
                            plik.CzyZapisany = result.IsSuccess;
                            trackFilesService.AddOrUpdate(new TrackedFileInfo
                            {
                                FileName = plik.NazwaPliku,
                                Id = plik.IdPliku,
                                LastSeenInLocalMellenoDb = DateTime.Now,
                                SavedOnDisk = true
                            });
                        }
                        else
                        {
                            LogError("Błąd zapisu pliku [{0} | {1}]:{2}", plik.NazwaPliku, plik.IdPliku, result.Error);
                            // A failed download is recorded with SavedOnDisk false; whether it is
                            // tried again is up to ShouldSaveFile.
                            trackFilesService.AddOrUpdate(new TrackedFileInfo
                            {
                                FileName = plik.NazwaPliku,
                                Id = plik.IdPliku,
                                LastSeenInLocalMellenoDb = DateTime.Now,
                                SavedOnDisk = false
                            });
                        }
                    }
                    else
                    {
                        trackFilesService.AddOrUpdate(new TrackedFileInfo
                        {
                            FileName = plik.NazwaPliku,
                            Id = plik.IdPliku,
                            LastSeenInLocalMellenoDb = DateTime.Now,
                            SavedOnDisk = true
                        });
                    }
                }
                // The count covers all listed files, including skipped and failed ones.
                LogInfo("Listę plików zapisano do folderu | ilość plików = {0}", listaPlikow?.Count ?? 0);
            }
            catch (Exception ex)
            {
                // An exception stops the loop, but files already saved keep their flag, so Execute
                // still changes the status of their shipments.
                LogError(ex, "Błąd zapisu listy plików:{0}", ex.Message);
            }
        }

        /// <summary>
        /// Sets the status one shipment at a time. An error result is logged and the loop goes on,
        /// while an exception ends the loop for the remaining ids.
        /// </summary>
        private async Task ZmienStatusPrzesylek(string instanceId, string nowyStatus, List<string> listaPrzesylek)
        {
            try
            {
                if ((listaPrzesylek?.Count ?? 0) == 0)
                {
                    return;
                }

                foreach (var idPrzesylki in listaPrzesylek)
                {
                    var result = await Melleno2Klient.StatusPrzesylki(idPrzesylki, instanceId, nowyStatus);
                    if (result.IsSuccess)
                    {
                        LogInfo("Zmiana statusu przesyłki | idPrzesylki = {0} | status = {1}", idPrzesylki, nowyStatus);
                    }
                    else
                    {
                        LogError("Błąd zmiany statusu przesyłki [{0}]:{1}", idPrzesylki, result.Error);

                    }
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "Błąd zmiany statusu przesyłki:{0}", ex.Message);
            }
        }

        /// <summary>
        /// Example: shipment S1 with file A saved and file B not saved, plus S2 with no saved file,
        /// gives [S1]; S1 appears once because of Distinct. A null list returns null, which the ?.
        /// check in Execute treats as nothing to do.
        /// </summary>
        private static List<string> PobierzListePrzesylekDoZmianyStatusu(List<MellenoPlikInfoDto> listaPlikow)
        {
            if (listaPlikow == null)
            {
                return null;
            }

            return listaPlikow
                .GroupBy(x => new { x.IdPrzesylki, x.IdPliku })
                .Where(g => g.Any(x => x.CzyZapisany))
                .Select(g => g.Key.IdPrzesylki)
                .Distinct()
                .ToList();
        }
    }
}

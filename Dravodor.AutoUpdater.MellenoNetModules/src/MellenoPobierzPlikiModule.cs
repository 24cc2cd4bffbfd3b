/*
 * Downloads the files that Melleno holds for one target application and then marks their packages
 * as used. Execute checks ApplicationId and TempFolder and reads the instance id from a host
 * property. It then lists received files with status DO_WYKORZYSTANIA, saves each one into a
 * folder under the application base directory, and sets WYKORZYSTANA on every package whose files
 * were all saved. Each async step is blocked on with GetAwaiter().GetResult(), so the steps run
 * strictly in order and status changes only follow finished saves. Execute returns false only on
 * missing configuration; API and per-file failures are logged and it still returns true.
 */
using Dravodor.AutoUpdater.MellenoNetModules.Dto;
using Dravodor.AutoUpdater.MellenoNetModules.Utils;
using FensaRio.Model;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Dravodor.AutoUpdater.MellenoNetModules
{
    /// <summary>
    /// Pobiera pliki z platformy MelleNo (przesyłki od Instytucji) i rekordy umowy.
    /// </summary>
    public class MellenoPobierzPlikiModule : MellenoModuleBase
    {
        public override bool Execute(string jsonParams, string propertyContext = null)
        {
            var parameters = DeserializeParameters<MellenoPobierzPlikiParametersDto>(jsonParams);

            // The null-conditional also covers a null deserialization result, which is then
            // reported as a missing application id.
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

            // Whatever value is here, null included, is passed unchanged to both the list call and
            // the status call.
            string instanceId = Host.GetProperty<string>("Melleno.InstanceId");
            
            // Pobieramy listę plików bezpośrednio z API
            var filesToDownload = PobierzListePlikowTyped(parameters.ApplicationId, parameters.PackageType, instanceId).GetAwaiter().GetResult();
            
            // A failed list call also lands here as an empty list, so in that case nothing is
            // saved and no status changes.
            if (filesToDownload.Count > 0)
            {
                // Czekamy na zakończenie zapisu przed zmianą statusu przesyłki
                ZapiszPliki(parameters.TempFolder, filesToDownload).GetAwaiter().GetResult();

                // Example: if files A and B of package P1 are saved but file C of P2 fails, only
                // P1 is returned. P2 keeps DO_WYKORZYSTANIA, so its files are listed again on the
                // next run.
                var listaPrzesylekDoZmianyStatusu = PobierzListePrzesylekDoZmianyStatusu(filesToDownload);
                if ((listaPrzesylekDoZmianyStatusu?.Count ?? 0) > 0)
                {
                    ZmienStatusPrzesylek(instanceId, MellenoConsts.Status.WYKORZYSTANA, listaPrzesylekDoZmianyStatusu).GetAwaiter().GetResult();
                }
            }

            return true;
        }

        /// <summary>
        /// Pobiera listę plików z API i mapuje ją do MellenoPlikInfoDto.
        /// </summary>
        private async Task<List<MellenoPlikInfoDto>> PobierzListePlikowTyped(string applicationId, string packageType, string instanceId)
        {
            // Only the target application, the package type, the receive direction, status
            // DO_WYKORZYSTANIA and the installation id filter the query; every other filter is
            // null.
            var response = await Melleno2Klient.ListaPlikowTyped(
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
                dataWykOdKoniec: null,
                dataWykDoPoczatek: null,
                dataWykDoKoniec: null,
                dataWpisuPoczatek: null,
                dataWpisuKoniec: null,
                status: MellenoConsts.Status.DO_WYKORZYSTANIA,
                crc: null,
                idInstalacji: instanceId);

            // A failed call is logged and becomes an empty list, which Execute treats as nothing
            // to do.
            if (!response.IsSuccess) {
                LogError("Błąd pobrania listy plików:" + response.Error);
                return new List<MellenoPlikInfoDto>();
            }

            LogInfo("Pobrano listę plików | ilość = {0}", response.Value.Pliki?.Count ?? 0);

            // Mapowanie z typowanego PlikSzczegoly na nasz wewnętrzny MellenoPlikInfoDto
            return response.Value.Pliki?.Select(p => new MellenoPlikInfoDto
            {
                
                CzyZapisany = false,
                IdPliku = p.IdPliku,
                IdPrzesylki = p.IdPrzesylki,
                NazwaPliku = p.Nazwa
            }).ToList() ?? new List<MellenoPlikInfoDto>();
        }

        

        /// <summary>
        /// Saves the files one at a time, awaiting each, and records the outcome in each entry's
        /// CzyZapisany, which PobierzListePrzesylekDoZmianyStatusu reads afterwards.
        /// </summary>
        private async Task ZapiszPliki(string destFolder, List<MellenoPlikInfoDto> listaPlikow)
        {
            try
            {
                if ((listaPlikow?.Count ?? 0) == 0) return;

                if (string.IsNullOrEmpty(destFolder))
                {
                    LogWarning("Błąd zapisu plików: nie określono folderu zapisu plików");
                    return;
                }

                // Create the full path to the folder
                var directoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, destFolder);
                // Creates any missing parent folders and does nothing if the folder already
                // exists.
                Directory.CreateDirectory(directoryPath);

                foreach (var plik in listaPlikow)
                {
                    var result = await Melleno2Klient.ZapiszPlik(plik.IdPliku, directoryPath);
                    plik.CzyZapisany = result.IsSuccess;

                    if (result.IsSuccess == false)
                        LogError("Błąd zapisu pliku [{0} | {1}]:{2}", plik.NazwaPliku, plik.IdPliku, result.Error);
                }

                // The count logged is the number of listed files, not the number of successful
                // saves.
                LogInfo("Listę plików zapisano do folderu | ilość plików = {0}", listaPlikow?.Count ?? 0);
            }
            catch (Exception ex)
            {
                // An exception stops the loop, so the remaining entries keep CzyZapisany false and
                // their packages are not marked used.
                LogError("Błąd zapisu listy plików:" + ex.Message);
            }
        }

        /// <summary>
        /// Zmienia status przesyłek zdefiniowanych w liście plików.
        /// </summary>
        private async Task ZmienStatusPrzesylek(string instanceId, string nowyStatus, List<string> listaPrzesylek)
        {
            try
            {
                if ((listaPrzesylek?.Count ?? 0) == 0) return;

                // Packages are updated one by one; a failed update is logged and the loop
                // continues with the next package.
                foreach (var przesylka in listaPrzesylek)
                {
                    var result = await Melleno2Klient.StatusPrzesylki(przesylka, instanceId, nowyStatus);
                    if (result.IsSuccess)
                    {
                        LogInfo("Zmiana statusu przesyłki | idPrzesylki = {0} | status = {1}", przesylka, nowyStatus);
                    }
                    else
                    {
                        LogError("Błąd zmiany statusu przesyłki [{0}]:{1}", przesylka, result.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining updates, and the packages not yet reached keep
                // their current status.
                LogError(ex, "Błąd zmiany statusu przesyłki: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Groups the files by IdPrzesylki and keeps a package id only if every file in that group
        /// was saved. Returns null for null input.
        /// </summary>
        private static List<string> PobierzListePrzesylekDoZmianyStatusu(List<MellenoPlikInfoDto> listaPlikow)
        {
            if (listaPlikow is null)
                return null;

            return listaPlikow
                .GroupBy(x => x.IdPrzesylki)
                .Where(g => g.All(x => x.CzyZapisany))
                .Select(g => g.Key)
                .Distinct()
                .ToList();
        }

    }

}

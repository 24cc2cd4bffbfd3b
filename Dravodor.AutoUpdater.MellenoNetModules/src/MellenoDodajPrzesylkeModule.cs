/*
 * Sends existing local files to Melleno as one shipment. Execute expands variables and a {date-N}
 * token in the deserialized name and paths, then builds a DodajPrzesylke request holding only
 * files that exist, each once. It sends the request synchronously with the instance id from
 * Melleno.InstanceId. It returns false only when the server reports an error; success and the
 * no-files case both return true.
 */
using Dravodor.AutoUpdater.Interface;
using Dravodor.AutoUpdater.MellenoNetModules.Dto;
using Dravodor.AutoUpdater.MellenoNetModules.Utils;
using FensaRio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using IOFile = System.IO.File;
using IOPath = System.IO.Path;

namespace Dravodor.AutoUpdater.MellenoNetModules
{
    public class MellenoDodajPrzesylkeModule : MellenoModuleBase, IAutoUpdaterModule
    {
        /// <summary>
        /// Matches one {date-N} token with N of one or two digits; because the prefix is greedy,
        /// only the last of two tokens is replaced. For "log_{date-1}.txt" the prefix is "log_",
        /// days is 1 and the suffix is ".txt".
        /// </summary>
        private readonly static Regex daysMatch = new Regex(@"(?<prefix>.*)\{date-(?<days>\d{1,2})\}(?<suffix>.*)");

        public override bool Execute(string jsonParams, string propertyContext = null)
        {
            var parameters = DeserializeParameters<MellenoDodajPrzesylkeParametersDto>(jsonParams);
            // Expansion must come before building the request, because file existence is checked
            // on the expanded paths.
            FillVariables(parameters);

            var instanceId = Host.GetProperty<string>("Melleno.InstanceId");
            var request = CreateRequestTyped(parameters, instanceId, out var numberOfFiles);

            if (numberOfFiles > 0)
            {
                var result = Melleno2Klient.DodajPrzesylkeTyped(request).GetAwaiter().GetResult();
                if (result.IsSuccess)
                {
                    LogInfo("Wysłano {0} plików w przesyłce o ID {1}", numberOfFiles, result.Value);
                    return true;
                }

                LogError("Błąd dodawania przesyłki: {0}, Xml: {1}", result.Error, request.SerializeToXml());
                return false;
            }
            LogWarning("Brak plików do wysłania. Błąd w nazwach plików do wysłania lub pliki nie istnieją.");
            return true;
        }

        private DodajPrzesylke CreateRequestTyped(MellenoDodajPrzesylkeParametersDto parameters, string instanceId, out int numberOfFiles)
        {
            numberOfFiles = 0;

            var request = new DodajPrzesylke
            {
                IdAplikacjiZrodlo = parameters.ApplicationId,
                IdAplikacjiCel = MellenoConsts.MellenoApp.MELLENO_ID_APLIKACJI,
                IdInstalacji = instanceId,
                Nazwa = parameters.Name,
                TypPrzesylki = parameters.Type,
                DataWykOd = DateTime.Today,
                DataWys = DateTime.Today,
                Pliki = new DodajPrzesylkePliki()
            };

            var pliki = new List<DodajPrzesylkePlik>();
            // A missing file list counts as no files, so the run ends as "nothing to send".
            foreach (var fileRaw in parameters.Pliki ?? Array.Empty<string>())
            {
                string fileName = fileRaw;
                // Relative paths resolve against the process working directory, not the
                // application folder.
                if (!IOPath.IsPathRooted(fileRaw))
                {
                    fileName = IOPath.Combine(Environment.CurrentDirectory, fileRaw);
                }

                // Missing files are skipped without a log entry. The duplicate check compares full
                // paths as ordinal strings, so paths differing only in case count as different
                // files.
                if (IOFile.Exists(fileName) &&
                    !pliki.Any(p => p.Nazwa == fileName))
                {
                    // The type is the upper-case extension without its dot, cut to three
                    // characters: "report.xlsx" gives "XLS", and a file with no extension gives an
                    // empty type.
                    string fileExtension = IOPath.GetExtension(fileName).ToUpper().TrimStart('.');
                    if (fileExtension.Length > 3)
                    {
                        fileExtension = fileExtension.Substring(0, 3);
                    }

                    pliki.Add(new DodajPrzesylkePlik
                    {
                        Nazwa = fileName,
                        Typ = fileExtension
                    });
                    numberOfFiles++;
                }
            }

            request.Pliki.Plik = pliki.ToArray();
            return request;
        }

        private static void FillVariables(MellenoDodajPrzesylkeParametersDto parameters)
        {
            parameters.Name = SetupVariables(parameters.Name);

            if (parameters.Pliki != null)
            {
                for (var i = 0; i < parameters.Pliki.Length; i++)
                {
                    parameters.Pliki[i] = SetupVariables(parameters.Pliki[i]);

                    var match = daysMatch.Match(parameters.Pliki[i]);
                    if (match.Success && int.TryParse(match.Groups["days"].ToString(), out var days))
                    {
                        // The date is local now minus N days in yyyyMMdd form, so {date-1} gives
                        // yesterday; this runs after SetupVariables, so a variable may itself
                        // produce the token.
                        var date = DateTime.Now.AddDays(-days).ToString("yyyyMMdd");
                        parameters.Pliki[i] = $"{match.Groups["prefix"]}{date}{match.Groups["suffix"]}";
                    }
                }
            }
        }
    }
}

/*
 * Runs Melleno2Klient.Wymiana for one installation id, logs the outcome and returns true on
 * success and false otherwise. The id comes from the MellenoParameters section of the JSON when it
 * is not blank, else from the "Melleno.InstanceId" host property.
 */
using Dravodor.AutoUpdater.MellenoNetModules.Dto;
using Dravodor.AutoUpdater.Interface;

namespace Dravodor.AutoUpdater.MellenoNetModules
{
    public class MellenoWymianaModule : MellenoModuleBase, IAutoUpdaterModule
    {
        public override bool Execute(string jsonParams, string propertyContext = null)
        {
            var parameters = DeserializeParameters<WymianaParametersDto>(jsonParams);
            // Parameters are expected to contain MellenoParameters; the DTO default only applies
            // when the JSON omits the property.
            parameters.MellenoParameters.InstanceId = GetMellenoInstanceId(parameters.MellenoParameters);

            // Blocks until the call finishes; if both sources give null, null is passed through
            // unchanged.
            var result = Melleno2Klient.Wymiana(parameters.MellenoParameters.InstanceId).GetAwaiter().GetResult();

            if (result.IsSuccess)
            {
                LogInfo("OK");
                return true;
            }
            else {
                LogError("Blad wymiany: {0}", result.Error);
                return false;
            }
        }

        private string GetMellenoInstanceId(MellenoParametersDto mellenoParameters)
        {
            // Whitespace-only counts as missing, so an id of "  " falls back to the host property.
            if (!string.IsNullOrWhiteSpace(mellenoParameters.InstanceId))
            {
                return mellenoParameters.InstanceId;                
            }
            else
            {
                return Host.GetProperty<string>("Melleno.InstanceId");
            }
        }
    }
}

namespace Dravodor.AutoUpdater.MellenoNetModules.Dto
{
    /// <summary>
    /// Initialized so a missing MellenoParameters section still yields an object.
    /// </summary>
    public class WymianaParametersDto
    {
        public MellenoParametersDto MellenoParameters { get; set; } = new MellenoParametersDto();
    }
}

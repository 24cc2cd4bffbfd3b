/*
 * Enumerates the two licence models, global and individual.
 */
namespace FensaRio
{
    public enum ModelLicencji
    {
        Globalny,
        Indywidualny
    }
}

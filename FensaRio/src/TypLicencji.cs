/*
 * Enumerates the four licence types a licence can have.
 */
namespace FensaRio
{
    public enum TypLicencji
    {
        BiuroRachunkowe,
        Jednofirmowa,
        Specjalna,
        Wielofirmowa
    }
}

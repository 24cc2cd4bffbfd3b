/*
 * Groups short string status codes as compile-time constants, usable in switch cases.
 */
namespace MelleNo2Klient
{
    public static class PrzesylkaStatus
    {
        public const string DoWykorzystania = "DOW";
        public const string Pobrana = "POB";
        public const string InformacjaPobrana = "INP";
        public const string WprowadzonaDoWysylki = "WPW";
    }
}

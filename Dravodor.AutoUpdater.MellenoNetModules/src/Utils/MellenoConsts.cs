/*
 * String codes sent to the Melleno API: direction codes, package statuses and an application id
 * constant.
 */
namespace Dravodor.AutoUpdater.MellenoNetModules.Utils
{
    public static class MellenoConsts
    {
        public static class MellenoApp
        {
            public const string MELLENO_ID_APLIKACJI = "{F16E8A6E-FBEB-4A2E-B539-132047F9584B}";
        }

        public static class Kierunek
        {
            public const string ODBIOR = "O";
            public const string WYSYLKA = "W";
        }

        public static class Status { 
            /// <summary>
            /// DO_WYKORZYSTANIA filters the file list; WYKORZYSTANA is set once all of a package's
            /// files are saved.
            /// </summary>
            public const string DO_WYKORZYSTANIA = "DOW";
            public const string WYKORZYSTANA = "WYK";
        }
    }
}

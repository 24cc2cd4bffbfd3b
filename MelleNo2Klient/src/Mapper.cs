/*
 * Builds a Przesylka from a DodajPrzesylke request. It copies the caller's dates, application ids,
 * type, name and version, and fills the remaining fields with fixed values.
 */
using FensaRio;
using FensaRio.Model;

namespace MelleNo2Klient;

internal static class Mapper
{
    public static Przesylka MapToPrzesylka(DodajPrzesylke przesylka)
    {
        // IdPrzesylki comes from a call to Tools.NowyGUID on each mapping. DataWpisu is local time
        // at the moment of mapping. Opis falls back to a fixed text only when the request's Opis
        // is null.
        return new Przesylka
        {
            IdPrzesylki = Tools.NowyGUID(),
            IdInstalacji = przesylka.IdInstalacji,
            DataOdbWys = przesylka.DataWys,

            DataWpisu = DateTime.Now,

            DataWykOd = przesylka.DataWykOd,
            DataWykDo = przesylka.DataWykDo,

            IdAplikacjiCel = przesylka.IdAplikacjiCel,
            IdAplikacjiZrodlo = przesylka.IdAplikacjiZrodlo,
            IdTypuPrzesylki = "{00000000-0000-0000-0000-000000000000}",
            TypPrzesylki = przesylka.TypPrzesylki,

            Kierunek = "W",
            Nazwa = przesylka.Nazwa,
            Opis = przesylka.Opis ?? "Przesyłka do odbioru (KLX)",
            Wersja = przesylka.Wersja,
            Status = "OU1",
            IloscPaczek = 1,
            Usuwanie = true,
            Automat = false,
            Priorytet = 0,
        };
    }
}

using System;
using System.Xml.Serialization;

namespace FensaRio.Model
{
    /// <summary>
    /// Root element PRZESYLKA matches the element name that PlikSzczegoly.Przesylka uses for the
    /// shipment number, so the two mean different things depending on context.
    /// </summary>
    [XmlRoot("PRZESYLKA")]
    public class Przesylka
    {
        /// <summary>
        /// Required by XmlSerializer to construct instances during deserialization; keep it public
        /// and parameterless.
        /// </summary>
        public Przesylka()
        {

        }

        /// <summary>
        /// Identyfikator przesyłki (pole stałe wymagane przy zapisie)
        /// </summary>
        [XmlElement("ID_PRZESYLKI")]
        public string IdPrzesylki { get; set; }

        /// <summary>
        /// Identyfikator instalacji przesyłki (pole stałe wymagane przy zapisie)
        /// </summary>
        [XmlElement("ID_INSTALACJI")]
        public string IdInstalacji { get; set; }

        /// <summary>
        /// Identyfikator typu przesyłki w przestrzeni nazw aplikacji (pole stałe wymagane przy zapisie)
        /// </summary>
        [XmlElement("PRZESYLKA_TYP_ID")]
        public string IdTypuPrzesylki { get; set; }

        /// <summary>
        /// Nazwa typu przesyłki w przestrzeni nazw aplikacji (pole stałe wymagane przy zapisie)
        /// </summary>
        [XmlElement("PRZESYLKA_TYP")]
        public string TypPrzesylki { get; set; }

        /// <summary>
        /// Identyfikator aplikacji źródłowej przesyłki (pole stałe wymagane przy zapisie)
        /// </summary>
        [XmlElement("APLIKACJA_GUID_ZRODLO")]
        public string IdAplikacjiZrodlo { get; set; }

        /// <summary>
        /// Identyfikator aplikacji docelowej przesyłki (pole stałe wymagane przy zapisie)
        /// </summary>
        [XmlElement("APLIKACJA_GUID_CEL")]
        public string IdAplikacjiCel { get; set; }

        /// <summary>
        /// Data i czas zarejestrowania przesyłki
        /// </summary>
        [XmlElement("DATA_WPISU")]
        public DateTime DataWpisu { get; set; }

        /// <summary>
        /// Identyfikator wersji przesyłki
        /// </summary>
        [XmlElement("WERSJA")]
        public string Wersja { get; set; }

        /// <summary>
        /// Identyfikator wersji poprzedniej przesyłki
        /// </summary>
        [XmlElement("WERSJA_POP")]
        public string WersjaPop { get; set; }

        /// <summary>
        /// Nazwa przesyłki
        /// </summary>
        [XmlElement("NAZWA")]
        public string Nazwa { get; set; }

        /// <summary>
        /// Opis przesyłki
        /// </summary>
        [XmlElement("OPIS")]
        public string Opis { get; set; }

        /// <summary>
        /// Kierunek przesyłki
        /// </summary>
        [XmlElement("KIERUNEK")]
        public string Kierunek { get; set; }

        /// <summary>
        /// Data odbioru przesyłki
        /// </summary>
        [XmlElement("DATA_ODB_WYS")]
        public DateTime DataOdbWys { get; set; }

        /// <summary>
        /// Data od której doręczona przesyłka dostępna jest w oryginalnej postaci
        /// </summary>
        [XmlElement("DATA_WYK_OD")]
        public DateTime DataWykOd { get; set; }

        /// <summary>
        /// Data do której doręczona przesyłka dostępna jest w oryginalnej postaci
        /// </summary>
        [XmlElement("DATA_WYK_DO")]
        public DateTime DataWykDo { get; set; }

        /// <summary>
        /// Ilość paczek w wyszukiwanych przesyłkach
        /// </summary>
        [XmlElement("ILOSC_CZESCI")]
        public int IloscPaczek { get; set; }

        /// <summary>
        /// Rozmiar przesyłki w bajtach
        /// </summary>
        [XmlElement("ROZMIAR")]
        public long Rozmiar { get; set; }

        /// <summary>
		/// Ostatnio ustawiony status przesyłki
		/// </summary>
        [XmlElement("STATUS")]
        public string Status { get; set; }

        /// <summary>
        /// Informacja denormalizowana dotycząca usuwania przesyłki
        /// </summary>
        [XmlElement("USUWANIE")]
        public bool Usuwanie { get; set; }

        /// <summary>
        /// Informacja denormalizowana dotycząca automatu
        /// </summary>
        [XmlElement("AUTOMAT")]
        public bool Automat { get; set; }

        /// <summary>
        /// Priorytet przesyłki
        /// </summary>
        [XmlElement("PRIORYTET")]
        public int Priorytet { get; set; }
    }
}

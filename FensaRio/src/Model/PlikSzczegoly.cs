using System;
using System.Xml.Serialization;

namespace FensaRio.Model
{
    /// <summary>
    /// Informacje o pliku, element &lt;PLIK&gt; w pliku LOG-XM1
    /// Opisuje pojedynczy plik wchodzący w skład przesyłki
    /// </summary>
    [XmlRoot("PLIK")]
    public class PlikSzczegoly
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the object while
        /// reading XML, so this must stay even though it is empty.
        /// </summary>
        public PlikSzczegoly()
        {

        }

        /// <summary>
        /// Identyfikator pliku (pole stałe wymagane przy zapisie)
        /// </summary>
        [XmlElement("ID_PLIKU")]
        public string IdPliku { get; set; }

        /// <summary>
        /// Nazwa pliku (pole stałe wymagane przy zapisie)
        /// </summary>
        [XmlElement("NAZWA")]
        public string Nazwa { get; set; }

        /// <summary>
        /// Ścieżka do pliku (pole stałe wymagane przy zapisie)
        /// </summary>
        [XmlElement("SCIEZKA")]
        public string Sciezka { get; set; }

        /// <summary>
        /// Identyfikator typu pliku w przestrzeni nazw aplikacji (pole stałe wymagane przy zapisie)
        /// </summary>
        [XmlElement("TYP_ID")]
        public string IdTypu { get; set; }

        /// <summary>
        /// Nazwa typu pliku w przestrzeni nazw aplikacji (pole stałe wymagane przy zapisie)
        /// </summary>
        [XmlElement("TYP")]
        public string Typ { get; set; }

        /// <summary>
        /// Kolejność pliku w przesyłce (pole stałe wymagane przy zapisie)
        /// </summary>
        [XmlElement("KOLEJNOSC")]
        public int Kolejnosc { get; set; }

        /// <summary>
        /// Kontolna suma pliku (pole stałe wymagane przy zapisie)
        /// </summary>
        [XmlElement("CRC")]
        public string CRC { get; set; }

        /// <summary>
        /// Wartość powinna mieścić się w przedziale dat [DATA_WYK_OD, DATA_WYK_DO] z elementu &lt;PRZESYLKA_&gt; (pole stałe wymagane przy zapisie)
        /// </summary>
        [XmlElement("DATA_PLIKU")]
        public DateTime DataPliku { get; set; }

        /// <summary>
        /// Identyfikator przesyłki (pole stałe wymagane przy zapisie)
        /// </summary>
        [XmlElement("ID_PRZESYLKI")]
        public string IdPrzesylki { get; set; }

        /// <summary>
        /// Identyfikator typu przesyłki (pole stałe wymagane przy zapisie)
        /// </summary>
        [XmlElement("PRZESYLKA_TYP_ID")]
        public string IdTypuPrzesylki { get; set; }

        /// <summary>
        /// Nazwa typu przesyłki (pole stałe wymagane przy zapisie)
        /// </summary>
        [XmlElement("PRZESYLKA_TYP")]
        public string TypPrzesylki { get; set; }

        /// <summary>
        /// Data i czas zarejestrowania pliku
        /// </summary>
        [XmlElement("DATA_WPISU")]
        public DateTime DataWpisu { get; set; }

        /// <summary>
        /// Identyfikator aplikacji źródłowej pliku (pole stałe wymagane przy zapisie)
        /// </summary>
        [XmlElement("APLIKACJA_GUID_ZRODLO")]
        public string IdAplikacjiZrodlo { get; set; }

        /// <summary>
        /// Identyfikator aplikacji docelowej pliku (pole stałe wymagane przy zapisie)
        /// </summary>
        [XmlElement("APLIKACJA_GUID_CEL")]
        public string IdAplikacjiCel { get; set; }

        /// <summary>
        /// Numer przesyłki
        /// </summary>
        [XmlElement("PRZESYLKA")]
        public string Przesylka { get; set; }

        /// <summary>
        /// Identyfikator biura rachunkowego generującego przesyłkę
        /// </summary>
        [XmlElement("NAZWA_1")]
        public string Nazwa1 { get; set; }

        /// <summary>
        /// Same element name and meaning as KIERUNEK in the PRZESYLKA element; these fields repeat
        /// shipment-level data on each file.
        /// </summary>
        [XmlElement("KIERUNEK")]
        public string Kierunek { get; set; }

        /// <summary>
        /// DateTime is a value type, so when the element is absent after deserialization this holds
        /// DateTime.MinValue rather than null.
        /// </summary>
        [XmlElement("DATA_ODB_WYS")]
        public DateTime DataOdbWys { get; set; }

        /// <summary>
        /// Start of the range that DataPliku is expected to fall within, per the DATA_PLIKU
        /// comment.
        /// </summary>
        [XmlElement("DATA_WYK_OD")]
        public DateTime DataWykOd { get; set; }

        /// <summary>
        /// End of that range, inclusive per the bracketed interval in the DATA_PLIKU comment.
        /// </summary>
        [XmlElement("DATA_WYK_DO")]
        public DateTime DataWykDo { get; set; }

        /// <summary>
        /// Maps the same ILOSC_CZESCI element that Przesylka exposes as IloscPaczek, so the two
        /// names carry one value.
        /// </summary>
        [XmlElement("ILOSC_CZESCI")]
        public int IloscCzesci { get; set; }

        /// <summary>
        /// Held as long, so sizes above 2 GB do not overflow.
        /// </summary>
        [XmlElement("ROZMIAR")]
        public long Rozmiar { get; set; }

        [XmlElement("STATUS")]
        public string Status { get; set; }

        /// <summary>
        /// Non-nullable bool: an absent element reads as false, indistinguishable from an explicit
        /// false.
        /// </summary>
        [XmlElement("USUWANIE")]
        public bool Usuwanie { get; set; }

        [XmlElement("AUTOMAT")]
        public bool Automat { get; set; }

        [XmlElement("PRIORYTET")]
        public int Priorytet { get; set; }

        /// <summary>
        /// Serialized last here, whereas in Przesylka ID_INSTALACJI comes second; XmlSerializer
        /// writes elements in declaration order.
        /// </summary>
        [XmlElement("ID_INSTALACJI")]
        public string IdInstalacji { get; set; }
    }
}

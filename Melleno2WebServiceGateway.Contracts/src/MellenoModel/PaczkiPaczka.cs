/*
 * Plain data holder that XmlSerializer fills from, or writes to, an XML element whose children
 * carry the snake-case names given in each XmlElement attribute. Each public property only reads
 * or writes its private backing field, with no checks, so whatever the XML carries is kept as is.
 * Most values, including the date-like ones, stay strings. Only rozmiar, ilosc_paczek and
 * priorytet are parsed into unsigned numbers, and bad text in those three is what makes reading a
 * document fail.
 */
namespace Melleno2WebServiceGateway.MellenoModel {
    /// <summary>
    /// With no XmlRoot attribute, deserializing this class directly, for example through
    /// XmlUtils.Deserialize&lt;PaczkiPaczka&gt;, expects the root element to be named PaczkiPaczka.
    /// AnonymousType marks it as an unnamed schema type, like a type declared inline inside a
    /// parent element.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PaczkiPaczka {
        
        /// <summary>
        /// Backing fields start as null for strings and 0 for numbers, and an element missing from
        /// the XML leaves its field at that default.
        /// </summary>
        private string idPaczkiField;
        
        private string idPrzesylkiField;
        
        private string idInstalacjiField;
        
        private string ftpSciezkaField;
        
        private string ftpUzytkownikField;
        
        private string ftpHasloField;
        
        private string crcField;
        
        private string idTypuPrzesylkiField;
        
        private string typPrzesylkiField;
        
        private string idAplikacjiZrodloField;
        
        private string idAplikacjiCelField;
        
        /// <summary>
        /// Date-like values are held as raw strings, so no date format is checked while reading and
        /// any text in the element is accepted.
        /// </summary>
        private string dataWpisuField;
        
        private string przesylkaField;
        
        private string opisField;
        
        private string kierunekField;
        
        private string dataOdbWysField;
        
        private string dataWykOdField;
        
        private string dataWykDoField;
        
        /// <summary>
        /// Stored as uint, so the element must hold a whole number from 0 to 4294967295. A
        /// negative, fractional or empty value makes Deserialize throw an
        /// InvalidOperationException.
        /// </summary>
        private uint rozmiarField;
        
        /// <summary>
        /// The ushort range is 0 to 65535, so a value of 70000, for example, makes the whole
        /// deserialization fail rather than being clipped.
        /// </summary>
        private ushort iloscPaczekField;
        
        private string wersjaField;
        
        private string wersjaPopField;
        
        private string usuwanieField;
        
        private string automatField;
        
        /// <summary>
        /// Has the same ushort limits as iloscPaczekField, and an absent element reads back as 0,
        /// which cannot be told apart from an explicit 0.
        /// </summary>
        private ushort priorytetField;
        
        /// <summary>
        /// The XmlElement name, not the property name, is what must match the XML. Renaming
        /// IdPaczki is harmless, while changing id_paczki stops existing documents from filling
        /// this property.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("id_paczki")]
        public string IdPaczki {
            get {
                return this.idPaczkiField;
            }
            set {
                this.idPaczkiField = value;
            }
        }
        
        /// <summary>
        /// When this object is serialized, elements are written in the order the properties are
        /// declared here, so moving a property changes the output order.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("id_przesylki")]
        public string IdPrzesylki {
            get {
                return this.idPrzesylkiField;
            }
            set {
                this.idPrzesylkiField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("id_instalacji")]
        public string IdInstalacji {
            get {
                return this.idInstalacjiField;
            }
            set {
                this.idInstalacjiField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ftp_sciezka")]
        public string FtpSciezka {
            get {
                return this.ftpSciezkaField;
            }
            set {
                this.ftpSciezkaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ftp_uzytkownik")]
        public string FtpUzytkownik {
            get {
                return this.ftpUzytkownikField;
            }
            set {
                this.ftpUzytkownikField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ftp_haslo")]
        public string FtpHaslo {
            get {
                return this.ftpHasloField;
            }
            set {
                this.ftpHasloField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("crc")]
        public string Crc {
            get {
                return this.crcField;
            }
            set {
                this.crcField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("id_typu_przesylki")]
        public string IdTypuPrzesylki {
            get {
                return this.idTypuPrzesylkiField;
            }
            set {
                this.idTypuPrzesylkiField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("typ_przesylki")]
        public string TypPrzesylki {
            get {
                return this.typPrzesylkiField;
            }
            set {
                this.typPrzesylkiField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("id_aplikacji_zrodlo")]
        public string IdAplikacjiZrodlo {
            get {
                return this.idAplikacjiZrodloField;
            }
            set {
                this.idAplikacjiZrodloField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("id_aplikacji_cel")]
        public string IdAplikacjiCel {
            get {
                return this.idAplikacjiCelField;
            }
            set {
                this.idAplikacjiCelField = value;
            }
        }
        
        /// <summary>
        /// Returned exactly as read, so callers that need a date must parse the string themselves.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("data_wpisu")]
        public string DataWpisu {
            get {
                return this.dataWpisuField;
            }
            set {
                this.dataWpisuField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("przesylka")]
        public string Przesylka {
            get {
                return this.przesylkaField;
            }
            set {
                this.przesylkaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("opis")]
        public string Opis {
            get {
                return this.opisField;
            }
            set {
                this.opisField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("kierunek")]
        public string Kierunek {
            get {
                return this.kierunekField;
            }
            set {
                this.kierunekField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("data_odb_wys")]
        public string DataOdbWys {
            get {
                return this.dataOdbWysField;
            }
            set {
                this.dataOdbWysField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("data_wyk_od")]
        public string DataWykOd {
            get {
                return this.dataWykOdField;
            }
            set {
                this.dataWykOdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("data_wyk_do")]
        public string DataWykDo {
            get {
                return this.dataWykDoField;
            }
            set {
                this.dataWykDoField = value;
            }
        }
        
        /// <summary>
        /// When written back out, uint and ushort values are formatted by XmlSerializer as plain
        /// culture-invariant digits.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("rozmiar")]
        public uint Rozmiar {
            get {
                return this.rozmiarField;
            }
            set {
                this.rozmiarField = value;
            }
        }
        
        /// <summary>
        /// A null string property is left out on serialization, but this numeric one is always
        /// written, even when it is 0.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("ilosc_paczek")]
        public ushort IloscPaczek {
            get {
                return this.iloscPaczekField;
            }
            set {
                this.iloscPaczekField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("wersja")]
        public string Wersja {
            get {
                return this.wersjaField;
            }
            set {
                this.wersjaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("wersja_pop")]
        public string WersjaPop {
            get {
                return this.wersjaPopField;
            }
            set {
                this.wersjaPopField = value;
            }
        }
        
        /// <summary>
        /// Kept as a string, so whatever marker the XML uses is passed through unchanged rather
        /// than converted to bool.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("usuwanie")]
        public string Usuwanie {
            get {
                return this.usuwanieField;
            }
            set {
                this.usuwanieField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("automat")]
        public string Automat {
            get {
                return this.automatField;
            }
            set {
                this.automatField = value;
            }
        }
        
        /// <summary>
        /// Declared last, so priorytet is the final child element written on serialization.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("priorytet")]
        public ushort Priorytet {
            get {
                return this.priorytetField;
            }
            set {
                this.priorytetField = value;
            }
        }
    }
}

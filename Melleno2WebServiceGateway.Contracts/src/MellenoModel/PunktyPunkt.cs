/*
 * Mirrors one XML element whose ten child elements, named in the XmlElement attributes, are all
 * read into string properties with no parsing or validation. Because nothing is numeric or dated,
 * XmlSerializer accepts any text values. A missing child leaves its property null, and a null
 * property is left out when the object is serialized.
 */
namespace Melleno2WebServiceGateway.MellenoModel {
    /// <summary>
    /// No XmlRoot is set, so XmlUtils.Deserialize&lt;PunktyPunkt&gt; on a standalone document
    /// requires the root element to be named PunktyPunkt; otherwise Deserialize throws an
    /// InvalidOperationException.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class PunktyPunkt {
        
        private string punktField;
        
        private string nazwa1Field;
        
        private string nazwa2Field;
        
        private string adres1Field;
        
        private string adres2Field;
        
        private string opisField;
        
        private string cskField;
        
        private string nipField;
        
        /// <summary>
        /// Flags such as punkt_aktywny and instalacja_aktywna are strings, so callers compare the
        /// raw text themselves, and no conversion to bool takes place.
        /// </summary>
        private string punktAktywnyField;

        private string instalacjaAktywnaField;

        /// <summary>
        /// Element names are matched case-sensitively, so an element spelled Punkt instead of punkt
        /// is skipped as unknown and this property stays null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("punkt")]
        public string Punkt {
            get {
                return this.punktField;
            }
            set {
                this.punktField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("nazwa1")]
        public string Nazwa1 {
            get {
                return this.nazwa1Field;
            }
            set {
                this.nazwa1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("nazwa2")]
        public string Nazwa2 {
            get {
                return this.nazwa2Field;
            }
            set {
                this.nazwa2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("adres1")]
        public string Adres1 {
            get {
                return this.adres1Field;
            }
            set {
                this.adres1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("adres2")]
        public string Adres2 {
            get {
                return this.adres2Field;
            }
            set {
                this.adres2Field = value;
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
        
        [System.Xml.Serialization.XmlElementAttribute("csk")]
        public string Csk {
            get {
                return this.cskField;
            }
            set {
                this.cskField = value;
            }
        }
        
        /// <summary>
        /// Nip is kept as text, so any leading zeros or separators in the element survive
        /// unchanged.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("nip")]
        public string Nip {
            get {
                return this.nipField;
            }
            set {
                this.nipField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("punkt_aktywny")]
        public string PunktAktywny {
            get {
                return this.punktAktywnyField;
            }
            set {
                this.punktAktywnyField = value;
            }
        }
        
        /// <summary>
        /// Declared last, so instalacja_aktywna is written as the final child element on
        /// serialization.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("instalacja_aktywna")]
        public string InstalacjaAktywna {
            get {
                return this.instalacjaAktywnaField;
            }
            set {
                this.instalacjaAktywnaField = value;
            }
        }
    }
}

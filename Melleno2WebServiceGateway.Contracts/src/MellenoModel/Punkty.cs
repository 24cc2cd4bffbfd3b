/*
 * XML-serializable root element with no namespace that holds one Punkt child of type PunktyPunkt.
 * The property only reads and writes its backing field, so a reply without that element leaves it
 * null.
 */
namespace Melleno2WebServiceGateway.MellenoModel {
    /// <summary>
    /// Root of the PunktInfo reply: one point element.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class Punkty {
        
        private PunktyPunkt punktField;
        
        [System.Xml.Serialization.XmlElementAttribute("Punkt")]
        public PunktyPunkt Punkt {
            get {
                return this.punktField;
            }
            set {
                this.punktField = value;
            }
        }
    }
}

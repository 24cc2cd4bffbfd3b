/*
 * Maps a package list to XML for XmlSerializer: a root element with no namespace, holding repeated
 * Paczka elements that each bind to one PaczkiPaczka.
 */
namespace Melleno2WebServiceGateway.MellenoModel {
    /// <summary>
    /// Root of a package list (ListaPlikow reply, NowePliki request): the package elements.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class Paczki {
        
        private PaczkiPaczka[] paczkaField;
        
        /// <summary>
        /// Items appear as sibling Paczka elements directly under the root, with no wrapping list
        /// element; a null array writes none.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Paczka")]
        public PaczkiPaczka[] Paczka {
            get {
                return this.paczkaField;
            }
            set {
                this.paczkaField = value;
            }
        }
    }
}

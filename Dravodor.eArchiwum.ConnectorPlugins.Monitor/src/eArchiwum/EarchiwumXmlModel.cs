using System;
using System.Xml.Serialization;

namespace Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwum
{
    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class Metoda
    {

        private string nazwaMetodyField;

        private int wersjaField;

        private MetodaParametr[] parametryField;

        /// <remarks/>
        public string NazwaMetody
        {
            get
            {
                return this.nazwaMetodyField;
            }
            set
            {
                this.nazwaMetodyField = value;
            }
        }

        /// <remarks/>
        public int Wersja
        {
            get
            {
                return this.wersjaField;
            }
            set
            {
                this.wersjaField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Parametr", IsNullable = false)]
        public MetodaParametr[] Parametry
        {
            get
            {
                return this.parametryField;
            }
            set
            {
                this.parametryField = value;
            }
        }
    }

    [Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class MetodaParametr
    {

        private string nazwaField;

        private string wartoscField;

        /// <remarks/>
        public string Nazwa
        {
            get
            {
                return this.nazwaField;
            }
            set
            {
                this.nazwaField = value;
            }
        }

        /// <remarks/>
        public string Wartosc
        {
            get
            {
                return this.wartoscField;
            }
            set
            {
                this.wartoscField = value;
            }
        }
    }
}

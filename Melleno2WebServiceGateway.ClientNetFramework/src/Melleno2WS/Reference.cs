namespace Melleno2WebServiceGateway.ClientNetFramework.Melleno2WS {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MellenoInstalacja", Namespace="urn:kolexoffice:Melleno2_WSDL")]
    [System.SerializableAttribute()]
    public partial class MellenoInstalacja : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CSKField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string IDField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NIPField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NazwaSystemuField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string WersjaSystemuField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string CSK {
            get {
                return this.CSKField;
            }
            set {
                if ((object.ReferenceEquals(this.CSKField, value) != true)) {
                    this.CSKField = value;
                    this.RaisePropertyChanged("CSK");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string ID {
            get {
                return this.IDField;
            }
            set {
                if ((object.ReferenceEquals(this.IDField, value) != true)) {
                    this.IDField = value;
                    this.RaisePropertyChanged("ID");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string NIP {
            get {
                return this.NIPField;
            }
            set {
                if ((object.ReferenceEquals(this.NIPField, value) != true)) {
                    this.NIPField = value;
                    this.RaisePropertyChanged("NIP");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string NazwaSystemu {
            get {
                return this.NazwaSystemuField;
            }
            set {
                if ((object.ReferenceEquals(this.NazwaSystemuField, value) != true)) {
                    this.NazwaSystemuField = value;
                    this.RaisePropertyChanged("NazwaSystemu");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string WersjaSystemu {
            get {
                return this.WersjaSystemuField;
            }
            set {
                if ((object.ReferenceEquals(this.WersjaSystemuField, value) != true)) {
                    this.WersjaSystemuField = value;
                    this.RaisePropertyChanged("WersjaSystemu");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:kolexoffice:Melleno2_WSDL", ConfigurationName="Melleno2WS.MelleNo2WSDLPortType")]
    public interface MelleNo2WSDLPortType {
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#Halo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MellenoInstalacja))]
        string Halo(string sUser, string sPass, string sID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#Halo", ReplyAction="*")]
        System.Threading.Tasks.Task<string> HaloAsync(string sUser, string sPass, string sID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#ListaPlikow", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MellenoInstalacja))]
        string ListaPlikow(string sUser, string sPass, string sID, string sIDP);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#ListaPlikow", ReplyAction="*")]
        System.Threading.Tasks.Task<string> ListaPlikowAsync(string sUser, string sPass, string sID, string sIDP);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#ZmianaStatusow", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MellenoInstalacja))]
        string ZmianaStatusow(string sUser, string sPass, string sID, string sXML);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#ZmianaStatusow", ReplyAction="*")]
        System.Threading.Tasks.Task<string> ZmianaStatusowAsync(string sUser, string sPass, string sID, string sXML);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#NowePliki", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MellenoInstalacja))]
        string NowePliki(string sUser, string sPass, string sID, string sXML);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#NowePliki", ReplyAction="*")]
        System.Threading.Tasks.Task<string> NowePlikiAsync(string sUser, string sPass, string sID, string sXML);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#AdresFTP", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MellenoInstalacja))]
        string AdresFTP(string sUser, string sPass, string sID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#AdresFTP", ReplyAction="*")]
        System.Threading.Tasks.Task<string> AdresFTPAsync(string sUser, string sPass, string sID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#KlientLOG", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MellenoInstalacja))]
        string KlientLOG(string sUser, string sPass, string sID, string sLOG);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#KlientLOG", ReplyAction="*")]
        System.Threading.Tasks.Task<string> KlientLOGAsync(string sUser, string sPass, string sID, string sLOG);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#Instalacja", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MellenoInstalacja))]
        string Instalacja(string sUser, string sPass, string sCSK, string sIdAplikacji);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#Instalacja", ReplyAction="*")]
        System.Threading.Tasks.Task<string> InstalacjaAsync(string sUser, string sPass, string sCSK, string sIdAplikacji);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#InstalacjaPunkt", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MellenoInstalacja))]
        string InstalacjaPunkt(string sUser, string sPass, string sPunkt, string sIdAplikacji);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#InstalacjaPunkt", ReplyAction="*")]
        System.Threading.Tasks.Task<string> InstalacjaPunktAsync(string sUser, string sPass, string sPunkt, string sIdAplikacji);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#InformacjaOPrzesylce", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MellenoInstalacja))]
        string InformacjaOPrzesylce(string sUser, string sPass, string sID, string sIdPrzesylki);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#InformacjaOPrzesylce", ReplyAction="*")]
        System.Threading.Tasks.Task<string> InformacjaOPrzesylceAsync(string sUser, string sPass, string sID, string sIdPrzesylki);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#GeneratorInstalacji", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MellenoInstalacja))]
        string GeneratorInstalacji(string sUser, string sPass, string sPunkt, string sNIP, string sIdAplikacji);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#GeneratorInstalacji", ReplyAction="*")]
        System.Threading.Tasks.Task<string> GeneratorInstalacjiAsync(string sUser, string sPass, string sPunkt, string sNIP, string sIdAplikacji);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#PrzygotujPNS", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MellenoInstalacja))]
        string PrzygotujPNS(string sUser, string sPass, string sData);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#PrzygotujPNS", ReplyAction="*")]
        System.Threading.Tasks.Task<string> PrzygotujPNSAsync(string sUser, string sPass, string sData);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#WyslijPNS", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MellenoInstalacja))]
        string WyslijPNS(string sUser, string sPass, string sID, string sXML);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#WyslijPNS", ReplyAction="*")]
        System.Threading.Tasks.Task<string> WyslijPNSAsync(string sUser, string sPass, string sID, string sXML);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#OstatniePolaczenieIP", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MellenoInstalacja))]
        string OstatniePolaczenieIP(string sUser, string sPass, string sIP);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#OstatniePolaczenieIP", ReplyAction="*")]
        System.Threading.Tasks.Task<string> OstatniePolaczenieIPAsync(string sUser, string sPass, string sIP);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#OstatniePolaczenieCSK", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MellenoInstalacja))]
        string OstatniePolaczenieCSK(string sUser, string sPass, string sCSK);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#OstatniePolaczenieCSK", ReplyAction="*")]
        System.Threading.Tasks.Task<string> OstatniePolaczenieCSKAsync(string sUser, string sPass, string sCSK);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#PunktInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MellenoInstalacja))]
        string PunktInfo(string sUser, string sPass, string sID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:kolexoffice:Melleno2_WSDL#PunktInfo", ReplyAction="*")]
        System.Threading.Tasks.Task<string> PunktInfoAsync(string sUser, string sPass, string sID);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface MelleNo2WSDLPortTypeChannel : global::Melleno2WebServiceGateway.ClientNetFramework.Melleno2WS.MelleNo2WSDLPortType, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class MelleNo2WSDLPortTypeClient : System.ServiceModel.ClientBase<global::Melleno2WebServiceGateway.ClientNetFramework.Melleno2WS.MelleNo2WSDLPortType>, global::Melleno2WebServiceGateway.ClientNetFramework.Melleno2WS.MelleNo2WSDLPortType {
        
        public MelleNo2WSDLPortTypeClient() {
        }
        
#if NETFRAMEWORK
        public MelleNo2WSDLPortTypeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public MelleNo2WSDLPortTypeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public MelleNo2WSDLPortTypeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
#endif
        public MelleNo2WSDLPortTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string Halo(string sUser, string sPass, string sID) {
            return base.Channel.Halo(sUser, sPass, sID);
        }
        
        public System.Threading.Tasks.Task<string> HaloAsync(string sUser, string sPass, string sID) {
            return base.Channel.HaloAsync(sUser, sPass, sID);
        }
        
        public string ListaPlikow(string sUser, string sPass, string sID, string sIDP) {
            return base.Channel.ListaPlikow(sUser, sPass, sID, sIDP);
        }
        
        public System.Threading.Tasks.Task<string> ListaPlikowAsync(string sUser, string sPass, string sID, string sIDP) {
            return base.Channel.ListaPlikowAsync(sUser, sPass, sID, sIDP);
        }
        
        public string ZmianaStatusow(string sUser, string sPass, string sID, string sXML) {
            return base.Channel.ZmianaStatusow(sUser, sPass, sID, sXML);
        }
        
        public System.Threading.Tasks.Task<string> ZmianaStatusowAsync(string sUser, string sPass, string sID, string sXML) {
            return base.Channel.ZmianaStatusowAsync(sUser, sPass, sID, sXML);
        }
        
        public string NowePliki(string sUser, string sPass, string sID, string sXML) {
            return base.Channel.NowePliki(sUser, sPass, sID, sXML);
        }
        
        public System.Threading.Tasks.Task<string> NowePlikiAsync(string sUser, string sPass, string sID, string sXML) {
            return base.Channel.NowePlikiAsync(sUser, sPass, sID, sXML);
        }
        
        public string AdresFTP(string sUser, string sPass, string sID) {
            return base.Channel.AdresFTP(sUser, sPass, sID);
        }
        
        public System.Threading.Tasks.Task<string> AdresFTPAsync(string sUser, string sPass, string sID) {
            return base.Channel.AdresFTPAsync(sUser, sPass, sID);
        }
        
        public string KlientLOG(string sUser, string sPass, string sID, string sLOG) {
            return base.Channel.KlientLOG(sUser, sPass, sID, sLOG);
        }
        
        public System.Threading.Tasks.Task<string> KlientLOGAsync(string sUser, string sPass, string sID, string sLOG) {
            return base.Channel.KlientLOGAsync(sUser, sPass, sID, sLOG);
        }
        
        public string Instalacja(string sUser, string sPass, string sCSK, string sIdAplikacji) {
            return base.Channel.Instalacja(sUser, sPass, sCSK, sIdAplikacji);
        }
        
        public System.Threading.Tasks.Task<string> InstalacjaAsync(string sUser, string sPass, string sCSK, string sIdAplikacji) {
            return base.Channel.InstalacjaAsync(sUser, sPass, sCSK, sIdAplikacji);
        }
        
        public string InstalacjaPunkt(string sUser, string sPass, string sPunkt, string sIdAplikacji) {
            return base.Channel.InstalacjaPunkt(sUser, sPass, sPunkt, sIdAplikacji);
        }
        
        public System.Threading.Tasks.Task<string> InstalacjaPunktAsync(string sUser, string sPass, string sPunkt, string sIdAplikacji) {
            return base.Channel.InstalacjaPunktAsync(sUser, sPass, sPunkt, sIdAplikacji);
        }
        
        public string InformacjaOPrzesylce(string sUser, string sPass, string sID, string sIdPrzesylki) {
            return base.Channel.InformacjaOPrzesylce(sUser, sPass, sID, sIdPrzesylki);
        }
        
        public System.Threading.Tasks.Task<string> InformacjaOPrzesylceAsync(string sUser, string sPass, string sID, string sIdPrzesylki) {
            return base.Channel.InformacjaOPrzesylceAsync(sUser, sPass, sID, sIdPrzesylki);
        }
        
        public string GeneratorInstalacji(string sUser, string sPass, string sPunkt, string sNIP, string sIdAplikacji) {
            return base.Channel.GeneratorInstalacji(sUser, sPass, sPunkt, sNIP, sIdAplikacji);
        }
        
        public System.Threading.Tasks.Task<string> GeneratorInstalacjiAsync(string sUser, string sPass, string sPunkt, string sNIP, string sIdAplikacji) {
            return base.Channel.GeneratorInstalacjiAsync(sUser, sPass, sPunkt, sNIP, sIdAplikacji);
        }
        
        public string PrzygotujPNS(string sUser, string sPass, string sData) {
            return base.Channel.PrzygotujPNS(sUser, sPass, sData);
        }
        
        public System.Threading.Tasks.Task<string> PrzygotujPNSAsync(string sUser, string sPass, string sData) {
            return base.Channel.PrzygotujPNSAsync(sUser, sPass, sData);
        }
        
        public string WyslijPNS(string sUser, string sPass, string sID, string sXML) {
            return base.Channel.WyslijPNS(sUser, sPass, sID, sXML);
        }
        
        public System.Threading.Tasks.Task<string> WyslijPNSAsync(string sUser, string sPass, string sID, string sXML) {
            return base.Channel.WyslijPNSAsync(sUser, sPass, sID, sXML);
        }
        
        public string OstatniePolaczenieIP(string sUser, string sPass, string sIP) {
            return base.Channel.OstatniePolaczenieIP(sUser, sPass, sIP);
        }
        
        public System.Threading.Tasks.Task<string> OstatniePolaczenieIPAsync(string sUser, string sPass, string sIP) {
            return base.Channel.OstatniePolaczenieIPAsync(sUser, sPass, sIP);
        }
        
        public string OstatniePolaczenieCSK(string sUser, string sPass, string sCSK) {
            return base.Channel.OstatniePolaczenieCSK(sUser, sPass, sCSK);
        }
        
        public System.Threading.Tasks.Task<string> OstatniePolaczenieCSKAsync(string sUser, string sPass, string sCSK) {
            return base.Channel.OstatniePolaczenieCSKAsync(sUser, sPass, sCSK);
        }
        
        public string PunktInfo(string sUser, string sPass, string sID) {
            return base.Channel.PunktInfo(sUser, sPass, sID);
        }
        
        public System.Threading.Tasks.Task<string> PunktInfoAsync(string sUser, string sPass, string sID) {
            return base.Channel.PunktInfoAsync(sUser, sPass, sID);
        }
    }
}

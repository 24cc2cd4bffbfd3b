namespace Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9221.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="Dravodor.eArchiwum.WS.Public")]
    public partial class ParametryLogowaniaWS : object, System.ComponentModel.INotifyPropertyChanged {

        private string serwerField;

        private string bazaField;

        private string loginField;

        private string hasloField;

        private string hashHaslaField;

        private string loginPrawaField;

        private string loginKontekstowyField;

        private string firmaKontekstowaIDField;

        private string aplikacjaNazwaField;

        private string aplikacjaWersjaField;

        private string aplikacjaIDField;

        private System.Xml.XmlAttribute[] anyAttrField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Serwer {
            get {
                return this.serwerField;
            }
            set {
                this.serwerField = value;
                this.RaisePropertyChanged("Serwer");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string Baza {
            get {
                return this.bazaField;
            }
            set {
                this.bazaField = value;
                this.RaisePropertyChanged("Baza");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string Login {
            get {
                return this.loginField;
            }
            set {
                this.loginField = value;
                this.RaisePropertyChanged("Login");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string Haslo {
            get {
                return this.hasloField;
            }
            set {
                this.hasloField = value;
                this.RaisePropertyChanged("Haslo");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string HashHasla {
            get {
                return this.hashHaslaField;
            }
            set {
                this.hashHaslaField = value;
                this.RaisePropertyChanged("HashHasla");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string LoginPrawa {
            get {
                return this.loginPrawaField;
            }
            set {
                this.loginPrawaField = value;
                this.RaisePropertyChanged("LoginPrawa");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public string LoginKontekstowy {
            get {
                return this.loginKontekstowyField;
            }
            set {
                this.loginKontekstowyField = value;
                this.RaisePropertyChanged("LoginKontekstowy");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public string FirmaKontekstowaID {
            get {
                return this.firmaKontekstowaIDField;
            }
            set {
                this.firmaKontekstowaIDField = value;
                this.RaisePropertyChanged("FirmaKontekstowaID");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public string AplikacjaNazwa {
            get {
                return this.aplikacjaNazwaField;
            }
            set {
                this.aplikacjaNazwaField = value;
                this.RaisePropertyChanged("AplikacjaNazwa");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public string AplikacjaWersja {
            get {
                return this.aplikacjaWersjaField;
            }
            set {
                this.aplikacjaWersjaField = value;
                this.RaisePropertyChanged("AplikacjaWersja");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public string AplikacjaID {
            get {
                return this.aplikacjaIDField;
            }
            set {
                this.aplikacjaIDField = value;
                this.RaisePropertyChanged("AplikacjaID");
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr {
            get {
                return this.anyAttrField;
            }
            set {
                this.anyAttrField = value;
                this.RaisePropertyChanged("AnyAttr");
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

    // CODEGEN: Wrapped operation parameter Body is not marked nillable
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="PublicWykonaj", WrapperNamespace="Dravodor.eArchiwum.WS.Public", IsWrapped=true)]
    public partial class PublicWykonajRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="Dravodor.eArchiwum.WS.Public")]
        public Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService.ParametryLogowaniaWS ParametryLogowaniaWS;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="Dravodor.eArchiwum.WS.Public", Order=0)]
        public string metodaXml;
        
        public PublicWykonajRequest() {
        }
        
        public PublicWykonajRequest(Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService.ParametryLogowaniaWS ParametryLogowaniaWS, string metodaXml) {
            this.ParametryLogowaniaWS = ParametryLogowaniaWS;
            this.metodaXml = metodaXml;
        }
    }
    
    // CODEGEN: Wrapped operation parameter PublicWykonajResult is not marked nillable
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="PublicWykonajResponse", WrapperNamespace="Dravodor.eArchiwum.WS.Public", IsWrapped=true)]
    public partial class PublicWykonajResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="Dravodor.eArchiwum.WS.Public", Order=0)]
        public string PublicWykonajResult;
        
        public PublicWykonajResponse() {
        }
        
        public PublicWykonajResponse(string PublicWykonajResult) {
            this.PublicWykonajResult = PublicWykonajResult;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="Dravodor.eArchiwum.WS.Public", ConfigurationName="eArchiwumService.eArchiwum_WS_PublicSoap")]
    public interface eArchiwum_WS_PublicSoap {
        
        // CODEGEN: Generating message contract since element name ParametryLogowaniaWS from namespace Dravodor.eArchiwum.WS.Public is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="Dravodor.eArchiwum.WS.Public/PublicWykonaj", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService.PublicWykonajResponse PublicWykonaj(Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService.PublicWykonajRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="Dravodor.eArchiwum.WS.Public/PublicWykonaj", ReplyAction="*")]
        System.Threading.Tasks.Task<Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService.PublicWykonajResponse> PublicWykonajAsync(Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService.PublicWykonajRequest request);
        
        // CODEGEN: Generating message contract since element name HelloWorldResult from namespace Dravodor.eArchiwum.WS.Public is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="Dravodor.eArchiwum.WS.Public/HelloWorld", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string HelloWorld();
        
        [System.ServiceModel.OperationContractAttribute(Action="Dravodor.eArchiwum.WS.Public/HelloWorld", ReplyAction="*")]
        System.Threading.Tasks.Task<string> HelloWorldAsync();
        
        // CODEGEN: Generating message contract since element name WersjaWSResult from namespace Dravodor.eArchiwum.WS.Public is not marked nillable
        [System.ServiceModel.OperationContractAttribute(Action="Dravodor.eArchiwum.WS.Public/WersjaWS", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string WersjaWS();
        
        [System.ServiceModel.OperationContractAttribute(Action="Dravodor.eArchiwum.WS.Public/WersjaWS", ReplyAction="*")]
        System.Threading.Tasks.Task<string> WersjaWSAsync();
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class eArchiwum_WS_PublicSoapClient : System.ServiceModel.ClientBase<eArchiwum_WS_PublicSoap>, eArchiwum_WS_PublicSoap {
        
        /// <remarks/>
        public eArchiwum_WS_PublicSoapClient() {
        }
        
        /// <remarks/>
#if NETFRAMEWORK
        public eArchiwum_WS_PublicSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <remarks/>
        public eArchiwum_WS_PublicSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public eArchiwum_WS_PublicSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
#endif
        public eArchiwum_WS_PublicSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService.PublicWykonajResponse eArchiwum_WS_PublicSoap.PublicWykonaj(Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService.PublicWykonajRequest request) {
            return base.Channel.PublicWykonaj(request);
        }
        
        /// <remarks/>
        public string PublicWykonaj(
                    Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService.ParametryLogowaniaWS ParametryLogowaniaWS, 
                    string metodaXml) {
            Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService.PublicWykonajRequest inValue = new Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService.PublicWykonajRequest();
            inValue.ParametryLogowaniaWS = ParametryLogowaniaWS;
            inValue.metodaXml = metodaXml;
            Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService.PublicWykonajResponse retVal = ((eArchiwum_WS_PublicSoap)(this)).PublicWykonaj(inValue);
            return retVal.PublicWykonajResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService.PublicWykonajResponse> eArchiwum_WS_PublicSoap.PublicWykonajAsync(Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService.PublicWykonajRequest request) {
            return base.Channel.PublicWykonajAsync(request);
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService.PublicWykonajResponse> PublicWykonajAsync(Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService.ParametryLogowaniaWS ParametryLogowaniaWS, string metodaXml) {
            Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService.PublicWykonajRequest inValue = new Dravodor.eArchiwum.ConnectorPlugins.Monitor.eArchiwumService.PublicWykonajRequest();
            inValue.ParametryLogowaniaWS = ParametryLogowaniaWS;
            inValue.metodaXml = metodaXml;
            return ((eArchiwum_WS_PublicSoap)(this)).PublicWykonajAsync(inValue);
        }
        
        /// <remarks/>
        public string HelloWorld() {
            return base.Channel.HelloWorld();
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> HelloWorldAsync() {
            return base.Channel.HelloWorldAsync();
        }
        
        /// <remarks/>
        public string WersjaWS() {
            return base.Channel.WersjaWS();
        }
        
        /// <remarks/>
        public System.Threading.Tasks.Task<string> WersjaWSAsync() {
            return base.Channel.WersjaWSAsync();
        }
    }
}

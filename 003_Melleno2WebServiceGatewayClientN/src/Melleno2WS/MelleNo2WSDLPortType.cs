namespace Melleno2WebServiceGateway.ClientNetFramework.Melleno2WS {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:MelleNo2", ConfigurationName="Melleno2WS.MelleNo2WSDLPortType")]
    public interface MelleNo2WSDLPortType {
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#Halo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true, Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        string Halo(string sUser, string sPass, string sID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#Halo", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        System.Threading.Tasks.Task<string> HaloAsync(string sUser, string sPass, string sID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#ListaPlikow", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true, Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        string ListaPlikow(string sUser, string sPass, string sID, string sIDP);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#ListaPlikow", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        System.Threading.Tasks.Task<string> ListaPlikowAsync(string sUser, string sPass, string sID, string sIDP);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#ZmianaStatusow", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true, Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        string ZmianaStatusow(string sUser, string sPass, string sID, string sXML);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#ZmianaStatusow", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        System.Threading.Tasks.Task<string> ZmianaStatusowAsync(string sUser, string sPass, string sID, string sXML);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#NowePliki", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true, Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        string NowePliki(string sUser, string sPass, string sID, string sXML);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#NowePliki", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        System.Threading.Tasks.Task<string> NowePlikiAsync(string sUser, string sPass, string sID, string sXML);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#AdresFTP", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true, Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        string AdresFTP(string sUser, string sPass, string sID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#AdresFTP", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        System.Threading.Tasks.Task<string> AdresFTPAsync(string sUser, string sPass, string sID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#KlientLOG", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true, Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        string KlientLOG(string sUser, string sPass, string sID, string sLOG);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#KlientLOG", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        System.Threading.Tasks.Task<string> KlientLOGAsync(string sUser, string sPass, string sID, string sLOG);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#Instalacja", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true, Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        string Instalacja(string sUser, string sPass, string sCSK, string sIdAplikacji);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#Instalacja", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        System.Threading.Tasks.Task<string> InstalacjaAsync(string sUser, string sPass, string sCSK, string sIdAplikacji);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#Instalacja", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true, Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        string InstalacjaPunkt(string sUser, string sPass, string sPunkt, string sIdAplikacji);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#Instalacja", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        System.Threading.Tasks.Task<string> InstalacjaPunktAsync(string sUser, string sPass, string sPunkt, string sIdAplikacji);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#InformacjaOPrzesylce", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true, Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        string InformacjaOPrzesylce(string sUser, string sPass, string sID, string sIdPrzesylki);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#InformacjaOPrzesylce", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        System.Threading.Tasks.Task<string> InformacjaOPrzesylceAsync(string sUser, string sPass, string sID, string sIdPrzesylki);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#GeneratorInstalacji", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true, Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        string GeneratorInstalacji(string sUser, string sPass, string sPunkt, string sNIP, string sIdAplikacji);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#GeneratorInstalacji", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        System.Threading.Tasks.Task<string> GeneratorInstalacjiAsync(string sUser, string sPass, string sPunkt, string sNIP, string sIdAplikacji);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#PrzygotujPNS", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true, Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        string PrzygotujPNS(string sUser, string sPass, string sData);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#PrzygotujPNS", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        System.Threading.Tasks.Task<string> PrzygotujPNSAsync(string sUser, string sPass, string sData);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#WyslijPNS", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true, Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        string WyslijPNS(string sUser, string sPass, string sID, string sXML);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#WyslijPNS", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        System.Threading.Tasks.Task<string> WyslijPNSAsync(string sUser, string sPass, string sID, string sXML);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#OstatniePolaczenieIP", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true, Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        string OstatniePolaczenieIP(string sUser, string sPass, string sIP);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#OstatniePolaczenieIP", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        System.Threading.Tasks.Task<string> OstatniePolaczenieIPAsync(string sUser, string sPass, string sIP);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#OstatniePolaczenieCSK", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true, Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        string OstatniePolaczenieCSK(string sUser, string sPass, string sCSK);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#OstatniePolaczenieCSK", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        System.Threading.Tasks.Task<string> OstatniePolaczenieCSKAsync(string sUser, string sPass, string sCSK);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#PunktInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true, Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        string PunktInfo(string sUser, string sPass, string sID);
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:MelleNo2#PunktInfo", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Result")]
        System.Threading.Tasks.Task<string> PunktInfoAsync(string sUser, string sPass, string sID);
    }
}

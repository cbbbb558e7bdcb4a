namespace QUAREVIA.Trader.DataAccess.SCWebService {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5476")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quarevia.com/webservices/")]
    public class CheckForUpdateResult {
        
        private bool updateRequiredField;
        
        private bool updateAvailableField;
        
        private string updateURLField;
        
        private string updateVersionField;
        
        private string updateDetailsField;
        
        private ServiceInfo gatewayServerField;
        
        private bool agreementRequiredField;
        
        private string helpURLField;
        
        private SmartClientWebServiceError errorField;
        
        private string versionField;
        
        private ServiceInfo[] gatewayServersField;
        
        private string[] newsServersField;
        
        private string[] loginServersField;
        
        private string locationField;
        
        private int traderIDField;
        
        private bool oneTimePasswordRequiredField;
        
        private int dataFeedVersionField;
        
        public bool UpdateRequired {
            get {
                return this.updateRequiredField;
            }
            set {
                this.updateRequiredField = value;
            }
        }
        
        public bool UpdateAvailable {
            get {
                return this.updateAvailableField;
            }
            set {
                this.updateAvailableField = value;
            }
        }
        
        public string UpdateURL {
            get {
                return this.updateURLField;
            }
            set {
                this.updateURLField = value;
            }
        }
        
        public string UpdateVersion {
            get {
                return this.updateVersionField;
            }
            set {
                this.updateVersionField = value;
            }
        }
        
        public string UpdateDetails {
            get {
                return this.updateDetailsField;
            }
            set {
                this.updateDetailsField = value;
            }
        }
        
        public ServiceInfo GatewayServer {
            get {
                return this.gatewayServerField;
            }
            set {
                this.gatewayServerField = value;
            }
        }
        
        public bool AgreementRequired {
            get {
                return this.agreementRequiredField;
            }
            set {
                this.agreementRequiredField = value;
            }
        }
        
        public string HelpURL {
            get {
                return this.helpURLField;
            }
            set {
                this.helpURLField = value;
            }
        }
        
        public SmartClientWebServiceError Error {
            get {
                return this.errorField;
            }
            set {
                this.errorField = value;
            }
        }
        
        public string Version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
        
        public ServiceInfo[] GatewayServers {
            get {
                return this.gatewayServersField;
            }
            set {
                this.gatewayServersField = value;
            }
        }
        
        public string[] NewsServers {
            get {
                return this.newsServersField;
            }
            set {
                this.newsServersField = value;
            }
        }
        
        public string[] LoginServers {
            get {
                return this.loginServersField;
            }
            set {
                this.loginServersField = value;
            }
        }
        
        public string Location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
            }
        }
        
        public int TraderID {
            get {
                return this.traderIDField;
            }
            set {
                this.traderIDField = value;
            }
        }
        
        public bool OneTimePasswordRequired {
            get {
                return this.oneTimePasswordRequiredField;
            }
            set {
                this.oneTimePasswordRequiredField = value;
            }
        }
        
        public int DataFeedVersion {
            get {
                return this.dataFeedVersionField;
            }
            set {
                this.dataFeedVersionField = value;
            }
        }
    }
}

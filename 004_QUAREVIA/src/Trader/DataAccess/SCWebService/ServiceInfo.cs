namespace QUAREVIA.Trader.DataAccess.SCWebService {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5476")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quarevia.com/webservices/")]
    public class ServiceInfo {
        
        private string addressField;
        
        private int portField;
        
        private string targetSubsystemField;
        
        private bool isCompressedField;
        
        private bool isEncryptedField;
        
        public string Address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
            }
        }
        
        public int Port {
            get {
                return this.portField;
            }
            set {
                this.portField = value;
            }
        }
        
        public string TargetSubsystem {
            get {
                return this.targetSubsystemField;
            }
            set {
                this.targetSubsystemField = value;
            }
        }
        
        public bool IsCompressed {
            get {
                return this.isCompressedField;
            }
            set {
                this.isCompressedField = value;
            }
        }
        
        public bool IsEncrypted {
            get {
                return this.isEncryptedField;
            }
            set {
                this.isEncryptedField = value;
            }
        }
    }
}

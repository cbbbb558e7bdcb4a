namespace QUAREVIA.Trader.DataAccess.SCWebService {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5476")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quarevia.com/webservices/")]
    public class FeatureEnablement {
        
        private int idField;
        
        private int groupIDField;
        
        private string nameField;
        
        private int infoBitField;
        
        private int infoGroupField;
        
        public int ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public int GroupID {
            get {
                return this.groupIDField;
            }
            set {
                this.groupIDField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public int InfoBit {
            get {
                return this.infoBitField;
            }
            set {
                this.infoBitField = value;
            }
        }
        
        public int InfoGroup {
            get {
                return this.infoGroupField;
            }
            set {
                this.infoGroupField = value;
            }
        }
    }
}

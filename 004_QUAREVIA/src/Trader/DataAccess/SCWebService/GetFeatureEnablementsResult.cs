namespace QUAREVIA.Trader.DataAccess.SCWebService {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.5476")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://quarevia.com/webservices/")]
    public class GetFeatureEnablementsResult {
        
        private SmartClientWebServiceError errorField;
        
        private FeatureEnablement[] featureEnablementsField;
        
        public SmartClientWebServiceError Error {
            get {
                return this.errorField;
            }
            set {
                this.errorField = value;
            }
        }
        
        public FeatureEnablement[] FeatureEnablements {
            get {
                return this.featureEnablementsField;
            }
            set {
                this.featureEnablementsField = value;
            }
        }
    }
}

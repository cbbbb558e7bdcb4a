namespace VeltaLia.Gain.com.efxnow.api 
{
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://api.efxnow.com/webservices2.3")]
    public partial class objPlaceOrderResponse {
        
        private bool successField;
        
        private string errorDescriptionField;
        
        private int errorNumberField;
        
        private int customerOrderReferenceField;
        
        private string orderConfirmationField;
        
        private string customerDealRefField;
        
        /// <remarks/>
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
        
        /// <remarks/>
        public string ErrorDescription {
            get {
                return this.errorDescriptionField;
            }
            set {
                this.errorDescriptionField = value;
            }
        }
        
        /// <remarks/>
        public int ErrorNumber {
            get {
                return this.errorNumberField;
            }
            set {
                this.errorNumberField = value;
            }
        }
        
        /// <remarks/>
        public int CustomerOrderReference {
            get {
                return this.customerOrderReferenceField;
            }
            set {
                this.customerOrderReferenceField = value;
            }
        }
        
        /// <remarks/>
        public string OrderConfirmation {
            get {
                return this.orderConfirmationField;
            }
            set {
                this.orderConfirmationField = value;
            }
        }
        
        /// <remarks/>
        public string CustomerDealRef {
            get {
                return this.customerDealRefField;
            }
            set {
                this.customerDealRefField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://api.efxnow.com/webservices2.3")]
    public partial class objAccount {
        
        private bool successField;
        
        private string errorDescriptionField;
        
        private string custCodeField;
        
        private string gUIDField;
        
        private int featuresField;
        
        private string baseCCYField;

        private int lastOrderSeqField;

        private int lastDealSeqField;

        private int orderLotSizeField;
        
        private double maxOrderPipsField;
        
        private double cancelOrderPipsField;
        
        private int tradeLotSizeField;
        
        private int maxTradeLotsField;

        private int tierCountField;

        private int tier1MinLotsField;

        private int tier1MaxLotsField;

        private int tier1PipDifferenceField;

        private int tier2MinLotsField;

        private int tier2MaxLotsField;

        private int tier2PipDifferenceField;

        private int tier3MinLotsField;

        private int tier3MaxLotsField;
        
        private int tier3PipDifferenceField;

        /// <remarks/>
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
        
        /// <remarks/>
        public string ErrorDescription {
            get {
                return this.errorDescriptionField;
            }
            set {
                this.errorDescriptionField = value;
            }
        }
        
        /// <remarks/>
        public string CustCode {
            get {
                return this.custCodeField;
            }
            set {
                this.custCodeField = value;
            }
        }
       
        /// <remarks/>
        public string GUID {
            get {
                return this.gUIDField;
            }
            set {
                this.gUIDField = value;
            }
        }
        
        /// <remarks/>
        public int Features {
            get {
                return this.featuresField;
            }
            set {
                this.featuresField = value;
            }
        }
        
        /// <remarks/>
        public string BaseCCY {
            get {
                return this.baseCCYField;
            }
            set {
                this.baseCCYField = value;
            }
        }
        
        /// <remarks/>
        public int LastOrderSeq {
            get {
                return this.lastOrderSeqField;
            }
            set {
                this.lastOrderSeqField = value;
            }
        }
        
        /// <remarks/>
        public int LastDealSeq {
            get {
                return this.lastDealSeqField;
            }
            set {
                this.lastDealSeqField = value;
            }
        }
        
        /// <remarks/>
        public int OrderLotSize {
            get {
                return this.orderLotSizeField;
            }
            set {
                this.orderLotSizeField = value;
            }
        }

        /// <remarks/>
        public double MaxOrderPips {
            get {
                return this.maxOrderPipsField;
            }
            set {
                this.maxOrderPipsField = value;
            }
        }

        /// <remarks/>
        public double CancelOrderPips {
            get {
                return this.cancelOrderPipsField;
            }
            set {
                this.cancelOrderPipsField = value;
            }
        }
        
        /// <remarks/>
        public int TradeLotSize {
            get {
                return this.tradeLotSizeField;
            }
            set {
                this.tradeLotSizeField = value;
            }
        }
        
        /// <remarks/>
        public int MaxTradeLots {
            get {
                return this.maxTradeLotsField;
            }
            set {
                this.maxTradeLotsField = value;
            }
        }
        
        /// <remarks/>
        public int TierCount {
            get {
                return this.tierCountField;
            }
            set {
                this.tierCountField = value;
            }
        }
        
        /// <remarks/>
        public int Tier1MinLots {
            get {
                return this.tier1MinLotsField;
            }
            set {
                this.tier1MinLotsField = value;
            }
        }
        
        /// <remarks/>
        public int Tier1MaxLots {
            get {
                return this.tier1MaxLotsField;
            }
            set {
                this.tier1MaxLotsField = value;
            }
        }
        
        /// <remarks/>
        public int Tier1PipDifference {
            get {
                return this.tier1PipDifferenceField;
            }
            set {
                this.tier1PipDifferenceField = value;
            }
        }
        
        /// <remarks/>
        public int Tier2MinLots {
            get {
                return this.tier2MinLotsField;
            }
            set {
                this.tier2MinLotsField = value;
            }
        }
        
        /// <remarks/>
        public int Tier2MaxLots {
            get {
                return this.tier2MaxLotsField;
            }
            set {
                this.tier2MaxLotsField = value;
            }
        }
        
        /// <remarks/>
        public int Tier2PipDifference {
            get {
                return this.tier2PipDifferenceField;
            }
            set {
                this.tier2PipDifferenceField = value;
            }
        }
        
        /// <remarks/>
        public int Tier3MinLots {
            get {
                return this.tier3MinLotsField;
            }
            set {
                this.tier3MinLotsField = value;
            }
        }
        
        /// <remarks/>
        public int Tier3MaxLots {
            get {
                return this.tier3MaxLotsField;
            }
            set {
                this.tier3MaxLotsField = value;
            }
        }
        
        /// <remarks/>
        public int Tier3PipDifference {
            get {
                return this.tier3PipDifferenceField;
            }
            set {
                this.tier3PipDifferenceField = value;
            }
        }
    }

    /// <remarks/>
    /// The answer to a deal request: the deal's reference and the rate it was done at.
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://api.efxnow.com/webservices2.3")]
    public partial class objDealResponse {
        
        private bool successField;
        
        private string errorDescriptionField;
        
        private int errorNumberField;
        
        private string customerDealRefField;
        
        private double rateField;
        
        /// <remarks/>
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
        
        /// <remarks/>
        public string ErrorDescription {
            get {
                return this.errorDescriptionField;
            }
            set {
                this.errorDescriptionField = value;
            }
        }
        
        /// <remarks/>
        public int ErrorNumber {
            get {
                return this.errorNumberField;
            }
            set {
                this.errorNumberField = value;
            }
        }
        
        /// <remarks/>
        public string CustomerDealRef {
            get {
                return this.customerDealRefField;
            }
            set {
                this.customerDealRefField = value;
            }
        }
        
        /// <remarks/>
        public double Rate {
            get {
                return this.rateField;
            }
            set {
                this.rateField = value;
            }
        }
    }

    /// <remarks/>
    /// A market comment or news text.
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="https://api.efxnow.com/webservices2.3")]
    public partial class objMarketText {
        
        private bool successField;
        
        private string errorDescriptionField;
        
        private string textField;
        
        /// <remarks/>
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
        
        /// <remarks/>
        public string ErrorDescription {
            get {
                return this.errorDescriptionField;
            }
            set {
                this.errorDescriptionField = value;
            }
        }
        
        /// <remarks/>
        public string Text {
            get {
                return this.textField;
            }
            set {
                this.textField = value;
            }
        }
    }
}

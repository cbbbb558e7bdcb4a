using System;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>
    /// Base class of requests placing order actions.
    /// </summary>
    public abstract class GatewayOrderActionMessage : GatewayRequestMessage
    {
        /// <summary>Order action acceptable for send to TS</summary>
        protected object OrderActionItem;

        /// <summary>TimeToLive for OrderActions</summary>
        public TimeSpan TimeToLive = TimeSpan.MaxValue;

        /// <summary>Creates successor of order action message.</summary>
        protected GatewayOrderActionMessage()
        {
            // Int32.MinValue marks an account that has not been set. Derived classes must assign
            // AccountId.
            OrderGuid = Guid.Empty;
            AccountId = Int32.MinValue;
            TimeToLive = TimeSpan.MaxValue;
            ActionGuid = Guid.NewGuid();
        }

        /// <summary>Source algorithm description</summary>
        public AlgorithmId AlgorithmId { get; set; }

        /// <summary>Generated Order Action GUID (used to distinguish action between orders)</summary>
        public Guid ActionGuid { get; set; }

        /// <summary>Order guid (all operations from client must contain them)</summary>
        public Guid OrderGuid { get; set; }

        /// <summary>Account id for which action will be valid.</summary>
        public int AccountId { get; protected set; }

        /// <summary>Creates gateway block content.</summary>
        /// <returns><see cref="GatewayXmlRoot"/> which can be translated to XmlNode.</returns>
        protected override GatewayXmlRoot CreateDoc()
        {
            var orderActionXml = new GatewayOrderAction();
            
            // MaxValue means no time-to-live, so the attribute is left out.
            if (TimeToLive != TimeSpan.MaxValue)
                orderActionXml.TimeToLive = TimeToLive.ToString();

            if (AlgorithmId != null && !AlgorithmId.IsEmpty)
            {
                orderActionXml.AlgorithmIdType = AlgorithmId.IsQuareviaGeneratedId
                    ? GatewayAlgorithmIdType.quarevia
                    : GatewayAlgorithmIdType.vendor;

                // A description goes into its own field only for quarevia-generated ids. Vendor
                // ids always go in AlgorithmId.
                if (AlgorithmId.IsQuareviaGeneratedId && AlgorithmId.IsDescription)
                    orderActionXml.AlgorithmDescription = AlgorithmId.Id;
                else
                    orderActionXml.AlgorithmId = AlgorithmId.Id;
            }


            // Derived classes must set OrderActionItem before this base method runs.
            orderActionXml.Item = OrderActionItem;

            ClientToServerItem = orderActionXml;
            return base.CreateDoc();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>
    /// Sent in response to a client log off request.
    /// </summary>
    public sealed class LogoffAckMessage : GatewayResponseMessage
    {
        #region Public Members

        /// <summary>
        /// Whether or not the request for client to log off was successful.
        /// </summary>
        public readonly bool Success;

        /// <summary>
        /// This must only be filled if Success == 1. 
        /// The QUAREVIA Gateway that the client is being directed to.
        /// </summary>
        public readonly string NewFqdn;

        /// <summary>
        /// Failure message returned from the gateway. This only needs to be filled if Success == 0.
        /// </summary>
        public readonly string FailureMessage;

        /// <summary>
        /// This method is for internal use (serialization/deserialization purposes) only.
        /// </summary>
        /// <param name="factories">Dictionary with factory objects keyed by message types (as System.Type object references)</param>
        [SuppressMessage(
            "Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object",
            Justification = "Reviewed; this method is for internal use (serialization/deserialization purposes) only."
            )]
        internal static void RegisterFactory(
            IDictionary<Type, IGatewayResponseMessageFactory> factories
            )
        {
            // The nested factory registers itself into the shared dictionary keyed by message
            // type, which is how the parser finds the builder for this response.
            new MessageFactory().Register(factories);
        }

        /// <summary>
        /// The constructor is private, so instances come only from the registered factory.
        /// </summary>
        private LogoffAckMessage(
            GatewayLogOffAck data
            )
        {
            // NewFqdn is meaningful only on success and FailureMessage only on failure.
            Success = data.Success.ToBoolean();
            NewFqdn = data.NewFullyQualifiedDomainName;
            // A missing message becomes an empty string, so callers never receive null here.
            FailureMessage = data.Message ?? string.Empty;
        }

        #endregion

        #region Private Members

        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses",
            Justification =
                "Reviewed; this class represents a factory that is created using reflection and registered in the GatewayMessageParser class"
            )]
        private class MessageFactory : GatewayResponseMessageFactoryBase<GatewayLogOffAck>
        {
            /// <summary>
            /// This is called by the base factory for each logoff acknowledgment that is received.
            /// </summary>
            protected override GatewayResponseMessage GetMessage(
                GatewayLogOffAck data
                )
            {
                return new LogoffAckMessage(data);
            }
        }

        #endregion
    }
}

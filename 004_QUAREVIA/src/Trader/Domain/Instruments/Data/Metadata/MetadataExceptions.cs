/*
 * Defines the exceptions raised when instrument metadata cannot be subscribed to, is absent for an
 * ID, or fails validation. All of them derive from InstrumentResolutionException. Each class has a
 * private constructor that binds the common resource manager, so instances come only from its
 * static factory methods. Every factory pairs a fixed resource message id with the proposed
 * symbol, which is passed to the base class as the insert string for the localized message.
 */
using System;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
    /// <summary>
    /// An exception that indicates a failure to subscribe to metadata update.
    /// </summary>
    public sealed class MetadataUpdateSubscriptionException : InstrumentResolutionException
    {
        /// <summary>
        /// Private, so the factory below is the only way to build one. The message id is resolved
        /// against Resources.ResourceUtility.CommonResourceManager.
        /// </summary>
        private MetadataUpdateSubscriptionException(string messageId, params string[] strings)
            : base(messageId, Resources.ResourceUtility.CommonResourceManager, strings)
        {
        }

        public static MetadataUpdateSubscriptionException CreateInstanceForProposedSymbol(
            string proposedSymbol)
        {
            // The message id is handed unchanged to the base class, and the symbol becomes the
            // single insert string.
            return new MetadataUpdateSubscriptionException("InvalidSymbolException.Error.Msg",
                proposedSymbol);
        }
    }

    /// <summary>Exception: there is no metadata for the instrumentId specified</summary>
    public sealed class NoMetadataForInstrumentIDException : InstrumentResolutionException
    {
        /// <summary>
        /// Private constructor, so callers must go through NoMetadataForInstrument.
        /// </summary>
        private NoMetadataForInstrumentIDException(string messageId, params string[] strings)
            : base(messageId, Resources.ResourceUtility.CommonResourceManager, strings)
        { }

        /// <summary>No metadata for instrument</summary>
        /// <param name="proposedSymbol">proposedSymbol</param>
        public static NoMetadataForInstrumentIDException NoMetadataForInstrument(string proposedSymbol)
        {
            // The caller supplies the symbol text. In the instrument manager, createInstrumentBase
            // passes the numeric instrument ID converted to a string here.
            return new NoMetadataForInstrumentIDException(
                "NoMetadataForInstrumentIDException.Error1.Msg",
                proposedSymbol);
        }
    }

    /// <summary>
    /// An exception that indicates that instrument metadata is not valid.
    /// </summary>
    public sealed class InvalidInstrumentMetadataException : InstrumentResolutionException
    {
        /// <summary>
        /// Private constructor shared by the six validation factories below, which differ only in
        /// the message id they pass.
        /// </summary>
        private InvalidInstrumentMetadataException(string messageId, params string[] strings)
            : base(messageId, Resources.ResourceUtility.CommonResourceManager, strings)
        { }

        /// <summary>Invalid FullNameInGatewayFormat</summary>
        /// <param name="proposedSymbol">proposedSymbol</param>
        public static InvalidInstrumentMetadataException InvalidFullNameInGatewayFormatMetadata(string proposedSymbol)
        {
            // Each factory returns a new instance rather than throwing it, so the caller decides
            // whether to throw, log, or both.
            return new InvalidInstrumentMetadataException(
                "InvalidInstrumentMetadataException.Error1.Msg",
                proposedSymbol);
        }

        /// <summary>Invalid Display Name</summary>
        /// <param name="proposedSymbol">proposedSymbol</param>
        public static InvalidInstrumentMetadataException InvalidDisplayNameMetadata(string proposedSymbol)
        {
            return new InvalidInstrumentMetadataException(
                "InvalidInstrumentMetadataException.Error3.Msg",
                proposedSymbol);
        }

        /// <summary>Invalid InstrumentId</summary>
        /// <param name="proposedSymbol">proposedSymbol</param>
        public static InvalidInstrumentMetadataException InvalidInstrumentIdMetadata(string proposedSymbol)
        {
            return new InvalidInstrumentMetadataException(
                "InvalidInstrumentMetadataException.Error4.Msg",
                proposedSymbol);
        }

        /// <summary>Invalid MinTickSize</summary>
        /// <param name="proposedSymbol">proposedSymbol</param>
        public static InvalidInstrumentMetadataException InvalidMinTickSizeMetadata(string proposedSymbol)
        {
            return new InvalidInstrumentMetadataException(
                "InvalidInstrumentMetadataException.Error5.Msg",
                proposedSymbol);
        }

        /// <summary>Invalid TickValue</summary>
        /// <param name="proposedSymbol">proposedSymbol</param>
        public static InvalidInstrumentMetadataException InvalidTickValueMetadata(string proposedSymbol)
        {
            return new InvalidInstrumentMetadataException(
                "InvalidInstrumentMetadataException.Error6.Msg",
                proposedSymbol);
        }

        /// <summary>Invalid InvalidContractNumberMetadata</summary>
        /// <param name="proposedSymbol">proposedSymbol</param>
        public static InvalidInstrumentMetadataException InvalidContractNumberMetadata(string proposedSymbol)
        {
            return new InvalidInstrumentMetadataException(
                "InvalidInstrumentMetadataException.Error7.Msg",
                proposedSymbol);
        }
    }
}

using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;

namespace QUAREVIA.Trader.DataAccess.DataServer
{
    /// <summary>What a data line parser needs to know of a subscribed instrument (InstrumentParseData).</summary>
    public interface IInstrumentParseData
    {
        int InstrumentId { get; }
        uint ContractNumber { get; set; }
        int InvariantId { get; set; }
        DisplayScale DisplayScale { get; }
        bool PriceCanBeNegative { get; }
        bool ContractVolumeForToday { get; }
        string FullName { get; }

        /// <summary>Whether quotes are expected now: the subscription is active or being set up.</summary>
        bool AreQuotesExpected { get; }
    }

    /// <summary>Finds the instrument a data line message is for (InstrumentParserImpl).</summary>
    [ComponentName("InstrumentParser")]
    public interface IInstrumentParser
    {
        void AddInstrumentData(IInstrumentParseData instrumentData);

        /// <summary>The instrument of the contract number; null when none is known.</summary>
        IInstrumentParseData GetInstrumentByContractNumber(uint contractNumber);

        /// <summary>Like GetInstrumentByContractNumber, reporting a quote for an instrument that expects none.</summary>
        IInstrumentParseData GetInstrumentByContractNumberWithProcessingUnexpectedQuote(uint contractNumber);

        IInstrumentParseData GetInstrumentByInvariantId(int invariantId);

        void ProcessInvariantIdUpdate(InvariantIdUpdateData updateData);

        void ProcessContractNumberMove(NWayMoveData data);
    }
}

/*
 * Contract between message parsing and instrument configuration. An IInstrumentParser exposes the
 * few instrument fields a parser needs. IInstrumentParserContract finds one by contract number or
 * by invariant id, deletes by contract number, and announces changes through
 * ParserInstrumentChanged.
 */
namespace QUAREVIA.Market.Service.QPAdapterContract.InstrumentConfiguration
{
    using System;
    using System.Runtime.CompilerServices;
    using QUAREVIA.Market.Domain.Data;
    using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
    using QUAREVIA.Market.Domain.Metadata.Instrument.EventArgs;
    using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
    using QUAREVIA.Trader.Core.ComponentFramework;

    public interface IInstrumentParser
    {
        int InstrumentId { get; }
        int ContractNumber { get; }
        int InvariantId { get; }
        DisplayScale DisplayScale { get; }
        bool PriceCanBeNegative { get; }
        bool ContractVolumeForToday { get; }
    }

    public interface IInstrumentParserContract
    {
        IInstrumentParser ResolveInstrumentByCNum(int contractNumber);
        IInstrumentParser ResolveInstrumentByInvariantId(int invariantId);
        /// <summary>
        /// Deletion is keyed by contract number only.
        /// </summary>
        void DeleteInstrument(int contractNumber);
        event EventHandler<ParserInstrumentChangedEventArgs> ParserInstrumentChanged;
    }
}

// Stand-in for the QUAREVIA instrument metadata server (IMS), which can't be had: a NETS listener on
// 127.0.0.1 (subsystem 3) taking the dialogue messages the library serializes (Request<LoginRequest>,
// Request<BatchInstrumentResolutionRequest>, LogoutMessage) and answering with the library's own protocol
// classes: a login answer, and for each proposed symbol the metadata of the instrument of that symbol among
// those it is given (a future of its own commodity, tick size and value, in USD), or InvalidSymbol.
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.Data.Communication;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Protocol;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;

namespace QuareviaServers
{
    public sealed class MetadataServer : IDisposable
    {
        private const int DIALOGUE = 2;
        private const byte SERIALIZATION_VERSION = 1;
        private const int USD = 1;

        private readonly List<DataServerInstrument> _instruments;
        private readonly DataServerNetsListener _listener;

        public MetadataServer(IEnumerable<DataServerInstrument> instruments)
        {
            _instruments = instruments.ToList();
            _listener = new DataServerNetsListener("InstrumentMetadataServer", process);
        }

        /// <summary>The port (DefaultPortInstrumentMetadataServer).</summary>
        public int Port
        {
            get { return _listener.Port; }
        }

        /// <summary>The symbols asked for so far.</summary>
        public List<string> Requested { get; } = new List<string>();

        public void Dispose()
        {
            _listener.Dispose();
        }

        private void process(uint session, int type, byte[] data)
        {
            if (type != DIALOGUE)
            {
                return;
            }
            ISerializable message = SerializationFactory.DeserializeObject(new BitReader(data)).SerializationData;
            var login = message as Request<LoginRequest>;
            if (login != null)
            {
                reply(session, new Response<LoginResponse>(login, new LoginResponse(0)));
                return;
            }
            var resolution = message as Request<BatchInstrumentResolutionRequest>;
            if (resolution != null)
            {
                reply(session, new Response<BatchInstrumentResolutionResponse>(resolution, resolve(resolution.DataToSend.ResolutionItems)));
            }
        }

        private BatchInstrumentResolutionResponse resolve(IEnumerable<ResolutionRequestItem> items)
        {
            var container = new MetadataContainer();
            container.Currencies[USD] = new CurrencyMetadata(USD, "USD");
            var answers = new List<ResolutionResponseItem>();
            foreach (ResolutionRequestItem item in items)
            {
                lock (Requested) Requested.Add(item.ProposedSymbol);
                DataServerInstrument instrument = _instruments.FirstOrDefault(i => string.Equals(i.Symbol, item.ProposedSymbol, StringComparison.OrdinalIgnoreCase));
                if (instrument == null)
                {
                    answers.Add(new ResolutionResponseItem(item, 0, InstrumentResolutionErrorLevel.InvalidSymbol, InstrumentSubscriptionErrorLevel.None, ResolutionResponseFlags.None, item.DialectCode, null));
                    continue;
                }
                int commodityId = instrument.InstrumentId;
                container.Commodities[commodityId] = new CommodityMetadata(commodityId, instrument.Symbol, TickerPlantCommodityType.Future, 0, 0, USD, USD,
                    instrument.TickSize, instrument.TickValue, scaleOf(instrument.TickSize), true, false, false, true, false, instrument.Symbol,
                    instrument.Symbol, instrument.Symbol, CSpecType.None, string.Empty, "US", null, null, null, null, null, null, null);
                container.Instruments[instrument.InstrumentId] = new InstrumentMetadata(instrument.InstrumentId, instrument.Symbol, instrument.Symbol,
                    instrument.Symbol, HighLowRule.BidHighAskLowButNotFirst, InstrumentType.Cash, instrument.Symbol, true, instrument.Symbol, commodityId,
                    instrument.InstrumentId, instrument.ContractNumber, scaleOf(instrument.TickSize), instrument.Symbol, instrument.Symbol, CSpecType.None,
                    string.Empty, instrument.TickSize, null, null, null, null);
                answers.Add(new ResolutionResponseItem(item, instrument.InstrumentId, InstrumentResolutionErrorLevel.None, InstrumentSubscriptionErrorLevel.None, ResolutionResponseFlags.None, item.DialectCode, null));
            }
            return new BatchInstrumentResolutionResponse(container, answers);
        }

        /// <summary>The decimal places of the tick size, e.g. 0.25 gives TenMinusTwo.</summary>
        private static DisplayScale scaleOf(double tickSize)
        {
            int places = 0;
            while (places < 6 && Math.Abs(tickSize - Math.Round(tickSize, places)) > 1e-9)
            {
                places++;
            }
            return (DisplayScale)places;
        }

        private void reply(uint session, ISerializable message)
        {
            IBitWriter writer = SerializationFactory.SerializeObject(SERIALIZATION_VERSION, SerializationFactory.NewSerializationObject(message));
            var bytes = new byte[writer.BytesWritten];
            Array.Copy(writer.Bytes, bytes, bytes.Length);
            _listener.Send(session, DIALOGUE, bytes);
        }
    }
}

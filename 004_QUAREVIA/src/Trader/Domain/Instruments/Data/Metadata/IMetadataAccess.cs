/*
 * Maps instrument ids, full gateway names, proposed symbols and gateway family names to the
 * metadata held for them. The Apply methods feed it from resolution responses and metadata
 * updates, and ClearMetadataCache empties the cache. MetadataChanged hands out InstrumentMetadata.
 * The ComponentName attribute gives the component framework the name MetadataAccess.
 */
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
	/// <summary>
	/// The contract of ClientMetadataAccessImpl, as its callers use it.
	/// </summary>
	[QUAREVIA.Trader.Core.ComponentFramework.ComponentName("MetadataAccess")]
	public interface IMetadataAccess
	{
		InstrumentMetadata GetInstrumentMetadataByInstrumentId(int instrumentId);
		InstrumentMetadata GetInstrumentMetadataByFullGatewayName(string fullGatewayName);
		int GetInstrumentIdByFullGatewayName(string fullGatewayName);
		int GetInstrumentIdByProposedSymbol(string proposedSymbol);
		void ApplyResolutionResponse(string proposedSymbol, InstrumentMetadata instrumentMetadata);
		void ApplyMetadataUpdate(InstrumentMetadata instrumentMetadata);
		/// <summary>
		/// ApplyMetadataUpdate is overloaded, once for instrument metadata and once for commodity
		/// metadata.
		/// </summary>
		void ApplyMetadataUpdate(ICommodityMetadata commodityMetadata);
		void ClearMetadataCache();
		InstrumentMetadata GetInstrumentMetadataByGatewayFamilyName(string gatewayFamilyName);
		event Action<InstrumentMetadata> MetadataChanged;
	}
}

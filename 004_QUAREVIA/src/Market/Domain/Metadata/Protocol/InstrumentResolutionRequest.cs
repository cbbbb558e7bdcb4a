using System;

using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.Data.Communication;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Instrument;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;
using QUAREVIA.Market.Domain.Metadata.Sessions;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
	{
	/// <summary>
	/// Serializer class for instrument resolution request.
	/// </summary>
	public sealed class InstrumentResolutionRequest : ISerializable
		{
		/// <summary>
		/// Creates request instance with the option to set correct Futures type for Options Level One data and enabling options quotes for Level One subscription.
		/// </summary>
		/// <param name="symbol"><see cref="InstrumentResolutionRequest.InstrumentSymbol"/></param>
		/// <param name="symbolType"><see cref="InstrumentResolutionRequest.SymbolType"/></param>
		/// <param name="dialectCode"><see cref="DialectCode" /></param>
		/// <param name="instrumentResolutionMode">The mode how to resolve the instrument metadata.</param>
		public InstrumentResolutionRequest (string symbol, SymbolType symbolType, InstrumentResolutionMode instrumentResolutionMode, byte dialectCode)
			{
			// The symbol must be non-empty. This check runs only in the constructors and never on
			// the deserialize path.
			QUAREVIAUtils.VerifyArgumentNotNullOrEmpty (symbol, "symbol");
			_instrumentSymbol = symbol;
			_symbolType = symbolType;
			_instrumentResolutionMode = instrumentResolutionMode;
			_dialectCode = dialectCode;
			}

		/// <summary>
		/// Creates request instance with the option to set correct Futures type for Options Level One data and enabling options quotes for Level One subscription.
		/// </summary>
		/// <param name="symbol"><see cref="InstrumentResolutionRequest.InstrumentSymbol"/></param>
		/// <param name="symbolType"><see cref="InstrumentResolutionRequest.SymbolType"/></param>
		/// <param name="underlyingPrice"><see cref="InstrumentResolutionRequest.UnderlyingPrice"/> </param>
		/// <param name="dialectCode"><see cref="DialectCode" /></param>
		/// <param name="instrumentResolutionMode">The mode how to resolve the instrument metadata.</param>
		public InstrumentResolutionRequest (string symbol, SymbolType symbolType, InstrumentResolutionMode instrumentResolutionMode, double underlyingPrice, byte dialectCode) : this (symbol, symbolType, instrumentResolutionMode, underlyingPrice, InstrumentSubscriptionLevel.Unknown, dialectCode)
			{
			}

		/// <summary>
		/// Creates request instance with the option to set correct Futures type for Options Level One data and enabling options quotes for Level One subscription.
		/// </summary>
		/// <param name="symbol"><see cref="InstrumentResolutionRequest.InstrumentSymbol"/></param>
		/// <param name="symbolType"><see cref="InstrumentResolutionRequest.SymbolType"/></param>
		/// <param name="dialectCode"><see cref="DialectCode" /></param>
		/// <param name="instrumentResolutionMode">The mode how to resolve the instrument metadata.</param>
		/// <param name="underlyingPrice"><see cref="InstrumentResolutionRequest.UnderlyingPrice"/> </param>
		/// <param name="subscriptionLevel"><see cref="InstrumentResolutionRequest.SubscriptionLevel"/> </param>
		public InstrumentResolutionRequest (string symbol, SymbolType symbolType, InstrumentResolutionMode instrumentResolutionMode, double underlyingPrice, InstrumentSubscriptionLevel subscriptionLevel, byte dialectCode)
			{
			QUAREVIAUtils.VerifyArgumentNotNullOrEmpty (symbol, "symbol");
			_instrumentSymbol = symbol;
			_symbolType = symbolType;
			_instrumentResolutionMode = instrumentResolutionMode;
			_underlyingPrice = underlyingPrice;
			_subscriptionLevel = subscriptionLevel;
			_dialectCode = dialectCode;
			}

		/// <summary>
		/// Deserializes the message from the protocol format.
		/// </summary>
		/// <param name="version">Protocol message version.</param>
		/// <param name="protocolObjectReader">Bit reader.</param>
		public InstrumentResolutionRequest (byte version, IBitReader protocolObjectReader)
			{
			Deserialize (version, protocolObjectReader);
			}

		/// <summary>
		/// Symbol of the instrument to be resolved. The Instrument Symbol is the full business name of a particular tradable contract (composed of one or more Currencies, Futures, and/or Options).
		/// </summary>
		public string InstrumentSymbol
			{
			get { return _instrumentSymbol; }
			}

		/// <summary>
		/// Defines the type of resolution request which will be sent to host API server (<see cref="SymbolType.Quarevia">QUAREVIA Symbol</see> vs. <see cref="SymbolType.Exchange">Exchange Symbol</see>).
		/// </summary>
		public SymbolType SymbolType
			{
			get { return _symbolType; }
			}

		/// <summary>
		///  An option's underlying future price is used to resolve it's <see cref="IInstrumentMetadata.MarketDataSource"/>. If not set or equal to 0 then instrument's market data source is resolved automatically.
		/// </summary>
		public double UnderlyingPrice
			{
			get { return _underlyingPrice; }
			}

		/// <summary>
		/// This field represents the subscription level (None or Full) of instrument in this request.
		/// None - Per Instrument you may subscribe to only one level of depth data and there is no option to subscribe for multiple levels.
		/// Full - Per Instrument you can subscribe for any number of depth levels.  
		/// Default value is None.
		/// </summary>
		public InstrumentSubscriptionLevel SubscriptionLevel
			{
			get { return _subscriptionLevel; }
			}

		/// <summary>
		/// Defines dialect's protocol. Currently are available only two values - 0 (QUAREVIA) and 1 (SPAN). 
		/// </summary>
		public byte DialectCode
			{
			get { return _dialectCode; }
			}

		/// <summary>
		/// The mode how to resolve the instrument metadata.
		/// </summary>
		public InstrumentResolutionMode InstrumentResolutionMode
			{
			get
				{
				return _instrumentResolutionMode;
				}
			}

		#region ISerializable Members

		/// <summary>
		/// <see cref="ISerializable.Deserialize"/>
		/// </summary>
		public void Deserialize (byte version, IBitReader protocolObjectReader)
			{
			_instrumentSymbol = protocolObjectReader.ReadString ();
			_symbolType = (SymbolType) protocolObjectReader.ReadByte ();
			_underlyingPrice = protocolObjectReader.ReadDouble ();
			_subscriptionLevel = (InstrumentSubscriptionLevel) protocolObjectReader.ReadByte ();

			_dialectCode = 0;
			// The dialect code and the resolution mode are optional trailing fields. When the
			// stream ends before them they read as 0, which lets older, shorter messages still
			// deserialize. New fields must go after these and be read the same way.
			if (protocolObjectReader.AvailableBits > 0)
				{
				_dialectCode = protocolObjectReader.ReadByte ();
				}
			_instrumentResolutionMode = 0;
			if (protocolObjectReader.AvailableBits > 0)
				{
				// Serialize writes the mode as a signed varint, so it is read back with the signed
				// reader. Changing one side alone shifts the decoding.
				_instrumentResolutionMode = (InstrumentResolutionMode) protocolObjectReader.ReadVarByteLong();
				}
			}

		/// <summary>
		/// <see cref="ISerializable.Serialize"/>
		/// </summary>
		public IBitWriter Serialize (byte version)
			{
			// The field order is symbol, symbol type, price, subscription level, dialect, mode.
			// The first four are read unconditionally, so their order is fixed.
			IBitWriter bw = new BitWriter ();

			bw.WriteString (_instrumentSymbol);
			bw.WriteByte ((byte) _symbolType);
			bw.WriteDouble (_underlyingPrice);
			// Enums are narrowed to one byte on the wire. A value above 255 would be truncated.
			bw.WriteByte ((byte) _subscriptionLevel);
			bw.WriteByte (_dialectCode);
			bw.WriteVarByteLong ((int)_instrumentResolutionMode);
			return bw;
			}
		#endregion

		/// <summary>
		/// Returns string representation of the request.
		/// </summary>
		/// <returns>String represenation of the request as described by protocol.</returns>
		public override string ToString ()
			{
			ToStringUtility helper = new ToStringUtility (typeof (InstrumentResolutionRequest))
				.AppendBase (base.ToString ())
				.Append (@"InstrumentSymbol", InstrumentSymbol)
				.Append (@"SymbolType", SymbolType)
				.Append (@"InstrumentResolutionMode", InstrumentResolutionMode)
				.Append (@"UnderlyingPrice", UnderlyingPrice)
				.Append (@"SubscriptionLevel", SubscriptionLevel)
				.Append (@"DialectCode", DialectCode);
			return helper.ToString ();
			}

		/// <summary>
		/// Override <see cref="Object.Equals"/>
		/// </summary>
		public override bool Equals (Object obj)
			{
			if (ReferenceEquals (this, obj))
				{
				return true;
				}
			InstrumentResolutionRequest irr2 = obj as InstrumentResolutionRequest;
			if (irr2 == null)
				{
				return false;
				}
			// UnderlyingPrice is compared with double.Equals, so two NaN prices count as equal.
			return InstrumentSymbol == irr2.InstrumentSymbol &&
				SymbolType == irr2.SymbolType &&
				UnderlyingPrice.Equals (irr2.UnderlyingPrice) &&
				SubscriptionLevel == irr2.SubscriptionLevel &&
				DialectCode == irr2.DialectCode &&
				InstrumentResolutionMode == irr2.InstrumentResolutionMode;
			}

		#region Private
		private string _instrumentSymbol;
		private SymbolType _symbolType ;
		private InstrumentResolutionMode _instrumentResolutionMode;
		/// <summary>
		/// This initial value holds only for the first constructor, which never assigns the price.
		/// The other constructors and Deserialize overwrite it, and it is serialized like any other
		/// price.
		/// </summary>
		private double _underlyingPrice = -1e+28;
		private InstrumentSubscriptionLevel _subscriptionLevel;
		private byte _dialectCode;
		#endregion
		}
	}

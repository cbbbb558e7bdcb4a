/*
 * Describes a single option contract by extending the option base with a strike price and a
 * symbolic strike, and derives a call or put type from the instrument type. Encoding nests one
 * level deeper than the parent: the parent's counted-block output becomes a counted block here,
 * followed by the strike fields. Decoding peels the blocks off in the same order. Copying,
 * assigning and equality pass through the parent first, then handle the two strike fields.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;

namespace QUAREVIA.Market.Domain.Metadata.Instrument
{
  /// <summary>
  /// Providing metadata that describe the option financial instrument.
  /// </summary>
  public class OptionInstrumentMetadata : BaseOptionInstrumentMetadata, IOptionInstrumentMetadata
  {
    #region private data members
    /// <summary>
    /// Stored exactly as given and written as a raw double.
    /// </summary>
    private double _strikePrice;
    /// <summary>
    /// Kept alongside the numeric price; both are encoded, copied and compared.
    /// </summary>
    private int _symbolicStrike;
    #endregion

    #region Constructors
    public OptionInstrumentMetadata(int instrumentId, string fullName, string displayName,
                                string description, HighLowRule highLowRule, InstrumentType instrumentType,
                                string exchangeInstrumentName, bool canTransmit, string instrumentFamily,
                                ICommodityMetadata commodity, int? invariantId, int? contractNumber,
                                DisplayScale contractScale, string gatewayInstrumentName, string extendedDescription,
                                CSpecType cSpecType, string cSpecTypeCode,
                                IInstrumentMetadata underlyingInstrument,
                                IOptionSeriesMetadata optionSeries,
                                double strikePrice, int symbolicStrike, double calculatedTickSize,
                                string bondAliasName, string bondAliasDescription, int? symbolPrefixId) :
      base(instrumentId, fullName, displayName,
           description, highLowRule, instrumentType, exchangeInstrumentName,
           canTransmit, instrumentFamily, commodity, invariantId, contractNumber, contractScale, gatewayInstrumentName, extendedDescription, cSpecType, cSpecTypeCode,
           underlyingInstrument, optionSeries, calculatedTickSize, bondAliasName, bondAliasDescription, symbolPrefixId)
    {
      // The series object has already been attached by the parent constructor through
      // SetOptionSeries.
      _strikePrice = strikePrice;
      _symbolicStrike = symbolicStrike;
    }

    public OptionInstrumentMetadata(int instrumentId, string fullName, string displayName,
                                    string description, HighLowRule highLowRule, InstrumentType instrumentType,
                                    string exchangeInstrumentName, bool canTransmit, string instrumentFamily,
                                    int commodityId, int? invariantId, int? contractNumber,
                                    DisplayScale contractScale, string gatewayInstrumentName, 
                                    string extendedDescription,
                                    CSpecType cSpecType, string cSpecTypeCode,
                                    int underlyingInstrumentId,
                                    int optionSeriesId,
                                    double strikePrice, int symbolicStrike, double calculatedTickSize,
                                    string bondAliasName, string bondAliasDescription,
                                    int? symbolPrefixId, int? relativeOrder) :
      base(instrumentId, fullName, displayName,
           description, highLowRule, instrumentType, exchangeInstrumentName,
           canTransmit, instrumentFamily, commodityId, invariantId, contractNumber, contractScale,
           gatewayInstrumentName, extendedDescription, cSpecType, cSpecTypeCode,
           underlyingInstrumentId, optionSeriesId, calculatedTickSize, bondAliasName, bondAliasDescription,
           symbolPrefixId, relativeOrder)
    {
      // Only ids reach the parent here, so OptionSeries stays null until SetOptionSeries is
      // called.
      _strikePrice = strikePrice;
      _symbolicStrike = symbolicStrike;
    }

    public OptionInstrumentMetadata(OptionInstrumentMetadata obj) : base(obj)
    {
      // As in the parent, the copy carries the series id but not the series reference.
      assign(obj);
    }

    /// <summary>
    /// Initializes new instance from sent array of bytes
    /// </summary>
    /// <param name="version">version of input data</param>
    /// <param name="reader">BitReader instance containing the state of decoder stream</param>
    public OptionInstrumentMetadata(byte version, IBitReader reader)
      : base(version, reader.GetCountedReader())
    {
      // The whole parent section, including the option series id, is read from a counted
      // sub-reader; the strike fields come after it.
      deserialize(reader);
    }
    #endregion

    public OptionType OptionType
    {
      get
      {
        // Any instrument type other than Call maps to Put, not only an explicit put type.
        return InstrumentType == InstrumentType.Call ? OptionType.Call : OptionType.Put;
      }
    }

    public double StrikePrice
    {
      get
      {
        return _strikePrice;
      }
    }

    public int SymbolicStrike
    {
      get
      {
        return _symbolicStrike;
      }
    }

    #region Overrides of IEncoder
    public override IBitWriter Serialize(byte version)
    {
      lock (SyncRoot)
      {
        IBitWriter writer = new BitWriter();
        // The parent output, itself a counted base block plus the series id, is wrapped once more
        // as a counted array.
        writer.WriteCountedByteArray(base.Serialize(version).Bytes);
        serialize(writer);
        return writer;
      }
    }
    #endregion

    #region Overrides of IDecoder
    public override void Deserialize(byte version, IBitReader reader)
    {
      lock (SyncRoot)
      {
        base.Deserialize(version, reader.GetCountedReader());
        deserialize(reader);
      }
    }
    #endregion

    #region Data serialization logic
    private void serialize(IBitWriter writer)
    {
      // Field order must match deserialize: strike price, then symbolic strike.
      writer.WriteDouble(_strikePrice);
      // Uses signed variable-length encoding, so negative symbolic strikes are kept.
      writer.WriteVarByteLong(_symbolicStrike);
    }
    #endregion

    #region Data deserialization logic
    private void deserialize(IBitReader reader)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
      _strikePrice = reader.ReadDouble();
      // Both fields are read without an AvailableBits check, so the stream must contain them.
      _symbolicStrike = (int)reader.ReadVarByteLong();
    }
    #endregion

    #region Implementation of ICloneable

    public override void Assign(object obj)
    {
      lock (SyncRoot)
      {
        base.Assign(obj);
        // The cast runs after base.Assign and throws InvalidCastException for any other type.
        assign((OptionInstrumentMetadata)obj);
      }
    }

    private void assign(OptionInstrumentMetadata obj)
    {
      _strikePrice = obj._strikePrice;
      _symbolicStrike = obj._symbolicStrike;
    }

    public override object Clone()
    {
      lock (SyncRoot)
      {
        // Produced by the copy constructor, so the clone has the strikes and the series id but a
        // null OptionSeries.
        return new OptionInstrumentMetadata(this);
      }
    }
    #endregion

    #region Overrides of Object

    public override string ToString()
    {
      return new ToStringUtility(typeof(OptionInstrumentMetadata)).
        AppendBase(base.ToString()).
        Append("OptionType", OptionType).
        Append("StrikePrice", _strikePrice).
        Append("SymbolicStrike", _symbolicStrike).
        ToString();
    }
  
    /// <summary>
    /// Parent equality already covers the option series id; this adds the option type and both
    /// strikes, with the strike price compared exactly.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (!base.Equals(obj))
        return false;

      OptionInstrumentMetadata optionInstrumentDefinition = obj as OptionInstrumentMetadata;
      if (optionInstrumentDefinition == null)
        return false;

      // check OptionType
      if (OptionType != optionInstrumentDefinition.OptionType)
        return false;

      // check StrikePrice
      if (_strikePrice != optionInstrumentDefinition._strikePrice)
        return false;

      // check SymbolicStrike
      if (_symbolicStrike != optionInstrumentDefinition._symbolicStrike)
        return false;

      return true;
    }
    #endregion
  }
}

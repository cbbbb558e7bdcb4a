/*
 * Describes an option instrument on top of the derived-instrument metadata by adding a link to its
 * option series, held both as an id and as an optional object reference. The object-based
 * constructor resolves the series at once. The id-based, copy and decoding paths carry only the id
 * and leave OptionSeries null until SetOptionSeries is called. Serialize writes the parent's bytes
 * as one counted block followed by the series id, and Deserialize reads them in the same order, so
 * subclasses can wrap this block in turn. Mutating and encoding calls lock SyncRoot.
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
  public class BaseOptionInstrumentMetadata : DerivedInstrumentMetadata, IBaseOptionInstrumentMetadata
  {
    #region private data members
    /// <summary>
    /// Kept even when the series object is absent, since it is the only series data that is
    /// serialized, copied or compared.
    /// </summary>
    private int _optionSeriesId;
    /// <summary>
    /// Null until SetOptionSeries receives a non-null series; IsExpired depends on it.
    /// </summary>
    private IOptionSeriesMetadata _optionSeries;
    #endregion


    #region SPAN Ctor
    public BaseOptionInstrumentMetadata(int instrumentId, string fullName, string displayName,
                                string description, HighLowRule highLowRule, InstrumentType instrumentType,
                                string exchangeInstrumentName, bool canTransmit, string instrumentFamily,
                                ICommodityMetadata commodity, int? invariantId, int? contractNumber, DisplayScale contractScale,
                                string gatewayInstrumentName, string extendedDescription, CSpecType cSpecType, string cSpecTypeCode,
                                IInstrumentMetadata underlyingInstrument, IOptionSeriesMetadata optionSeries, 
                                double calculatedTickSize, string bondAliasName, string bondAliasDescription, int? symbolPrefixId) :
      base(instrumentId, fullName, displayName,
           description, highLowRule, instrumentType, exchangeInstrumentName,
           canTransmit, instrumentFamily, commodity, invariantId, contractNumber, contractScale,
           gatewayInstrumentName, extendedDescription, cSpecType, cSpecTypeCode, underlyingInstrument,
           calculatedTickSize, bondAliasName, bondAliasDescription, symbolPrefixId)
    {
      // Goes through SetOptionSeries so the id is taken from the series object; a null series
      // leaves the id at 0.
      SetOptionSeries(optionSeries);
    }

    public BaseOptionInstrumentMetadata(int instrumentId, string fullName, string displayName,
                                string description, HighLowRule highLowRule, InstrumentType instrumentType,
                                string exchangeInstrumentName, bool canTransmit, string instrumentFamily,
                                int commodityId, int? invariantId, int? contractNumber, DisplayScale contractScale,
                                string gatewayInstrumentName, string extendedDescription, CSpecType cSpecType, string cSpecTypeCode,
                                int underlyingInstrumentId, int optionSeriesId, double calculatedTickSize,
                                string bondAliasName, string bondAliasDescription,
                                int? symbolPrefixId, int? relativeOrder) :
      base(instrumentId, fullName, displayName,
           description, highLowRule, instrumentType, exchangeInstrumentName,
           canTransmit, instrumentFamily, commodityId, invariantId, contractNumber, contractScale, gatewayInstrumentName,
           extendedDescription, cSpecType, cSpecTypeCode,
           underlyingInstrumentId, calculatedTickSize, bondAliasName, bondAliasDescription, symbolPrefixId,
           relativeOrder)
    {
      // Only the id is stored here; the series object must be attached later through
      // SetOptionSeries.
      _optionSeriesId = optionSeriesId;
    }

    public BaseOptionInstrumentMetadata(BaseOptionInstrumentMetadata obj) : base(obj)
    {
      // The copy takes the series id but not the series reference, so OptionSeries starts null on
      // it.
      assign(obj);
    }

    /// <summary>
    /// Initializes new instance from sent array of bytes
    /// </summary>
    /// <param name="version">version of input data</param>
    /// <param name="reader">BitReader instance containing the state of decoder stream</param>
    public BaseOptionInstrumentMetadata(byte version, IBitReader reader)
      : base(version, reader.GetCountedReader())
    {
      // The base part arrives as a counted block and is decoded from its own sub-reader; the
      // series id follows it in the outer reader.
      deserialize(reader);
    }
    #endregion

    public int OptionSeriesId
    {
      get
      {
        return _optionSeriesId;
      }
    }

    public IOptionSeriesMetadata OptionSeries
    {
      get
      {
        return _optionSeries;
      }
    }

    // The method is used to initialize option series object in case the instrument is created before the option series objects
    public void SetOptionSeries(IOptionSeriesMetadata optionSeries)
    {
      // Locked like the other mutators so the reference and the id change together.
      lock (SyncRoot)
      {
        _optionSeries = optionSeries;
        // A null argument clears the reference but keeps the last id.
        if (optionSeries != null)
        {
          _optionSeriesId = _optionSeries.OptionSeriesId;
        }
      }
    }

    /// <summary>
    /// Requires OptionSeries to be set, since it reads the series' ExpirationDate directly.
    /// </summary>
    public override bool IsExpired(DateTime currentUtcTime)
    {
      // The time of day in currentUtcTime is dropped. For a series expiring at midnight on day D,
      // day D+2 still counts as live and day D+3 as expired.
      return currentUtcTime.Date > _optionSeries.ExpirationDate.AddDays(2);
    }

    #region Overrides of IEncoder
    public override IBitWriter Serialize(byte version)
    {
      lock (SyncRoot)
      {
        IBitWriter writer = new BitWriter();
        // The base state is written first as a counted byte array, so the reader can hand it to
        // the base decoder as a bounded block.
        writer.WriteCountedByteArray(base.Serialize(version).Bytes);
        // Own fields follow the base block; deserialize must read them in this same order.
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
        // Mirrors Serialize: the counted base block is consumed first, then this class's fields.
        base.Deserialize(version, reader.GetCountedReader());
        deserialize(reader);
      }
    }
    #endregion

    #region Data serialization logic
    private void serialize(IBitWriter writer)
    {
      // Only the id is written; the series object itself is never encoded.
      writer.WriteVarByteULong((ulong)_optionSeriesId);
    }
    #endregion

    #region Data deserialization logic
    private void deserialize(IBitReader reader)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
      // Only the id is replaced; the series reference is left as it was.
      _optionSeriesId = (int)reader.ReadVarByteULong();
    }
    #endregion

    #region Implementation of ICloneable

    public override void Assign(object obj)
    {
      lock (SyncRoot)
      {
        base.Assign(obj);
        // base.Assign runs before this cast, which throws InvalidCastException when obj is not a
        // BaseOptionInstrumentMetadata.
        assign((BaseOptionInstrumentMetadata)obj);
      }
    }

    private void assign(BaseOptionInstrumentMetadata obj)
    {
      _optionSeriesId = obj._optionSeriesId;
    }

    public override object Clone()
    {
      lock (SyncRoot)
      {
        // Built through the copy constructor, so the clone has the series id but a null
        // OptionSeries.
        return new BaseOptionInstrumentMetadata(this);
      }
    }
    #endregion

    #region Overrides of Object

    public override string ToString()
    {
      return new ToStringUtility(typeof(BaseOptionInstrumentMetadata)).
        AppendBase(base.ToString()).
        Append("OptionSeriesId", _optionSeriesId).
        ToString();
    }

    /// <summary>
    /// Equality rests on the base comparison plus the series id; the series object itself is not
    /// compared.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (!base.Equals(obj))
        return false;

      BaseOptionInstrumentMetadata baseOptionInstrumentDefinition = obj as BaseOptionInstrumentMetadata;
      if (baseOptionInstrumentDefinition == null)
        return false;

      // check OptionSeriesId
      if (_optionSeriesId != baseOptionInstrumentDefinition._optionSeriesId)
        return false;

      return true;
    }
    #endregion
  }
}

/*
 * Describes a futures contract on top of the derived-instrument metadata: expiration, first notice
 * date, contract year and month, a most-active flag, and a period type and value. Both field-based
 * constructors funnel into initialize, which derives the contract month from the period and maps a
 * missing relative order to int.MinValue. Serialize writes the parent's state as a counted block
 * and then this class's fields in a fixed order. Deserialize reads them back and treats every
 * field after the discarded date-time slot as optional, so shorter streams still decode. Mutating
 * and encoding calls lock SyncRoot.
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
  /// Providing metadata that describe the future financial instrument.
  /// </summary>
  public class FutureInstrumentMetadata : DerivedInstrumentMetadata, IFutureInstrumentMetadata
  {
    #region private data members
    /// <summary>
    /// Full expiration date and time as constructed; only its date part survives serialization.
    /// </summary>
    private DateTime _expirationDateTime;
    /// <summary>
    /// Always a date with no time of day.
    /// </summary>
    private DateTime _firstNoticeDate;
    private int _contractYear;
    /// <summary>
    /// Holds 1 to 12 for a monthly period and 0 otherwise.
    /// </summary>
    private int _contractMonth;
    private bool _isMostActive;
    private PeriodType _periodType;
    /// <summary>
    /// Raw period value; it becomes the contract month only when the period type is Month.
    /// </summary>
    private int _periodValue;
    #endregion


    #region SPAM Constructors
    public FutureInstrumentMetadata(int instrumentId, string fullName, string displayName,
                                string description, HighLowRule highLowRule, InstrumentType instrumentType,
                                string exchangeInstrumentName, bool canTransmit, string instrumentFamily,
                                ICommodityMetadata commodity, int? invariantId, int? contractNumber,
                                DisplayScale contractScale, string gatewayInstrumentName, string extendedDescription, 
                                CSpecType cSpecType, string cSpecTypeCode,
                                IInstrumentMetadata underlyingInstrument, 
								DateTime expirationDate, DateTime firstNoticeDate,
                                int contractYear, int periodValue, bool isMostActive, 
								int? relativeOrder, double calculatedTickSize, 
								PeriodType periodType,
                                string bondAliasName, string bondAliasDescription, int? symbolPrefixId) 
								: base(instrumentId, fullName, displayName,
                                     description, highLowRule, instrumentType, exchangeInstrumentName,
                                     canTransmit, instrumentFamily, commodity, invariantId, contractNumber, contractScale, gatewayInstrumentName,
                                     extendedDescription, cSpecType, cSpecTypeCode, underlyingInstrument,
                                     calculatedTickSize, bondAliasName, bondAliasDescription, symbolPrefixId)
    {
      // This overload passes relativeOrder only to initialize, not to the base constructor.
      initialize(expirationDate, firstNoticeDate, contractYear, periodValue, isMostActive, relativeOrder, periodType);
    }

    public FutureInstrumentMetadata(int instrumentId, string fullName, string displayName,
                                string description, HighLowRule highLowRule, InstrumentType instrumentType,
                                string exchangeInstrumentName, bool canTransmit, string instrumentFamily,
                                int commodityId, int? invariantId, int? contractNumber, DisplayScale contractScale,
                                string gatewayInstrumentName, string extendedDescription, 
                                CSpecType cSpecType, string cSpecTypeCode,
                                int underlyingInstrumentId, 
								DateTime expirationDate, DateTime firstNoticeDate,
                                int contractYear, int periodValue, 
								bool isMostActive, int? relativeOrder, double calculatedTickSize, 
								PeriodType periodType, string bondAliasName,
                                string bondAliasDescription, int? symbolPrefixId) 
								: base(instrumentId, fullName, displayName,
                                     description, highLowRule, instrumentType, exchangeInstrumentName,
                                     canTransmit, instrumentFamily, commodityId, invariantId, contractNumber, contractScale, gatewayInstrumentName,
                                     extendedDescription, cSpecType, cSpecTypeCode, underlyingInstrumentId,
                                     calculatedTickSize, bondAliasName, bondAliasDescription, symbolPrefixId, relativeOrder)
    {
      // relativeOrder goes both to the base constructor and to initialize, which sets
      // RelativeOrder again.
      initialize(expirationDate, firstNoticeDate, contractYear, periodValue, isMostActive, relativeOrder, periodType);
    }

    private void initialize(DateTime expirationDate,
                            DateTime firstNoticeDate, 
                            int contractYear, int periodValue, bool isMostActive, int? relativeOrder,
                           PeriodType periodType)
    {
      _expirationDateTime = expirationDate;
      // The time of day is cut off here, unlike the expiration, which keeps its time.
      _firstNoticeDate = firstNoticeDate.Date;
      _contractYear = contractYear;
      _periodValue = periodValue;
      _isMostActive = isMostActive;
      // A missing relative order is stored as int.MinValue, the same value deserialize uses when
      // that field is absent from the stream.
      RelativeOrder = relativeOrder.HasValue ? relativeOrder.Value : int.MinValue;
      _periodType = periodType;
      // For example, Month with 3 gives 3, Month with 13 gives 0, and any other period type gives
      // 0.
      _contractMonth = isCorrectMonth(periodType, periodValue) ? periodValue : 0;
    }

    private static bool isCorrectMonth(PeriodType periodType, int periodValue)
    {
      // Both bounds are inclusive.
      return periodType == PeriodType.Month && 1 <= periodValue && periodValue <= 12;
    }
    
    public FutureInstrumentMetadata(FutureInstrumentMetadata obj) : base(obj)
    {
      // Copies the future-specific fields; assign does not touch RelativeOrder.
      assign(obj);
    }

    /// <summary>
    /// Initializes new instance from sent array of bytes
    /// </summary>
    /// <param name="version">version of input data</param>
    /// <param name="reader">BitReader instance containing the state of decoder stream</param>
    public FutureInstrumentMetadata(byte version, IBitReader reader)
      : base(version, reader.GetCountedReader())
    {
      // Base state comes from a counted sub-reader; the future fields are then read from the
      // remaining bits of reader.
      deserialize(reader);
    }
    #endregion


    #region Implementation of IFutureInstrumentDefinition

    /// <summary>
    /// Date part only; ExpirationDateTime keeps the time of day.
    /// </summary>
    public override DateTime ExpirationDate { get { return _expirationDateTime.Date; } }
    public override DateTime ExpirationDateTime { get { return _expirationDateTime; } }
    public DateTime FirstNoticeDate { get { return _firstNoticeDate; } }
    public int ContractYear { get { return _contractYear; } }
    public int ContractMonth { get { return _contractMonth; } }

    public override bool IsExpired(DateTime currentUtcTime)
    {
      // Works at day granularity. With expiration on day D, the contract is live through D+2 and
      // expired from D+3, whatever the time of day on either side.
      return currentUtcTime.Date > ExpirationDate.AddDays(2);
    }

    public bool IsMostActive { get { return _isMostActive; } }
    public PeriodType PeriodType { get { return _periodType; } }
    public int PeriodValue { get { return _periodValue; } }

    #endregion

    #region Overrides of IEncoder
    public override IBitWriter Serialize(byte version)
    {
      lock (SyncRoot)
      {
        IBitWriter writer = new BitWriter();
        // Parent state goes first as a counted byte array, so the reader can hand it to the base
        // decoder as a bounded block.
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
       // Only the date is written, so a decoded instance holds a midnight expiration.
       writer.WriteQUAREVIADate(_expirationDateTime.Date);
      // Packs year and month as the first day of the contract month. When the period is not a
      // valid month, EARLIEST_TIME is written instead.
      var contractMonthValue = isCorrectMonth(_periodType, _periodValue)
                                 ? TimeUtilities.CreateTime(_contractYear, _contractMonth, 1)
                                 : QUAREVIAEpoch.EARLIEST_TIME;
      // The month count is written unsigned in exactly MONTHS_WIDTH bits.
      writer.WriteUInt((uint)TimeUtilities.ToMonths(contractMonthValue), QUAREVIAEpoch.MONTHS_WIDTH);
      // A fixed date-time slot kept in the layout; deserialize reads it and discards it.
      writer.WriteQUAREVIADateTime(QUAREVIAEpoch.INVALID_TIME);
      writer.WriteBool(_isMostActive);
	  // RelativeOrder is cast to uint first, so int.MinValue goes out as 2147483648 and the int
	  // cast in deserialize turns it back into int.MinValue.
	  writer.WriteVarByteULong((uint)RelativeOrder);
      //7.08 added contract year and period type and value
      writer.WriteVarByteLong(_contractYear);
      // The period type travels as a single byte.
      writer.WriteByte((byte)_periodType);
      writer.WriteVarByteLong(_periodValue);
      // Last field written; deserialize reads it only when bits remain.
      writer.WriteQUAREVIADate(_firstNoticeDate);
    }

    #endregion

    #region Data deserialization logic
    private void deserialize(IBitReader reader)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
      // Yields a date only; any time of day from the source is not restored.
      _expirationDateTime = reader.ReadQUAREVIADate();

      // Year and month are first taken from the packed month count; later fields can override
      // them.
      var contractMonthValue = TimeUtilities.FromMonths(reader.ReadUInt(QUAREVIAEpoch.MONTHS_WIDTH));
      _contractYear = contractMonthValue.Year;
      _contractMonth = contractMonthValue.Month;

      // Steps past the date-time slot; its value is not used.
      reader.ReadQUAREVIADateTime(); 
	  // From here on each field is optional. When the stream ends, the flag becomes false and
	  // RelativeOrder falls back to int.MinValue.
	  _isMostActive = reader.AvailableBits > 0 ? reader.ReadBool() : false;
      RelativeOrder = reader.AvailableBits > 0 ? (int)reader.ReadVarByteULong() : int.MinValue;
      // An explicit contract year replaces the year taken from the packed month.
      if(reader.AvailableBits > 0) _contractYear = (int) reader.ReadVarByteLong();
      // A missing period type defaults to Month.
      _periodType = reader.AvailableBits > 0
                      ? (PeriodType) reader.ReadByte()
                      : PeriodType.Month;
      // When the period value is absent, _periodValue keeps its previous value (0 on a new
      // instance) and the contract month from the packed count stays.
      if (reader.AvailableBits > 0)
      {
          _periodValue = (int) reader.ReadVarByteLong();
          // Recomputed as in initialize, so a non-month period ends with contract month 0 even if
          // the packed count gave another month.
          _contractMonth = isCorrectMonth(_periodType, _periodValue) ? _periodValue : 0;  
      } 
      //7.08
      if (reader.AvailableBits > 0) _firstNoticeDate = reader.ReadQUAREVIADate();
    }
    #endregion

    #region Implementation of ICloneable

    public override void Assign(object obj)
    {
      lock (SyncRoot)
      {
        base.Assign(obj);
        // base.Assign runs before this cast, which throws InvalidCastException for an obj that is
        // not a FutureInstrumentMetadata.
        assign((FutureInstrumentMetadata)obj);
      }
    }

    private void assign(FutureInstrumentMetadata obj)
    {
      _expirationDateTime = obj._expirationDateTime;
      _firstNoticeDate = obj._firstNoticeDate;
      _contractYear = obj._contractYear;
      _contractMonth = obj._contractMonth; 
      _isMostActive = obj._isMostActive;
      // Reads the other instance's properties, which return these same fields unchanged.
      _periodType = obj.PeriodType;
      _periodValue = obj.PeriodValue;
    }

    public override object Clone()
    {
      lock (SyncRoot)
      {
        // The copy is taken while other locked calls on this instance are held off.
        return new FutureInstrumentMetadata(this);
      }
    }
    #endregion

    #region Overrides of Object

    public override string ToString()
    {
      return new ToStringUtility(typeof(FutureInstrumentMetadata)).
        AppendBase(base.ToString()).
        Append("ExpirationDate", _expirationDateTime).
        Append("ContractYear", _contractYear).
        Append("ContractMonth", _contractMonth).
        Append("IsMostActive", _isMostActive).
        Append("PeriodType", _periodType).
        Append("PeriodValue", _periodValue).
        Append("FirstNoticeDate", _firstNoticeDate).
        ToString();
    }

    /// <summary>
    /// Compares the full expiration including its time, plus every other future field;
    /// RelativeOrder is not checked at this level.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (!base.Equals(obj))
        return false;

      FutureInstrumentMetadata futureInstrumentDefinition = obj as FutureInstrumentMetadata;
      if (futureInstrumentDefinition == null)
        return false;

      // check ExpirationDate
      if (_expirationDateTime != futureInstrumentDefinition._expirationDateTime)
        return false;

      // check FirstNoticeDate
      if (_firstNoticeDate != futureInstrumentDefinition._firstNoticeDate)
        return false;

      // check ContractYear
      if (_contractYear != futureInstrumentDefinition._contractYear)
        return false;

      // check ContractMonth
      if (_contractMonth != futureInstrumentDefinition._contractMonth)
        return false;

      // check IsMostActive
      if (_isMostActive != futureInstrumentDefinition._isMostActive)
        return false;

      // check PeriodType
      if (_periodType != futureInstrumentDefinition._periodType)
        return false;

      // check PeriodValue
      if (_periodValue != futureInstrumentDefinition._periodValue)
        return false;

      return true;
    }
    #endregion
  }
}

using System;
using System.Resources;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Data.Quote
{
	/// <summary>
	/// The Special class represents daily special properties and implements
	/// <see cref="ISerializable"/> interface providing dynamic serialization functionality.
	/// </summary>
	public sealed class Special : QuoteBase
	{
		/// <summary>
		/// Defines the daily special type that came as an optional special value in the message.
		/// </summary>
		private enum SpecialType: byte
		{
			/// <summary>
			/// The byte values are the wire format; 9 is skipped and Last is pinned to 10. Do not
			/// renumber the members.
			/// </summary>
			Undefined,
			Open,
			High,
			Low,
			Close,
			Settlement,
			OpenInterest,
			DailyVolume,
			BullishConsensus,
			/// <summary>
			/// Members after Last take 11 to 16 implicitly, so inserting a member here would shift
			/// them.
			/// </summary>
			Last = 10,
			UpTicks,
			DownTicks,
			OpenRangeHigh,
			OpenRangeLow,
			CloseRangeHigh,
			CloseRangeLow,
		}

		#region Public Constants
		/// <summary>
		/// Default value for open interest.
		/// </summary>
		public static readonly ulong OpenInterestNotSet = 0;
		/// <summary>
		/// Default value for bullish consensus.
		/// </summary>
		public static readonly byte BullishConsensusNotSet = 255;
		/// <summary>
		/// Default value for up and down ticks.
		/// </summary>
		public static readonly uint TicksNotSet = 0;
		/// <summary>
		/// Default value for trading date.
		/// </summary>
		public static readonly DateTime TimeNotSet = DateTime.MinValue;
		#endregion

		/// <summary>
		/// Creates an instance of this class.
		/// </summary>
		/// <param name="utcDateTime">Time in UTC representing the time property.</param>
		/// <param name="instrumentId">Instrument ID.</param>
		public Special(DateTime utcDateTime, int instrumentId): base(utcDateTime, instrumentId)
		{
		}

		/// <summary>
		/// Creates an instance of this class.
		/// </summary>
		/// <param name="utcDateTime">Time in UTC representing the time property.</param>
		/// <param name="instrumentId">Instrument ID.</param>
		/// <param name="tradingDate">Trading date.</param>
		public Special(DateTime utcDateTime, int instrumentId, DateTime tradingDate): base(utcDateTime, instrumentId)
		{
			_tradingDate = tradingDate;
		}

		/// <summary>
		/// Creates an instance of this class as a shallow copy of the source.
		/// </summary>
		/// <param name="special">An instance of the <see cref="Special"/> class to be copied.</param>
		public Special(Special special): base(special)
		{
			// Only one special value is held at a time, so copying copies the type with its value.
			assign(special);
		}

		/// <summary>
		/// Creates an instance of this class as a copy of the source with a new date/time.
		/// </summary>
		/// <param name="special">An instance of the <see cref="Special"/> class to be copied.</param>
		/// <param name="tradingDate">Trading date to set as value of the <see cref="TradingDate"/> property.</param>
		public Special(Special special, DateTime tradingDate): base(special)
		{
			assign(special);
			// The trading date is set after assign so it replaces the copied date.
			_tradingDate = tradingDate;
		}

		/// <summary>
		/// Creates an instance of this class from a serialized binary stream.
		/// </summary>
		/// <param name="serializationVersion">Version of serialization for the CarrayAdapter.</param>
		/// <param name="reader">The BitReader to read serialization data from.</param>
		public Special(byte serializationVersion, IBitReader reader): base(serializationVersion, reader)
		{
			// Base fields are read by the base constructor first, then the trading date, type byte
			// and optional value.
			deserialize(reader);
		}

		/// <summary>
		/// Trading Date.
		/// </summary>
		/// <remarks> This property is a readed only local time. Marked by UTC time.</remarks>
		public DateTime TradingDate					{ get {return this._tradingDate;}}

		/// <summary>
		/// Opening price of <see cref="QuoteBase.Instrument"/>.
		/// </summary>
		public double Open							{ get {return this.getValue(SpecialType.Open, PriceNotSet);} set {this.setValue(SpecialType.Open, value, PriceNotSet);}}

		/// <summary>
		/// Gets a precision of the <see cref="Open"/> property.
		/// </summary>
		public uint OpenPrecision
		{
			get
			{
				decimal value = Convert.ToDecimal(Open);
				// The double goes through decimal to count decimal places. Values outside the
				// decimal range throw OverflowException.
				return ExposedDecimal.GetPrecision(ref value);
			}
		}

		/// <summary>
		/// "High value" of <see cref="QuoteBase.Instrument"/>.
		/// </summary>
		public double High							{ get {return this.getValue(SpecialType.High, PriceNotSet);} set {this.setValue(SpecialType.High, value, PriceNotSet);}}

		/// <summary>
		/// Gets a precision of the <see cref="High"/> property.
		/// </summary>
		public uint HighPrecision
		{
			get
			{
				decimal value = Convert.ToDecimal(High);
				return ExposedDecimal.GetPrecision(ref value);
			}
		}

		/// <summary>
		/// "Low value" of <see cref="QuoteBase.Instrument"/>.
		/// </summary>
		public double Low							{ get {return this.getValue(SpecialType.Low, PriceNotSet);} set {this.setValue(SpecialType.Low, value, PriceNotSet);}}
		
		/// <summary>
		/// Gets a precision of the <see cref="Low"/> property.
		/// </summary>
		public uint LowPrecision
		{
			get
			{
				decimal value = Convert.ToDecimal(Low);
				return ExposedDecimal.GetPrecision(ref value);
			}
		}

		/// <summary>
		/// Closing price of <see cref="QuoteBase.Instrument"/>.
		/// </summary>
		public double Close							{ get {return this.getValue(SpecialType.Close, PriceNotSet);} set {this.setValue(SpecialType.Close, value, PriceNotSet);}}
		
		/// <summary>
		/// Gets a precision of the <see cref="Close"/> property.
		/// </summary>
		public uint ClosePrecision
		{
			get
			{
				decimal value = Convert.ToDecimal(Close);
				return ExposedDecimal.GetPrecision(ref value);
			}
		}

		/// <summary>
		/// Settlement price of <see cref="QuoteBase.Instrument"/>.
		/// </summary>
		public double Settlement					{ get {return this.getValue(SpecialType.Settlement, PriceNotSet);} set {this.setValue(SpecialType.Settlement, value, PriceNotSet);}}

		/// <summary>
		/// Gets a precision of the <see cref="Settlement"/> property.
		/// </summary>
		public uint SettlementPrecision
		{
			get
			{
				decimal value = Convert.ToDecimal(Settlement);
				return ExposedDecimal.GetPrecision(ref value);
			}
		}

		/// <summary>
		/// Represents the last known business day volume for the instrument.
		/// </summary>
		public ulong OpenInterest					{ get {return (ulong)this.getValue(SpecialType.OpenInterest, OpenInterestNotSet);} set {this.setValue(SpecialType.OpenInterest, value, OpenInterestNotSet);}}

		/// <summary>
		/// Represents the total volume for the last completed historical day for the instrument.
		/// </summary>
		public ulong DailyVolume					{ get {return (ulong)this.getValue(SpecialType.DailyVolume, VolumeNotSet);} set {this.setValue(SpecialType.DailyVolume, value, VolumeNotSet);}}

		/// <summary>
		/// Represents a proprietary measure of market "positivity" or bias for the instrument.		
		/// </summary>
		public byte BullishConsensus				{ get {return (byte)this.getValue(SpecialType.BullishConsensus, BullishConsensusNotSet);} set {this.setValue(SpecialType.BullishConsensus, value, BullishConsensusNotSet);}}

		/// <summary>
		/// Represents last data aggregated from <see cref="Trade"/> data.
		/// </summary>
		public double Last							{ get {return this.getValue(SpecialType.Last, PriceNotSet);} set {this.setValue(SpecialType.Last, value, PriceNotSet);}}

		/// <summary>
		/// Gets or sets "Number of "Up" ticks" during the day for the instrument.
		/// </summary>
		public uint UpTicks							{ get {return (uint)this.getValue(SpecialType.UpTicks, TicksNotSet);} set {this.setValue(SpecialType.UpTicks, value, TicksNotSet);}}

		/// <summary>
		/// Gets or sets number of "Down" ticks during the day for the instrument.
		/// </summary>
		public uint DownTicks						{ get {return (uint)this.getValue(SpecialType.DownTicks, TicksNotSet);} set {this.setValue(SpecialType.DownTicks, value, TicksNotSet);}}
	
		/// <summary>
		/// Gets or sets high value of the first application-defined one-minute interval after the futures contract is opened.
		/// </summary>
		public double OpenRangeHigh					{ get {return this.getValue(SpecialType.OpenRangeHigh, PriceNotSet);} set {this.setValue(SpecialType.OpenRangeHigh, value, PriceNotSet);}}

		/// <summary>
		/// Gets or sets low value of the first application-defined one-minute interval after the futures contract is opened.
		/// </summary>
		public double OpenRangeLow					{ get {return this.getValue(SpecialType.OpenRangeLow, PriceNotSet);} set {this.setValue(SpecialType.OpenRangeLow, value, PriceNotSet);}}
				
		/// <summary>
		/// Gets or sets high value of the last application-defined one-minute interval before the futures contract is closed.
		/// </summary>
		public double CloseRangeHigh				{ get {return this.getValue(SpecialType.CloseRangeHigh, PriceNotSet);} set {this.setValue(SpecialType.CloseRangeHigh, value, PriceNotSet);}}
				
		/// <summary>
		/// Gets or sets low value of the last application-defined one-minute interval before the futures contract is closed.
		/// </summary>
		public double CloseRangeLow					{ get {return this.getValue(SpecialType.CloseRangeLow, PriceNotSet);} set {this.setValue(SpecialType.CloseRangeLow, value, PriceNotSet);}}
		
		/// <summary>
		/// Method to correctly serialize the message in a binary format.
		/// </summary>		
		public override IBitWriter Serialize(byte serializationVersion)
		{
			IBitWriter targetWriter = base.Serialize(serializationVersion);
			targetWriter.WriteQUAREVIADateTime(_tradingDate);
			// The type byte is always written, and the 8-byte double follows only when the type is
			// defined. This saves 8 bytes for date-only specials.
			targetWriter.WriteByte((byte)_specialType);
			if ((byte)_specialType != (byte)SpecialType.Undefined)
			{
				targetWriter.WriteDouble(_specialValue);
			}
			return targetWriter; 
		}

		/// <summary>
		/// Method to deserialize the message from a string of binary data.
		/// </summary>
		public override void Deserialize(byte serializationVersion, IBitReader reader)
		{
			base.Deserialize(serializationVersion, reader);
			deserialize(reader);
		}

		/// <summary>
		/// Formats this <see cref="Object"/> into a string.
		/// </summary>
		/// <param name="format">A <see cref="String"/> that specifies the format to use.</param>
		/// <returns>A <see cref="String"/> that represents the value of this instance.</returns>
		public override string ToString(string format)
		{
			// "G" shows only Open/High/Low/Close; the unset ones show their not-set default.
			if (format == "G")
			{
				return string.Format("Open = {1}{0}High = {2}{0}Low = {3}{0}Close = {4}", Environment.NewLine, Open, High, Low, Close);
			}
			return ToString();
		}

		/// <summary>
		/// Formats this <see cref="Object"/> into a string.
		/// </summary>
		/// <returns>A <see cref="String"/> that represents the value of this instance.</returns>
		public override string ToString()
		{
			ToStringUtility strBuilder = new ToStringUtility(typeof(Special));
			strBuilder.AppendBase(base.ToString());
			strBuilder.Append("TradingDate", _tradingDate);
			//unspecified value for the special, if exists
			if ((byte)_specialType != (byte)SpecialType.Undefined)
			{
				strBuilder.Append(_specialType.ToString(), _specialValue);
			}

			return strBuilder.ToString();
		}
		#region Internal Data
		private SpecialType _specialType;
		private double _specialValue;
		private DateTime _tradingDate = TimeNotSet;
		#endregion

		#region private

		//IClonable implementation
		protected override object Clone() 
		{
			return new Special(this);
		}

		private void deserialize(IBitReader reader)
		{
			_tradingDate = reader.ReadQUAREVIADateTime();
			// An out-of-range byte is cast without a check and is then treated as a defined type,
			// so a value is read for it.
			_specialType = (SpecialType)reader.ReadByte();
			if ((byte)_specialType != (byte)SpecialType.Undefined)
			{
				_specialValue = reader.ReadDouble();
			}
		}

		private double getValue(SpecialType specialType, double defaultValue)
		{
			//if mismatch return the default value
			//the default value then could mean: unknown(not specified), or v.v. (depends on the context)

			if (_specialType != specialType) return defaultValue;
			return _specialValue;
		}

		private void setValue(SpecialType specialType, double value, double defaultValue)
		{
			//if default val then set it as undefined
			//Only one special val can be set in a message in addition to time stamp.
			if (_specialType == specialType || _specialType == SpecialType.Undefined)
			{
				// Setting the default clears the slot, so storing a real value equal to the
				// default is not possible.
				if (value == defaultValue)
				{
					_specialType = SpecialType.Undefined;
				}
				else
				{
					_specialType = specialType;
					_specialValue = value;
				}
			}
			else
			{
				// Setting the default for a different type while another type is held is a silent
				// no-op.
				if (value != defaultValue) throw new InvalidOperationException("Only one optional field can be added to the Special (in addition to TradingDate).");
			}
		}

		///<summary>Assigns an object to this.</summary>
		///<param name="obj">Right hand side.</param>
		public override void Assign(object obj) 
		{ 
			base.Assign(obj); 
			// The cast throws InvalidCastException if obj is not a Special.
			assign((Special)obj);
		}

		private void assign(Special obj)
		{
			this._tradingDate = obj._tradingDate;
			this._specialType = obj._specialType;
			this._specialValue = obj._specialValue;
		}
		#endregion
	}
}

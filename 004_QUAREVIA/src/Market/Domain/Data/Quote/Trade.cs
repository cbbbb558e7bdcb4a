using System;
using System.Resources;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Data.Quote
{
	/// <summary>
	/// The Trade class represents "last" quote data.
	/// </summary>
	public sealed class Trade : TradeBase
	{
		/// <summary>
		/// Default sales subproperty type.
		/// </summary>
		public const SalesSubProperty DEFAULT_SALESSUBPROPERTY = SalesSubProperty.Regular;

		/// <summary>
		/// Creates an instance of this class.
		/// </summary>
		/// <param name="utcDateTime">Time in UTC representing the Trade.</param>
		/// <param name="instrumentId">Instrument ID.</param>
		/// <param name="price">Trade price.</param>
		/// <param name="volume">Trade volume.</param>
		public Trade(DateTime utcDateTime, int instrumentId, double price, ulong volume) : base(utcDateTime, instrumentId)
		{
			// Optional fields keep their defaults: TradeId 0, sub-property 0, cumulative volume
			// VolumeNotSet.
			_price = price;
			_volume = volume;
		}

		/// <summary>
		/// Creates an instance of this class as a shallow copy of the source.
		/// </summary>
		/// <param name="trade">An instance of the <see cref="Trade"/> class to be copied.</param>
		public Trade(Trade trade) : base(trade)
		{
			assign(trade);
		}

		/// <summary>
		/// Creates an instance of this class from a serialized binary stream.
		/// </summary>
		/// <param name="serializationVersion">Version of serialization for the CarrayAdapter.</param>
		/// <param name="reader">The BitReader to read serialization data from.</param>
		public Trade(byte serializationVersion, IBitReader reader) : base(serializationVersion, reader)
		{
			deserialize(reader);
		}
		
		/// <summary>
		/// Gets or sets trade price.
		/// </summary>
		public double Price
		{
			get
			{
				return _price;
			}
			set
			{
				_price = value;
			}
		}

		/// <summary>
		/// Gets a precision of the <see cref="Price"/> property.
		/// </summary>
		public uint PricePrecision
		{
			get
			{
				decimal value = Convert.ToDecimal(Price);
				// The double goes through decimal to count decimal places; for example, 12.25
				// gives 2.
				return ExposedDecimal.GetPrecision(ref value);
			}
		}
		/// <summary>
		///	Gets or sets trade volume.
		/// </summary>
		public ulong Volume
		{
			get
			{
				return _volume;
			}
			set
			{
				_volume = value;
			}
		}
		
		/// <summary>
		/// Gets or sets cumulative day volume, as reported by the exchange.
		/// </summary>
		public ulong CumulativeVolumeOfDay
		{
			get
			{
				return _cumulativeVolumeOfDay;
			}
			set
			{
				_cumulativeVolumeOfDay = value;
			}
		}
		
		/// <summary>
		/// Gets or sets trade operator ID, usually an Exchange specific ID.
		/// </summary>
		/// <remarks>Existing systems will probably elect to store a hash of the exchange trade id.</remarks>
		public uint TradeId
		{
			get
			{
				return _tradeId;
			}
			set
			{
				_tradeId = value;
			}
		}
		
		/// <summary>
		/// Gets or sets subproperties of this particular trade.
		/// </summary>
		public SalesSubProperty SalesSubProperty
		{
			get
			{
				return _salesSubProperty;
			}
			set
			{
				_salesSubProperty = value;
			}
		}

		/// <summary>
		/// Method to correctly serialize the message in a binary format.
		/// </summary>		
		public override IBitWriter Serialize(byte serializationVersion)
		{
			IBitWriter targetWriter = base.Serialize(serializationVersion);
			targetWriter.WriteDouble(this._price);
			// The volume is written in a variable-length byte form, so small values take fewer
			// bytes.
			targetWriter.WriteVarByteULong(this._volume);
			serializeTradeOptionalFields(targetWriter);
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
		/// Formats the value of the current object into the string according to the specified format.
		/// </summary>
		/// <param name="format"> The format to use.</param>
		public override string ToString(string format)
		{
			if (format == "G")
			{
				return string.Format("Trade {0} @ {1}", Volume, Price);
			}
			return this.ToString();
		}
		
		/// <summary>
		/// Formats this <see cref="Object"/> into a string.
		/// </summary>
		/// <returns>A <see cref="String"/> that represents the value of this instance.</returns>
		public override string ToString()
		{
			ToStringUtility strBuilder = new ToStringUtility(typeof(Trade)).AppendBase(base.ToString())
				.Append("Price", Price);
			if (Volume != VolumeNotSet)
			{
				strBuilder.Append("Volume", Volume);
			}
			// The optional fields are listed only when they differ from the value that suppresses
			// their serialization.
			if (TradeId != 0)
			{
				strBuilder.Append("TradeId", TradeId);
			}
			if (this.SalesSubProperty != 0)
			{
				strBuilder.Append("SalesSubProperty", this.SalesSubProperty);
			}
			// This compares against a literal sentinel, not VolumeNotSet, so the text output may
			// not match what is serialized.
			if (CumulativeVolumeOfDay != 10000000000000000000UL)
			{
				strBuilder.Append("CumulativeVolumeOfDay", CumulativeVolumeOfDay);
			}
			return strBuilder.ToString();
		}
				
		#region private      
		//IClonable implementation
		protected override object Clone() 
		{
			return new Trade(this);
		}

		private ulong			_cumulativeVolumeOfDay = VolumeNotSet;
		private double			_price;
		private SalesSubProperty _salesSubProperty;
		private uint			_tradeId;
		private ulong			_volume = VolumeNotSet;

		private void deserialize(IBitReader reader)
		{
			//mandatory field
			_price = reader.ReadDouble();
			// Optional fields follow, each as an 8-bit id and a value, until the factory stops
			// them.
			_volume = reader.ReadVarByteULong();
			//optional fields
			SerializationFactory.HandleOptionalFields(
				tradeOptionalFieldHandler,
				QuoteWidths.FIELD_ID,
				reader
			);
		}

		private void serializeTradeOptionalFields(IBitWriter targetWriter)
		{
			//serialize optional field here
			//TradeId
			if (_tradeId != 0)
			{
				targetWriter.WriteUInt((uint) FieldId.TradeId, QuoteWidths.FIELD_ID);
				targetWriter.WriteVarByteULong((ulong)_tradeId);
			}
			//SalesSubProperties
			if (_salesSubProperty != 0) 
			{
				targetWriter.WriteUInt((uint) FieldId.SalesSubProperty, QuoteWidths.FIELD_ID);
				// The sub-property must fit in 3 bits (0 to 7), or higher bits are lost.
				targetWriter.WriteUInt((byte)_salesSubProperty, QuoteWidths.SALES_SUB_PROPERTY);
			}
			//CumulativeDailyVolume
			if (_cumulativeVolumeOfDay != VolumeNotSet) 
			{
				targetWriter.WriteUInt((uint) FieldId.CumulativeDailyVolume, QuoteWidths.FIELD_ID);
				targetWriter.WriteVarByteULong(_cumulativeVolumeOfDay);
			}
		}

		private bool tradeOptionalFieldHandler(uint fieldId, IBitReader fieldReader)
		{
			// Returning false tells the factory the id is unknown. True means the field was
			// consumed.
			switch (fieldId)
			{
					//deserialize optional field here
				case (uint) FieldId.SalesSubProperty:
					{
						_salesSubProperty = (SalesSubProperty) fieldReader.ReadUInt(QuoteWidths.SALES_SUB_PROPERTY);
						return true;
					}
				case (uint) FieldId.CumulativeDailyVolume:
					{
						_cumulativeVolumeOfDay = fieldReader.ReadVarByteULong();
						return true;
					}
				case (uint) FieldId.Zero:
					return true;
				case (uint) FieldId.TradeId:
					{
						// The id is read as a ulong and truncated to 32 bits.
						_tradeId = (uint)fieldReader.ReadVarByteULong();
						return true;
					}
				default:
					return false;
			}
		}

		///<summary>Assigns an object to this.</summary>
		///<param name="obj">Right hand side.</param>
		public override void Assign(object obj) 
		{ 
			base.Assign(obj); 
			// The cast throws if obj is not a Trade.
			assign((Trade)obj);
		}

		private void assign(Trade obj) 
		{
			this._cumulativeVolumeOfDay = obj._cumulativeVolumeOfDay;
			this._price = obj._price;
			this._salesSubProperty = obj._salesSubProperty;
			this._tradeId = obj._tradeId;
			this._volume = obj._volume;
		}
		#endregion
	}
}

using System;
using System.Collections.Generic;
using System.Resources;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Data.Quote
{
	/// <summary>
	/// The QuoteSet class represents date and time properties and 
	/// consists of <see cref="QuoteBase"/>-derived objects.
	/// </summary>
	public class QuoteSet : ITimeSeriesData
	{
		#region Properties
		/// <summary>
		/// Gets list of <see cref="QuoteBase"/>-derived objects from this set.
		/// </summary>
		public IList<QuoteBase> Quotes
		{
			get
			{
				return _quotes;
			}
		}

		/// <summary>
		/// Gets or sets flag that signals that this QuoteSet is the first QuoteSet in a sequence.
		/// </summary>
		public bool IsFirst
		{
			get
			{
				return _isFirst;	
			}
			set
			{
				_isFirst = value;	
			}
		}

		/// <summary>
		/// Gets or sets flag that signals that this QuoteSet is the last QuoteSet in a sequence.
		/// </summary>
		public bool IsLast
		{
			get
			{
				return _isLast;	
			}
			set
			{
				_isLast = value;	
			}
		}
		
		/// <summary>
		/// Gets the index of a quote DataSet instance within bucket.
		/// </summary>
		/// <remarks>
		/// This property is not serializable.
		/// </remarks>
		public int Index
		{
			get
			{
				return _index;
			}
		}		
		#endregion

		#region Constructors
		/// <summary>
		/// Creates an instance of this class.
		/// </summary>
		/// <param name="utcDateTime">Time in UTC representing the beginning of the QuoteSet.</param>
		/// <param name="isFirst">Indicates whether the QuoteSet is the first in a series within bucket.</param>
		public QuoteSet(System.DateTime utcDateTime, bool isFirst)
		{
			UtcDateTime = utcDateTime;
			_quotes = new List<QuoteBase>();
			_isFirst = isFirst;
			// A new set starts out marked as last; clear IsLast when another set follows it.
			_isLast = true;
		}
		
		/// <summary>
		/// Creates an instance of this class.
		/// </summary>
		/// <param name="utcDateTime">Time in UTC representing the beginning of the QuoteSet.</param>
		/// <param name="index">The index of the quote Data instance within bucket.</param>
		public QuoteSet(System.DateTime utcDateTime, int index)
		{
			UtcDateTime = utcDateTime;
			_quotes = new List<QuoteBase>();
			_index = index;
			// Index 0 marks the first set in the bucket.
			_isFirst = (index == 0);
			_isLast = true;
		}

		/// <summary>
		/// Creates an instance of this class from a serialized binary stream.
		/// </summary>
		/// <param name="version">Version of serialization for the CarrayAdapter.</param>
		/// <param name="reader">The BitReader to read serialization data from.</param>
		public QuoteSet(byte version, IBitReader reader)
		{
			// A private helper is called because Deserialize is virtual through the interface, and
			// the constructor should not dispatch to it.
			desereialize(version, reader);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Adds a quote to this set.
		/// </summary>
		/// <param name="quote">The quote to add.</param>
		/// <exception cref="ArgumentNullException">If the quote is null.</exception>
		public void Add(QuoteBase quote)
		{
			if (quote == null)
			{
				throw new ArgumentNullException("quote");
			}
			_quotes.Add(quote);
		}
		#endregion

		#region ISerializable Members

		/// <summary>
		/// Method to correctly serialize the message in a binary format.
		/// </summary>
		public virtual IBitWriter Serialize(byte version)
		{
			IBitWriter targetWriter = serializeTimeSection(version);
			
			targetWriter.WriteBool(_isFirst);
			targetWriter.WriteBool(_isLast);
			// The count is written in 8 bits, so a set of more than 255 quotes cannot be
			// written and is refused rather than written with a wrapped count.
			if (_quotes.Count > (1 << QUOTE_COUNT_BITS) - 1)
			{
				throw new InvalidOperationException("The quote set holds more quotes than its count field can store.");
			}
			targetWriter.WriteUInt((uint)_quotes.Count, QUOTE_COUNT_BITS);
			for (int i = 0; i < _quotes.Count; i++)
			{
				// Each quote is written as a counted byte array. Every element must implement
				// ISerializable or the cast throws.
				targetWriter.WriteCountedByteArray(((ISerializable)_quotes[i]).Serialize(version).Bytes);
			}

        	return targetWriter;			
		}

		/// <summary>
		/// Method to deserialize the message from a string of binary data.
		/// </summary>
		public void Deserialize(byte version, IBitReader reader)
		{
			desereialize(version, reader);
		}
		
		private void desereialize(byte version, IBitReader reader)
		{
			// Collection state is reset so a repeated Deserialize does not append to old quotes.
			deserializeTimeSection(version, reader);
			_quotes = new List<QuoteBase>();
			
			_isFirst = reader.ReadBool();
			_isLast = reader.ReadBool();
			
			uint size = reader.ReadUInt(QUOTE_COUNT_BITS);
			for (uint i = 0; i < size;i++)
			{
				// A record that is not a QuoteBase is added as null. This list skips the null
				// check in Add.
				_quotes.Add((SerializationFactory.DeserializeObject(reader.GetCountedReader())) as QuoteBase);
			}
		}
		
		private void deserializeTimeSection(byte version, IBitReader reader)
		{	
			switch (version)
			{
				//epoch should be different in versions 0 and 1
				case 0:
					// Version 0 stores time of day in milliseconds first, then days, which is the
					// reverse of the combined QUAREVIA format used by later versions.
					TimeSpan timeOfDayV0 = TimeSpan.FromMilliseconds(reader.ReadUInt(QUAREVIAEpoch.TIMEOFDAY_MILLISECONDS_WIDTH));
					_utcDateTime = TimeUtilities.FromDays(reader.ReadUInt(QUAREVIAEpoch.DAYS_WIDTH)) + timeOfDayV0;
					break;
				default:
					_utcDateTime = reader.ReadQUAREVIADateTime();
					break;
			}			
		}

		private IBitWriter serializeTimeSection(byte version)
		{
			IBitWriter targetWriter = new BitWriter();
			switch (version)
			{
				//epoch should be different in versions 0 and 1
				case 0:
					// This must mirror deserializeTimeSection. Milliseconds are truncated to a
					// whole number.
					targetWriter.WriteUInt((uint)_utcDateTime.TimeOfDay.TotalMilliseconds, QUAREVIAEpoch.TIMEOFDAY_MILLISECONDS_WIDTH);
					targetWriter.WriteUInt((uint)TimeUtilities.ToDays(_utcDateTime.Date), QUAREVIAEpoch.DAYS_WIDTH);
					break;
				default:
					targetWriter.WriteQUAREVIADateTime(this._utcDateTime);
					break;
			}
			
			return targetWriter;
		}

		#endregion

		#region ITimeSeriesData
		/// <summary>
		/// The implementation method of IComparable interface. Compares the message to the specified object and sorts by time.
		/// </summary>
		/// <seealso cref="IComparable.CompareTo"/>
		public int CompareTo(object objToCompare)
		{
			return TimeSeriesDataComparer.Compare(this, objToCompare);
		}

		/// <summary>
		/// Gets or sets time of the start of the quote set.
		/// </summary>
		/// <exception cref="ArgumentException">If passed time isn't in UTC.</exception>
		public System.DateTime UtcDateTime
		{
			get
			{
				return _utcDateTime;	
			}
			set
			{
				// Local or Unspecified kinds are rejected, not converted.
				if (DateTimeKind.Utc != value.Kind)
				{
                    throw new ArgumentException("The specified time was not in UTC");
				}
				_utcDateTime = TimeUtilities.Truncate(value);					
			}
		}	
		#endregion

		#region ToString
		/// <summary>
		/// Overridden from Object.
		/// </summary>
		public override string ToString()
		{
			ToStringUtility strBuilder = new ToStringUtility(GetType());
			strBuilder.Append("IsFirst", _isFirst);
			strBuilder.Append("IsLast", _isLast);
			for (int i = 0; i < _quotes.Count; i++)
			{
				strBuilder.Append("Quote #" + (i + 1), _quotes[i]);
			}
			return strBuilder.ToString();
		}

		#endregion

		#region private members
		
		private IList<QuoteBase> _quotes;
		private bool _isFirst;
		private bool _isLast;
		private int _index;
		private DateTime _utcDateTime = QUAREVIAEpoch.EARLIEST_TIME;
		private const int QUOTE_COUNT_BITS = 8;
		#endregion
	}
}

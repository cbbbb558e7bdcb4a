using System;
using System.Linq;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Sessions.Interfaces;

namespace QUAREVIA.Market.Domain.Metadata.Sessions
{
	/// <summary>
	/// Converts a calendar day of week plus a time of day into a span measured from the start of a
	/// trading day, which may begin on an earlier or later calendar day.
	/// </summary>
	internal static class SessionDescriptorUtility
	{
		/// <summary>
		/// Chooses whichever direction reaches the calendar day in fewer days. E.g. calendar Monday
		/// with trading Sunday gives forwards 1 and backwards 6, so the offset is measured
		/// forwards: 1 day plus the time of day.
		/// </summary>
		public static TimeSpan OffsetFromTradingDayToNearestDOW(DayOfWeek calendarDOW, TimeSpan calendarOffset, DayOfWeek tradingDOW)
		{
			int forwards = ((int)calendarDOW - (int)tradingDOW + 7) % 7;
			int backwards = ((int)tradingDOW - (int)calendarDOW + 7) % 7;

			// The two counts add up to 7 unless the days match, so they tie only when the days are
			// equal. That case returns before the direction is used.
			bool tradingDayExtendsForwards = forwards < backwards;

			TimeSpan offset = SessionDescriptorUtility.OffsetFromTradingDay(calendarDOW, calendarOffset, tradingDOW, tradingDayExtendsForwards);
			return offset;
		}

		/// <summary>
		/// The result is positive when the calendar day falls after the trading day's start, and
		/// negative when it falls on an earlier calendar day.
		/// </summary>
		public static TimeSpan OffsetFromTradingDay(DayOfWeek calendarDOW, TimeSpan calendarOffset, DayOfWeek tradingDOW, bool tradingDayExtendsForwards)
		{
			// The time of day must lie within a single day, or the day count below would be off.
			// Negative values are not checked here.
			if (calendarOffset.TotalDays >= 1.0)
			{
				throw new ArgumentException("calendarOffset must be less than 1 day");
			}

			// On the trading day itself the offset is just the time of day.
			if (calendarDOW == tradingDOW)
			{
				return calendarOffset;
			}

			int days;
			TimeSpan offset;

			if (tradingDayExtendsForwards)
			{
				days = (int)calendarDOW - (int)tradingDOW;
				days = ((days + 7) % 7);
				// Whole days plus the time of day in seconds; any fraction of a second is dropped
				// by the int cast.
				offset = new TimeSpan(days, 0, 0, (int)(calendarOffset.TotalSeconds));
			}
			else
			{
				int tradingDOWVal = (int)tradingDOW;
				int calendarDOWVal = (int)calendarDOW;
				// Counts the whole days between the trading day and the day after the calendar
				// day. E.g. trading Monday (1), calendar Sunday (0): 0 - 1 + 1 = 0. Trading Sunday
				// (0), calendar Saturday (6): 6 - 0 - 6 = 0.
				days = calendarDOWVal - tradingDOWVal + ((tradingDOWVal > calendarDOWVal) ? 1 : -6);
				// Time left until the end of the calendar day, as a negative number. E.g. 18:00 is
				// 64800 - 86400 = -21600 s, so Sunday 18:00 lies 6 hours before a Monday trading
				// day.
				int seconds = (int)(calendarOffset.TotalSeconds) - 86400;
				if (seconds > 0)
				{
					throw new ApplicationException("The calendarOffsetInSeconds is positive when the days are negative.");
				}

				offset = new TimeSpan(days, 0, 0, seconds);
			}

			return offset;
		}
	}

	/// <summary>An instance of this class represents a specific holiday for a specific exchange session.</summary>
	public sealed class SessionHolidayDescriptor : QUAREVIA.Framework.Domain.DataContract.ISerializable
	{
		/// <summary>
		/// Not written by Serialize, read by Deserialize or compared by Equals, so it is lost on a
		/// binary round trip.
		/// </summary>
		private int _commodityId;

		private int _sessionId;

		private IExchangeSessionDescriptor _parentSession;
		private string _holidayName;
		private DateTime _holidayDate;
		private bool _isYearly;
		private bool _isDailyBarContinuing;

		/// <summary>Initializes a new instance of the SessionHolidayDescriptor class.</summary>
		/// <param name="holidayName">The name of this holiday.</param>
		/// <param name="holidayDate">Represents the date of this holiday.</param>
		/// <param name="isYearly">Indicates that this holiday occurs annually.</param>
		/// <param name="isDailyBarContinuing">Indicates that this holiday's day is part of the previous day's daily and settlement bar.</param>
		/// <param name="sessionId">The session that is affected by this holiday.</param>
		public SessionHolidayDescriptor(string holidayName, DateTime holidayDate, bool isYearly, bool isDailyBarContinuing, int sessionId)
		{
			_sessionId = sessionId;

			_holidayName = holidayName;
			_holidayDate = holidayDate;
			_isYearly = isYearly;
			_isDailyBarContinuing = isDailyBarContinuing;
		}

		/// <summary>Initializes a new instance of the SessionHolidayDescriptor class.</summary>
		/// <param name="parentSession">The session that is affected by this holiday.</param>
		/// <param name="holidayName">The name of this holiday.</param>
		/// <param name="holidayDate">Represents the date of this holiday.</param>
		/// <param name="isYearly">Indicates that this holiday occurs annually.</param>
		/// <param name="isDailyBarContinuing">Indicates that this holiday's day is part of the previous day's daily and settlement bar.</param>
		public SessionHolidayDescriptor(IExchangeSessionDescriptor parentSession, string holidayName, DateTime holidayDate, bool isYearly, bool isDailyBarContinuing)
			: this(holidayName, holidayDate, isYearly, isDailyBarContinuing, parentSession.SessionId)
		{
			this.SetParentSession(parentSession);
		}

		/// <summary>Initializes a new instance of the SessionHolidayDescriptor class.</summary>
		/// <param name="parentSession">The session that is affected by this holiday.</param>
		/// <param name="version">The version of the binary format of the serialized descriptor.</param>
		/// <param name="reader">The reader from which to deserialize this descriptor.</param>
		public SessionHolidayDescriptor(byte version, IBitReader reader, IExchangeSessionDescriptor parentSession)
		{
			// The parent is assigned before reading so the message thrown below can name the
			// parent session and show the fields already read.
			_parentSession = parentSession;
			this.Deserialize(version, reader);
			if (null == parentSession)
			{
				// The exception is raised only after deserializing, so the reader has already
				// moved past this descriptor.
				throw new ArgumentException("Trying to deserialize a SessionHolidayDescriptor without a parent.  Descriptor: " + this.ToString());
			}
			_sessionId = parentSession.SessionId;
		}

		public void SetParentSession(IExchangeSessionDescriptor parentSession)
		{
			_parentSession = parentSession;
		}

		/// <summary>Gets or sets the id of the commodity to which this holiday applies.</summary>
		public int CommodityId
		{
			get { return _commodityId; }
			set { _commodityId = value; }
		}

		/// <summary>Gets the session to which this holiday applies.</summary>
		public IExchangeSessionDescriptor ParentSession
		{
			get { return _parentSession; }
		}

		/// <summary>Gets the name of this holiday.</summary>
		public string HolidayName
		{
			get { return _holidayName; }
		}

		/// <summary>Gets the date of this holiday.</summary>
		public DateTime HolidayDate
		{
			get { return _holidayDate; }
		}

		/// <summary>Gets a value indicating whether this holiday occurs annually.</summary>
		public bool IsYearly
		{
			get { return _isYearly; }
		}

		/// <summary>Gets a value indicating whether this holiday's day is part of the previous day's daily and settlement bar.</summary>
		public bool IsDailyBarContinuing
		{
			get { return _isDailyBarContinuing; }
		}

		public int SessionId
		{
			get { return _sessionId; }
		}

		/// <summary>Serializes this object into an array of bytes.</summary>
		/// <param name="version">The version of the binary format into which to serialize this descriptor.</param>
		/// <returns>The resultant binary array of the serialized data.</returns>
		public IBitWriter Serialize(byte version)
		{
			// The fields go into a separate writer so they can be emitted as one length-prefixed
			// block that Deserialize reads through GetCountedReader.
			IBitWriter writer = new BitWriter();
			IBitWriter subWriter = new BitWriter();

			// Versions 0 through 3 share one layout. Any other version writes an empty counted
			// block.
			switch (version)
			{
				case 0:
				case 1:
				case 2:
				case 3:
					this.serializeSessionHolidayDescriptorSectionTypeA(subWriter);
					break;
			}

			writer.WriteCountedByteArray(subWriter.Bytes);

			return writer;
		}

		/// <summary>Serializes the fields of this SessionHolidayDescriptor into a bit writer.</summary>
		/// <param name="writer">The bit writer to which to write.</param>
		private void serializeSessionHolidayDescriptorSectionTypeA(IBitWriter writer)
		{
			// Field order and widths must match deserializeSessionHolidayDescriptorSectionTypeA
			// exactly. The date is stored as a whole day count, so its time of day is not kept.
			writer.WriteUInt((UInt32) TimeUtilities.ToDays(_holidayDate), SessionMetadataWidths.SESSION_DATE_WIDTH);
			writer.WriteBool(_isYearly);
			writer.WriteBool(_isDailyBarContinuing);
			writer.WriteString(_holidayName);
		}

		/// <summary>Deserializes a binary blob into this object.</summary>
		/// <param name="version">The version of the binary format from which to deserialize the object.</param>
		/// <param name="reader">The bit reader from which to read.</param>
		public void Deserialize(byte version, IBitReader reader)
		{
			if (null == reader)
			{
				throw new ArgumentNullException("Deserialize", "Reader cannot be null");
			}

			// The whole counted block is taken as a sub-reader, so the fields are read only from
			// inside this descriptor's own bytes.
			IBitReader subReader = reader.GetCountedReader();

			// For a version outside 0 to 3, no fields are read and they keep their current values.
			switch (version)
			{
				case 0:
				case 1:
				case 2:
				case 3:
					this.deserializeSessionHolidayDescriptorSectionTypeA(subReader);
					break;
			}
		}

		/// <summary>Deserializes the fields of this SessionHolidayDescriptor from a bit reader.</summary>
		/// <param name="reader">The bit reader from which to read.</param>
		private void deserializeSessionHolidayDescriptorSectionTypeA(IBitReader reader)
		{
			// Reads the fields in the same order and widths as
			// serializeSessionHolidayDescriptorSectionTypeA writes them.
			_holidayDate = TimeUtilities.FromDays(reader.ReadUInt(SessionMetadataWidths.SESSION_DATE_WIDTH));
			_isYearly = reader.ReadBool();
			_isDailyBarContinuing = reader.ReadBool();
			_holidayName = reader.ReadString();
		}

		/// <summary>Converts a SessionHolidayDescriptor to a string representation.</summary>
		/// <returns>A string representation of this SessionHolidayDescriptor.</returns>
		public override string ToString()
		{
			ToStringUtility strRep = new ToStringUtility(typeof(SessionHolidayDescriptor));

			if (_parentSession == null)
			{
				strRep.Append("parentSessionID", "null");
			}
			else
			{
				strRep.Append("parentSessionID", _parentSession.SessionId);
			}


			strRep.Append("holidayName", _holidayName);
			strRep.Append("holidayDate", _holidayDate);
			strRep.Append("isYearly", _isYearly);
			strRep.Append("isDailyBarContinuing", _isDailyBarContinuing);

			return strRep.ToString();
		}

		public override bool Equals(object obj)
		{
			if (null != obj)
			{
				if (this.GetType() != obj.GetType())
				{
					return false;
				}

				SessionHolidayDescriptor s = (SessionHolidayDescriptor)obj;

				// Holidays with the same fields but different parent objects are equal if they
				// have the same session id.
				if (s._sessionId != this._sessionId)
				{
					return false;
				}

				if (s._holidayName != this._holidayName)
				{
					return false;
				}

				// Only the calendar date is compared; the time of day is ignored.
				if (s._holidayDate.Date != this._holidayDate.Date)
				{
					return false;
				}

				if (s._isYearly != this._isYearly)
				{
					return false;
				}

				if (s._isDailyBarContinuing != this._isDailyBarContinuing)
				{
					return false;
				}

				return true;
			}

			return false;
		}

		public override int GetHashCode()
		{
			// Like Equals, this hashes the session id and the date alone, not the parent object
			// itself or the time of day.
			int result = HashCodeUtility.SEED;

			result = HashCodeUtility.hash(result, this._sessionId);
			result = HashCodeUtility.hash(result, this._holidayName);
			result = HashCodeUtility.hash(result, this._holidayDate.Date);
			result = HashCodeUtility.hash(result, this._isYearly);
			result = HashCodeUtility.hash(result, this._isDailyBarContinuing);

			return result;
		}

	}

	/// <summary>Defines a set of const values which represent the widths of field types within a binary-serialized descriptor.</summary>
	internal static class SessionMetadataWidths
	{
		/// <summary>Indicates the length of an array of items where both this value and the array of items is to be serialized.</summary>
		public static readonly int ARRAY_LENGTH_WIDTH = 32;

		/// <summary>Indicates the length in bits of an on-the-wire session id.</summary>
		public static readonly int SESSION_ID_WIDTH = 32;

		/// <summary>Indicates the length in bits of an on-the-wire date value.</summary>
		public static readonly int SESSION_DATE_WIDTH = 32;

		/// <summary>Indicates the length in bits of an on-the-wire time value.</summary>
		public static readonly int SESSION_TIME_WIDTH = 32;

		/// <summary>Indicates the length in bits of an on-the-wire trading session type value.</summary>
		public static readonly int SESSION_TYPE_WIDTH = 32;

		/// <summary>Indicates the length in bits of an on-the-wire boolean value.</summary>
		public static readonly int SESSION_BOOLEAN_WIDTH = 1;
	}
}

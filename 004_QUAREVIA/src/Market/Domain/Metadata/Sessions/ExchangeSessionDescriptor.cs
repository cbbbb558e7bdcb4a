/*
 * Describes one exchange trading session: its ids, the date range it is in effect, its group
 * details and flags, plus lists of per-weekday descriptors and holidays. New weekday and holiday
 * entries pass through validation that rejects duplicates, entries from another session and, for
 * holidays, dates outside the effective range. Serialization wraps the session in a length-counted
 * byte array and nests each child descriptor the same way. Deserialization adds children through
 * the same Add methods, so incoming data is validated exactly like entries added in code.
 */
using System;
using System.Collections;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Sessions.Enums;
using QUAREVIA.Market.Domain.Metadata.Sessions.Interfaces;


namespace QUAREVIA.Market.Domain.Metadata.Sessions
{
	public class ExchangeSessionDescriptor : IExchangeSessionDescriptor, ISerializable
	{
		public ExchangeSessionDescriptor(int sessionId, int exchangeSessionId, DateTime effectiveStartDate, 
			DateTime effectiveEndDate, string groupName, SessionGroupType sessionGroupType,
			string groupAbbreviation, bool isPrimary, bool isTradeable, bool isErrorReportingSession)
		{
			// Fields are set before the range check so the exception message built by ToString
			// shows the session's values.
			_sessionId = sessionId;
			_exchangeSessionId = exchangeSessionId;
			_sessionGroupType = sessionGroupType;
			_groupName = groupName;
			_groupAbbreviation = groupAbbreviation;
			_isPrimary = isPrimary;
			_isTradeable = isTradeable;
			_isErrorReportingSession = isErrorReportingSession;

			// The start must be strictly earlier than the end; equal start and end are rejected
			// too.
			if (effectiveStartDate >= effectiveEndDate)
		    {
		        throw new ArgumentException("EffectiveStart after or equal to EffectiveEnd for session " + ToString());
		    }
            _effectiveRange = new TimeRange(effectiveStartDate, effectiveEndDate);
		}

		public ExchangeSessionDescriptor(byte version, IBitReader reader)
		{
			Deserialize(version, reader);
		}

		#region Properties

		/// <summary>
		/// CommodityId is settable after construction, and neither serialization nor Equals uses
		/// it, so it is lost on a round trip.
		/// </summary>
		public int CommodityId
		{
			get { return _commodityId; }
			set { _commodityId = value; }
		}

		public int SessionId
		{
			get { return _sessionId; }
		}

		public int ExchangeSessionId
		{
			get { return _exchangeSessionId; }
		}

		public TimeRange EffectiveTimeRange
		{
			get { return _effectiveRange; }
		}

		public SessionGroupType SessionGroupType
		{
			get { return _sessionGroupType; }
		}

		public string GroupName
		{
			get { return _groupName; }
		}

		public string GroupAbbreviation
		{
			get { return _groupAbbreviation; }
		}

		public bool IsPrimary
		{
			get { return _isPrimary; }
		}

		public bool IsTradeable
		{
			get { return _isTradeable; }
		}

		public bool IsErrorReportingSession
		{
			get { return _isErrorReportingSession; }
		}

		public IList ExchangeSessionDOWDescriptors
		{
			get { return _exchangeSessionDOWDescriptors; }
		}

		public IList SessionHolidayDescriptors
		{
			get { return _sessionHolidays; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Validation runs before the add, so a rejected descriptor leaves the list unchanged.
		/// </summary>
		public void AddDOWDescriptor(ExchangeSessionDOWDescriptor exchangeSessionDOWDescriptor)
		{
			validateDOWDescriptor(exchangeSessionDOWDescriptor);
			ExchangeSessionDOWDescriptors.Add(exchangeSessionDOWDescriptor);
		}

		public virtual void AddSessionHolidayDescriptor(SessionHolidayDescriptor sessionHolidayDescriptor)
		{
			validateSessionHolidayDescriptor(sessionHolidayDescriptor);
			SessionHolidayDescriptors.Add(sessionHolidayDescriptor);
		}
		#endregion

		#region ISerializable Members

		public virtual IBitWriter Serialize(byte version)
		{
			// Content goes into an inner writer that is then emitted as one counted byte array,
			// letting a reader skip or bound this session with GetCountedReader.
			IBitWriter bitWriterResult = new BitWriter();
			IBitWriter bitWriter = new BitWriter();

			switch(version)
			{
				// Versions 0 to 3 share one layout. Any other version writes nothing inside,
				// giving an empty counted array.
				case 0: //These are backwards compatible.
				case 1:
				case 2:
				case 3:
					bitWriter.WriteUInt((uint) _sessionId, SessionMetadataWidths.SESSION_ID_WIDTH);
					serializeExchangeSessionDescriptorSection(version, bitWriter);
					break;
				default:
					break;
			}

			bitWriterResult.WriteCountedByteArray(bitWriter.Bytes);

			return bitWriterResult;
		}

		public virtual void Deserialize(byte version, IBitReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("BitReader reader");

			// The counted reader is taken before the version switch, so this session's bytes are
			// consumed even for versions this class does not read.
			IBitReader countedReader = reader.GetCountedReader();

			switch(version)
			{
				default:
					break; 
				case 0: //These are backwards compatible.
				case 1:
				case 2:
				case 3:
					// The session id must be read before the section, because the child
					// descriptors created there are checked against _sessionId.
					_sessionId = (int)countedReader.ReadUInt(SessionMetadataWidths.SESSION_ID_WIDTH);
					deserializeExchangeSessionDescriptorSection(version, countedReader);
					break;
			}
		}

		private void serializeExchangeSessionDescriptorSection(byte version, IBitWriter writer)
		{
			writer.WriteUInt((uint) _exchangeSessionId, SessionMetadataWidths.SESSION_ID_WIDTH);
			// Dates are stored as whole seconds from TimeUtilities in variable-length encoding.
			writer.WriteVarByteULong((ulong)TimeUtilities.ToSeconds(_effectiveRange.Start));
			writer.WriteVarByteULong((ulong)TimeUtilities.ToSeconds(_effectiveRange.End));

			// The fixed string "NONE" occupies this slot, and the reader reads and discards a
			// string at the same position, so both sides must keep it to stay aligned.
			writer.WriteString("NONE");

			writer.WriteByte((byte) _sessionGroupType);
			writer.WriteString(_groupName);
			writer.WriteString(_groupAbbreviation);
			writer.WriteBool(_isPrimary);
			writer.WriteBool(_isTradeable);
			writer.WriteBool(_isErrorReportingSession);

			// Child counts use a fixed bit width, and each child is length-prefixed, matching the
			// counted readers used when reading.
			writer.WriteUInt((uint)ExchangeSessionDOWDescriptors.Count, SessionMetadataWidths.ARRAY_LENGTH_WIDTH);

			foreach (ISerializable serializable in ExchangeSessionDOWDescriptors)
			{
				writer.WriteCountedByteArray(serializable.Serialize(version).Bytes);
			}

			writer.WriteUInt((uint)SessionHolidayDescriptors.Count, SessionMetadataWidths.ARRAY_LENGTH_WIDTH);

			foreach (ISerializable serializable in SessionHolidayDescriptors)
			{
				writer.WriteCountedByteArray(serializable.Serialize(version).Bytes);
			}
		}

		private void deserializeExchangeSessionDescriptorSection(byte version, IBitReader reader)
		{
			_exchangeSessionId = (int) reader.ReadUInt(SessionMetadataWidths.SESSION_ID_WIDTH);

            DateTime effectiveStartDate = TimeUtilities.FromSeconds((long)reader.ReadVarByteULong());
            DateTime effectiveEndDate = TimeUtilities.FromSeconds((long)reader.ReadVarByteULong());
            // The range is rebuilt here before the holidays are read, because holiday validation
            // checks each date against it.
            _effectiveRange = new TimeRange(effectiveStartDate, effectiveEndDate);
			
			reader.ReadString();

			_sessionGroupType = (SessionGroupType) reader.ReadByte(); 
			_groupName = reader.ReadString();
			_groupAbbreviation = reader.ReadString();
			_isPrimary = reader.ReadBool();
			_isTradeable = reader.ReadBool();
			_isErrorReportingSession = reader.ReadBool();

			uint length = reader.ReadUInt(SessionMetadataWidths.ARRAY_LENGTH_WIDTH);

			// The postfix decrement on the unsigned count runs the body exactly length times; for
			// example 2 gives two iterations and stops when the value tested is 0.
			while (length-- > 0)
			{
				// Each child is built with this object as its parent and passes through the public
				// Add methods, so duplicate weekdays, mismatched session ids or out-of-range
				// holidays in the stream throw here.
				AddDOWDescriptor(new ExchangeSessionDOWDescriptor(version, reader.GetCountedReader(), this));
			}

			length = reader.ReadUInt(SessionMetadataWidths.ARRAY_LENGTH_WIDTH);

			while (length-- > 0)
			{
				AddSessionHolidayDescriptor(new SessionHolidayDescriptor(version, reader.GetCountedReader(), this));
			}
		}


		private void validateDOWDescriptor(ExchangeSessionDOWDescriptor exchangeSessionDOWDescriptor)
		{
			if (exchangeSessionDOWDescriptor == null) 
				throw new ArgumentNullException("Trying to add a null exchangeSessionDOWDescriptor");

			foreach (ExchangeSessionDOWDescriptor descriptor in ExchangeSessionDOWDescriptors)
			{
				// Only one descriptor per TradingDOW is allowed; a second one with the same
				// weekday throws.
				if (descriptor.TradingDOW == exchangeSessionDOWDescriptor.TradingDOW)
				{
					throw new ArgumentException("Trying to double-add the following daily session descriptor " + 
						exchangeSessionDOWDescriptor);
				}
			}

			// The child's ParentSession must carry this session's id, which keeps every child tied
			// to the session that holds it.
			if (exchangeSessionDOWDescriptor.ParentSession.SessionId != _sessionId)
			{
				throw new ArgumentException("Trying to add ExchangeSessionDOWDescriptor with SessionId " + 
					exchangeSessionDOWDescriptor.ParentSession.SessionId + " to ExchangeSessionDescriptor with SessionId " +
					_sessionId);
			}
		}

		private void validateSessionHolidayDescriptor(SessionHolidayDescriptor sessionHolidayDescriptor)
		{
			if (sessionHolidayDescriptor == null)
				throw new ArgumentNullException("Trying to add a null sessionHolidayDescriptor");

			foreach (SessionHolidayDescriptor descriptor in SessionHolidayDescriptors)
			{
				if (sessionHolidayDescriptor.HolidayDate == descriptor.HolidayDate)
				{
					throw new ArgumentException("Trying to double-add the following SessionHolidayDescriptor " + 
						sessionHolidayDescriptor);
				}
			}

			if (sessionHolidayDescriptor.ParentSession.SessionId != _sessionId)
			{
				throw new ArgumentException("Trying to add SessionHolidayDescriptor with SessionId " + 
					sessionHolidayDescriptor.ParentSession.SessionId + " to ExchangeSessionDescriptor with SessionId " +
					_sessionId);
			}

			// Holidays must fall inside the effective range checked by TimeRange.Contains; a date
			// outside it throws.
			if (! _effectiveRange.Contains(sessionHolidayDescriptor.HolidayDate))
			{
				throw new ArgumentException("Trying to add a holiday (" + sessionHolidayDescriptor.HolidayDate + ") to session " + 
					_sessionId + " which is outside of the effective range.");
			}
		}
		#endregion

		#region Overrides

		public override string ToString()
		{
			ToStringUtility stringBuilder = new ToStringUtility(typeof(ExchangeSessionDescriptor));
			
			stringBuilder.Append("sessionID", _sessionId);
			stringBuilder.Append("exchangeSessionID", _exchangeSessionId);
			stringBuilder.Append("effectiveRange", _effectiveRange);
			stringBuilder.Append("groupType", _sessionGroupType);
			stringBuilder.Append("groupName", _groupName);
			stringBuilder.Append("groupAbbreviation", _groupAbbreviation);
			stringBuilder.Append("isPrimary", _isPrimary);
			stringBuilder.Append("isTradeable", _isTradeable);
			stringBuilder.Append("isErrorReportingSession", _isErrorReportingSession);
			stringBuilder.Append("sessionDOWDescriptors", _exchangeSessionDOWDescriptors);
			stringBuilder.Append("sessionHolidayDescriptors", _sessionHolidays);

			return stringBuilder.ToString();
		}

		public override bool Equals(object obj)
		{
			// Exact type equality means an instance of a subclass never equals a base instance,
			// even with identical fields.
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}
			
			ExchangeSessionDescriptor exchangeSessionDescriptor = (ExchangeSessionDescriptor) obj;

			if (exchangeSessionDescriptor._sessionId != _sessionId) return false;
			if (exchangeSessionDescriptor._exchangeSessionId != _exchangeSessionId) return false;
			if (!object.Equals(exchangeSessionDescriptor._effectiveRange, _effectiveRange)) return false;
			if (exchangeSessionDescriptor._sessionGroupType != _sessionGroupType) return false;
			if (exchangeSessionDescriptor._groupName != _groupName) return false;
			if (exchangeSessionDescriptor._groupAbbreviation != _groupAbbreviation) return false;
			if (exchangeSessionDescriptor._isPrimary != _isPrimary) return false;
			if (exchangeSessionDescriptor._isTradeable != _isTradeable) return false;
			if (exchangeSessionDescriptor._isErrorReportingSession != _isErrorReportingSession) return false;
			if (!ArrayUtil.ArrayListEquals(exchangeSessionDescriptor._exchangeSessionDOWDescriptors, _exchangeSessionDOWDescriptors)) return false;
			if (!ArrayUtil.ArrayListEquals(exchangeSessionDescriptor._sessionHolidays, _sessionHolidays)) return false;

			return true;
		}

		public override int GetHashCode()
		{
			// Only SessionId feeds the hash; objects that Equals treats as equal share a
			// SessionId, so they also share a hash.
			return HashCodeUtility.hash(HashCodeUtility.SEED, SessionId);
		}

		#endregion

		#region Fields

		private int _commodityId;
		private int _sessionId;
		private int _exchangeSessionId;
		private TimeRange _effectiveRange;
		private SessionGroupType _sessionGroupType;
		private string _groupName;
		private string _groupAbbreviation;
		private bool _isPrimary;
		private bool _isTradeable;
		private bool _isErrorReportingSession;
		/// <summary>
		/// Both lists start empty and are filled only through the Add methods, which run the
		/// validation above.
		/// </summary>
		private IList _exchangeSessionDOWDescriptors = new ArrayList();
		private IList _sessionHolidays = new ArrayList();

		#endregion
	}
}

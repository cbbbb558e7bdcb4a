#region using statements

using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Metadata.Sessions.Enums;
using QUAREVIA.Market.Domain.Metadata.Sessions.Interfaces;

#endregion

namespace QUAREVIA.Market.Domain.Metadata.Sessions
{
	
	/// <summary>
	/// Describes one weekday of an exchange session. Every time is stored as an offset from the
	/// start of its trading day and must stay under seven days; open and close keep the order valid
	/// open, nominal open, nominal close, valid close.
	/// </summary>
	public sealed class ExchangeSessionDOWDescriptor : ISerializable
	{
		#region Private Member Variables

		private int	_commodityId					= 0;
		/// <summary>
		/// Readonly, so it is set only by the constructors; the byte-array constructor takes it
		/// from the parent session.
		/// </summary>
		private readonly int _sessionId				= 0;

		private IExchangeSessionDescriptor	_parentSession;
		private DayOfWeek			_tradingDOW;

		private TimeSpan			_nominalOpenTimeSpan;
		private TimeSpan			_nominalCloseTimeSpan;
		private TimeSpan			_validOpenTimeSpan;
		private TimeSpan			_validCloseTimeSpan;

		private VolumeAndOpenInterestUpdateDay	_openInterestAfterVOIStart;
		private VolumeAndOpenInterestUpdateDay	_openInterestBeforeVOIStart;
		private VolumeAndOpenInterestUpdateDay	_volumeAfterVOIStart;
		private VolumeAndOpenInterestUpdateDay	_volumeBeforeVOIStart;

		private bool						_isDayBarCutoffDay;
		private TimeSpan					_dayBarCutoffTimeSpan				= TimeSpan.MinValue;

		private bool						_isVOICutoffDay;
		private TimeSpan					_volumeAndOpenInterestCutoffTimeSpan = TimeSpan.MinValue;

		private bool						_isSettlementCutoffDay;
		private TimeSpan					_settlementCutoffTimeSpan			= TimeSpan.MinValue;

		#endregion

		#region CTORS...

		/// <summary>
		///	CTOR for the first descriptor of the session.
		/// </summary>
		public ExchangeSessionDOWDescriptor(
			DayOfWeek							tradingDOW,
			DayOfWeek							nominalOpenDOW,
			TimeSpan							nominalOpenTime,
			DayOfWeek							nominalCloseDOW,
			TimeSpan							nominalCloseTime,
			DayOfWeek							validOpenDOW,
			TimeSpan							validOpenTime,
			DayOfWeek							validCloseDOW,
			TimeSpan							validCloseTime,
			VolumeAndOpenInterestUpdateDay		openInterestAfterVOIStart,
			VolumeAndOpenInterestUpdateDay		openInterestBeforeVOIStart,
			VolumeAndOpenInterestUpdateDay		volumeAfterVOIStart,
			VolumeAndOpenInterestUpdateDay		volumeBeforeVOIStart,
			bool								isDayBarCutoffDay,
			TimeSpan							dayBarCutoffTimeSpan,
			bool								isVOICutoffDay,
			TimeSpan							volumeAndOpenInterestCutoffTimeSpan,
			bool								isSettlementCutoffDay,
			TimeSpan							settlementCutoffTimeSpan,
			int									sessionId
			)
		{
			// The second constructor passes parentSession.SessionId here, so a null parent throws
			// before any field is set.
			_sessionId = sessionId;

			this._tradingDOW				= tradingDOW;

			// all offsets relative to the start of the trading day.
			this._nominalOpenTimeSpan		= SessionDescriptorUtility.OffsetFromTradingDayToNearestDOW(nominalOpenDOW, nominalOpenTime, tradingDOW);
			this._nominalCloseTimeSpan		= SessionDescriptorUtility.OffsetFromTradingDayToNearestDOW(nominalCloseDOW, nominalCloseTime, tradingDOW);
			this._validOpenTimeSpan			= SessionDescriptorUtility.OffsetFromTradingDayToNearestDOW(validOpenDOW, validOpenTime, tradingDOW);
			this._validCloseTimeSpan		= SessionDescriptorUtility.OffsetFromTradingDayToNearestDOW(validCloseDOW, validCloseTime, tradingDOW);

			this._openInterestAfterVOIStart	= openInterestAfterVOIStart;
			this._openInterestBeforeVOIStart= openInterestBeforeVOIStart;
			this._volumeAfterVOIStart		= volumeAfterVOIStart;
			this._volumeBeforeVOIStart		= volumeBeforeVOIStart;

			this._isDayBarCutoffDay						= isDayBarCutoffDay;
			// When the flag is false the cutoff is forced to TimeSpan.MinValue, which is the "no
			// cutoff" marker that checkValid and Equals rely on, whatever value the caller passed.
			this._dayBarCutoffTimeSpan					= isDayBarCutoffDay ? dayBarCutoffTimeSpan : TimeSpan.MinValue;
			this._isVOICutoffDay						= isVOICutoffDay;
			this._volumeAndOpenInterestCutoffTimeSpan	= isVOICutoffDay ? volumeAndOpenInterestCutoffTimeSpan : TimeSpan.MinValue;
			this._isSettlementCutoffDay					= isSettlementCutoffDay;
			this._settlementCutoffTimeSpan				= isSettlementCutoffDay ? settlementCutoffTimeSpan : TimeSpan.MinValue;
			
			// Validation runs after every field is assigned because the messages format the whole
			// descriptor through ToString.
			checkValid();
		}
		
		/// <summary>
		///	CTOR for a second+ descriptor of the session.
		/// </summary>
		public ExchangeSessionDOWDescriptor(
			IExchangeSessionDescriptor				parentSession,
			DayOfWeek								tradingDOW,
			DayOfWeek								nominalOpenDOW,
			TimeSpan								nominalOpenTime,
			DayOfWeek								nominalCloseDOW,
			TimeSpan								nominalCloseTime,
			DayOfWeek								validOpenDOW,
			TimeSpan								validOpenTime,
			DayOfWeek								validCloseDOW,
			TimeSpan								validCloseTime,
			VolumeAndOpenInterestUpdateDay			openInterestAfterVOIStart,
			VolumeAndOpenInterestUpdateDay			openInterestBeforeVOIStart,
			VolumeAndOpenInterestUpdateDay			volumeAfterVOIStart,
			VolumeAndOpenInterestUpdateDay			volumeBeforeVOIStart,
			bool									isDayBarCutoffDay,
			TimeSpan								dayBarCutoffTimeSpan,
			bool									isVOICutoffDay,
			TimeSpan								volumeAndOpenInterestCutoffTimeSpan,
			bool									isSettlementCutoffDay,
			TimeSpan								settlementCutoffTimeSpan
		):this(
			tradingDOW,
			nominalOpenDOW,
			nominalOpenTime,
			nominalCloseDOW,
			nominalCloseTime,
			validOpenDOW,
			validOpenTime,
			validCloseDOW,
			validCloseTime,
			openInterestAfterVOIStart,
			openInterestBeforeVOIStart,
			volumeAfterVOIStart,
			volumeBeforeVOIStart,
			isDayBarCutoffDay,
			dayBarCutoffTimeSpan,
			isVOICutoffDay,
			volumeAndOpenInterestCutoffTimeSpan,
			isSettlementCutoffDay,
			settlementCutoffTimeSpan,
			parentSession.SessionId
			)
		{
			// The parent is set after the chained constructor has run, so checkValid saw a null
			// parent and ToString printed "null" for it.
			SetParentSession(parentSession);
		}

		/// <summary>
		/// Throws through QUAREVIAUtils.Verify when a rule is broken. The seven-day checks only
		/// bound values from above, so negative offsets and the MinValue marker pass them.
		/// </summary>
		private void checkValid()
		{
			QUAREVIAUtils.Verify(_validOpenTimeSpan < TimeSpan.FromDays(7), "ValidOpenTimeSpan should be less than 7 days, was {0}.", _validOpenTimeSpan);
			QUAREVIAUtils.Verify(_nominalOpenTimeSpan < TimeSpan.FromDays(7), "NominalOpenTimeSpan should be less than 7 days, was {0}.", _nominalOpenTimeSpan);
			QUAREVIAUtils.Verify(_validCloseTimeSpan < TimeSpan.FromDays(7), "ValidCloseTimeSpan should be less than 7 days, was {0}.", _validCloseTimeSpan);
			QUAREVIAUtils.Verify(_nominalCloseTimeSpan < TimeSpan.FromDays(7), "NominalCloseTimeSpan should be less than 7 days, was {0}.", _nominalCloseTimeSpan);

			QUAREVIAUtils.Verify(_dayBarCutoffTimeSpan < TimeSpan.FromDays(7), "DayBarCutoffTimeSpan should be less than 7 days, was {0}.", _dayBarCutoffTimeSpan);
			QUAREVIAUtils.Verify(_settlementCutoffTimeSpan < TimeSpan.FromDays(7), "SettlementCutoffTimeSpan should be less than 7 days, was {0}.", _settlementCutoffTimeSpan);
			QUAREVIAUtils.Verify(_volumeAndOpenInterestCutoffTimeSpan < TimeSpan.FromDays(7), "VolumeAndOpenInterestCutoffTimeSpan should be less than 7 days, was {0}.", _volumeAndOpenInterestCutoffTimeSpan);

			// Valid and nominal open may be equal, and so may nominal and valid close, but nominal
			// open must be strictly before nominal close.
			QUAREVIAUtils.Verify(_validOpenTimeSpan <= _nominalOpenTimeSpan, "Valid open must be before nominal open. Descriptor: {0}.", this);
			QUAREVIAUtils.Verify(_nominalOpenTimeSpan < _nominalCloseTimeSpan, "Nominal open must be before nominal close. Descriptor: {0}.", this);
			QUAREVIAUtils.Verify(_nominalCloseTimeSpan <= _validCloseTimeSpan, "Nominal close must be before valid close. Descriptor: {0}.", this);

			// These two groups make each cutoff flag and its time agree: when the flag is false
			// the time must be MinValue, and when it is true the time must be something other than
			// MinValue.
			QUAREVIAUtils.Verify(_isDayBarCutoffDay || _dayBarCutoffTimeSpan == TimeSpan.MinValue, "A data clear time span should only be specified is this is a data clear day. Descriptor: {0}.", this);
			QUAREVIAUtils.Verify(_isVOICutoffDay || _volumeAndOpenInterestCutoffTimeSpan == TimeSpan.MinValue, "A VOI clear time span should only be specified is this is a VOI clear day. Descriptor: {0}.", this);
			QUAREVIAUtils.Verify(_isSettlementCutoffDay || _settlementCutoffTimeSpan == TimeSpan.MinValue, "A settlement clear time span should only be specified is this is a settlement clear day. Descriptor: {0}.", this);

			QUAREVIAUtils.Verify(!_isDayBarCutoffDay || _dayBarCutoffTimeSpan != TimeSpan.MinValue, "A data clear time span must be specified if this is a data clear day. Descriptor: {0}.", this);
			QUAREVIAUtils.Verify(!_isVOICutoffDay || _volumeAndOpenInterestCutoffTimeSpan != TimeSpan.MinValue, "A VOI clear time span must be specified if this is a VOI clear day. Descriptor: {0}.", this);
			QUAREVIAUtils.Verify(!_isSettlementCutoffDay || _settlementCutoffTimeSpan != TimeSpan.MinValue, "A settlement clear time span must be specified if this is a settlement clear day. Descriptor: {0}.", this);
		}

		/// <summary>
		///	Create an instance from a byte array serialized with <see cref="ExchangeSessionDOWDescriptor.Serialize"/>.
		/// </summary>
		/// <param name="version">not used, but here for the factory interface</param>
		/// <param name="reader">bit reader that is the correct place in the buffer to read the ExchangeSessionDOWDescriptor, however!, only the count of 
		///		bytes to the end of this ExchangeSessionDOWDescriptor, not just to the end of the buffer, should be put in the reader.</param>
		/// <param name="parentSession">Parent ExchangeSession member</param>
		public ExchangeSessionDOWDescriptor(
			byte								version,
			IBitReader							reader,
			IExchangeSessionDescriptor			parentSession
			)
		{
			// The parent is assigned before Deserialize so that validation messages can show its
			// SessionId.
			this._parentSession = parentSession;
			_sessionId = parentSession != null ? parentSession.SessionId : 0;

			Deserialize(version, reader);
			
			// Deserialized data goes through the same checks as data built in code, so an
			// inconsistent buffer fails here.
			checkValid();
		}

		#endregion CTORS...

		#region Public Properties

		/// <summary>
		/// A sequential integer representation of this commodity.
		/// </summary>
		public int CommodityId
		{
			get { return _commodityId; }
			set { _commodityId = value; }
		}

		/// <summary>
		/// Returns the ExchangeSessionDescriptor the ExchangeSessionDOWDescriptor belongs to.
		/// </summary>
		public IExchangeSessionDescriptor ParentSession
		{
			get { return this._parentSession; }
		}

		/// <summary>
		/// The DayOfWeek that indicates which DayOfWeek is considered the trading day. This descriptor (and 
		/// the offsets in it) will be only valid in the day of the week that this property indicates.
		/// </summary>
		public DayOfWeek TradingDOW
		{
			get { return _tradingDOW; }
		}

		/// <summary>
		/// The nominal open time as an offset from the trading day's start.
		/// The validation rule for this is that this must be less than seven days.
		/// </summary>
		public TimeSpan NominalOpenTimeSpan
		{
			get { return _nominalOpenTimeSpan; }
		}

		/// <summary>
		/// The nominal close time as an offset from the trading day's start.
		/// The validation rule for this is that this must be less than seven days.
		/// </summary>
		public TimeSpan NominalCloseTimeSpan
		{
			get { return _nominalCloseTimeSpan; }
		}

		/// <summary>
		/// The valid open time as an offset from the trading day's start.
		/// The validation rule for this is that this must be less than seven days.
		/// Example: An instrument that can start trading one hour, but no more than one hour, before the
		/// nominal start would have a valid open time of "0:00:00" from the trading day start and a
		/// nominal open time of "01:00:00" from the trading day start.
		/// </summary>
		public TimeSpan ValidOpenTimeSpan
		{
			get { return _validOpenTimeSpan; }
		}

		/// <summary>
		/// The valid close time as an offset from the trading day's start.
		/// The validation rule for this is that this must be less than seven days.
		/// </summary>
		public TimeSpan ValidCloseTimeSpan
		{
			get { return _validCloseTimeSpan; }
		}

		/// <summary>
		/// Indicates how the exchange will be publishing open interest information after volume and open interest
		/// start time.
		/// </summary>
		public VolumeAndOpenInterestUpdateDay OIAfterVOIStart
		{
			get { return _openInterestAfterVOIStart; }
		}

		/// <summary>
		/// Indicates how the exchange will be publishing open interest information before volume and open interest
		/// start time.
		/// </summary>
		public VolumeAndOpenInterestUpdateDay OIBeforeVOIStart
		{
			get { return _openInterestBeforeVOIStart; }
		}

		/// <summary>
		/// Indicates how the exchange will be publishing volume information after volume and open interest
		/// start time.
		/// </summary>
		public VolumeAndOpenInterestUpdateDay VolumeAfterVOIStart
		{
			get { return _volumeAfterVOIStart; }
		}

		/// <summary>
		/// Indicates how the exchange will be publishing volume information before volume and open interest
		/// start time.
		/// </summary>
		public VolumeAndOpenInterestUpdateDay VolumeBeforeVOIStart
		{
			get { return _volumeBeforeVOIStart; }
		}

		/// <summary>
		/// Whether or not this is the day that the exchange used to clear its historical day bar data.
		/// </summary>
		public bool IsDayBarCutoffDay
		{
			get { return _isDayBarCutoffDay; }
		}

		/// <summary>
		/// The day bar cutoff time as an offset from the trading day's start.
		/// </summary>
		public TimeSpan DayBarCutoffTimeSpan
		{
			get { return _dayBarCutoffTimeSpan; }
		}

		/// <summary>
		/// True if on this day the exchange will change how open interest and/or volume days are updated on all
		/// exchange instruments.
		/// </summary>
		public bool IsVOICutoffDay
		{
			get { return _isVOICutoffDay; }
		}

		/// <summary>
		/// The time on the day of VOI cutoff that the exchange changes how volume and open interest are updated.
		/// </summary>
		public TimeSpan VolumeAndOpenInterestCutoffTimeSpan
		{
			get { return _volumeAndOpenInterestCutoffTimeSpan; }
		}

		/// <summary>
		/// Will be true when settlements for the session in question are altered on the day in question.
		/// </summary>
		public bool IsSettlementCutoffDay
		{
			get { return _isSettlementCutoffDay; }
		}

		/// <summary>
		/// Indicates the time on the day of settlement alteration.
		/// </summary>
		public TimeSpan SettlementCutoffTimeSpan
		{
			get { return _settlementCutoffTimeSpan; }
		}

        /// <summary>
        /// Read-Only property which provides the session repository identifier of a session descriptor.
        /// </summary>
	    public int SessionId
		{
			get { return _sessionId; }
		}

		#endregion Public Properties

		#region Public Methods
		/// <summary>
		///	Will return a BitWriter containing a byte array to the end of this ExchangeSessionDOWDescriptor.
		///	In this way this instance can be deserialized without the calling component
		///	knowing precisely how many bytes this ExchangeSessionDOWDescriptor needs.
		/// </summary>
		public IBitWriter Serialize(byte version)
		{
			// The fields go into an inner writer and are then written as one counted array, so a
			// reader can skip or bound this descriptor without knowing its layout.
			IBitWriter	top	= new BitWriter();
			IBitWriter	w	= new BitWriter();
			
			// Offsets are written as whole seconds; the cast to long drops any fraction, so
			// milliseconds do not survive a round trip.
			w.WriteVarByteLong((long) _nominalOpenTimeSpan.TotalSeconds);
			w.WriteVarByteLong((long) _nominalCloseTimeSpan.TotalSeconds);
			w.WriteVarByteLong((long) _validOpenTimeSpan.TotalSeconds);
			w.WriteVarByteLong((long) _validCloseTimeSpan.TotalSeconds);
							
			// The weekday enum and the four update-day enums are each written as a single byte, so
			// their values must fit in 0 to 255.
			w.WriteByte((byte) _tradingDOW);

			w.WriteByte((byte)_openInterestAfterVOIStart);
			w.WriteByte((byte)_openInterestBeforeVOIStart);
			w.WriteByte((byte)_volumeAfterVOIStart);
			w.WriteByte((byte)_volumeBeforeVOIStart);
			
			w.WriteBool(_isDayBarCutoffDay);
			// A cutoff time is written only when its flag is true. The write order here must match
			// Deserialize exactly, field for field.
			if (_isDayBarCutoffDay)
				w.WriteVarByteLong((long) _dayBarCutoffTimeSpan.TotalSeconds);
			
			w.WriteBool(_isVOICutoffDay);
			if (_isVOICutoffDay)
				w.WriteVarByteLong((long) _volumeAndOpenInterestCutoffTimeSpan.TotalSeconds);
			
			w.WriteBool(_isSettlementCutoffDay);
			if (_isSettlementCutoffDay)
				w.WriteVarByteLong((long) _settlementCutoffTimeSpan.TotalSeconds);
			
			top.WriteCountedByteArray(w.Bytes);
			return top;
		}

		/// <summary>
		///	Deserializes this ExchangeSessionDOWDescriptor from an IBitReader.
		/// </summary>
		/// <param name="version">no used</param>
		/// <param name="reader">reader must already be primed for the correct position in the serialized buffer and a count of the bytes for this ExchangeSessionDOWDescriptor
		///		only is in the reader, not the bytes to the end of the buffer or object stream.</param>
		public void Deserialize(byte version, IBitReader reader)
		{
			QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
			
			// Reads are confined to the counted block that Serialize produced, so the outer reader
			// ends up just past this descriptor.
			IBitReader	r					= reader.GetCountedReader();

			this._nominalOpenTimeSpan		= TimeSpan.FromSeconds(r.ReadVarByteLong());
			this._nominalCloseTimeSpan	= TimeSpan.FromSeconds(r.ReadVarByteLong());
			this._validOpenTimeSpan		= TimeSpan.FromSeconds(r.ReadVarByteLong());
			this._validCloseTimeSpan		= TimeSpan.FromSeconds(r.ReadVarByteLong());
				
			this._tradingDOW				= (DayOfWeek) r.ReadByte();
			
			this._openInterestAfterVOIStart		= (VolumeAndOpenInterestUpdateDay)r.ReadByte();
			this._openInterestBeforeVOIStart	= (VolumeAndOpenInterestUpdateDay)r.ReadByte();
			this._volumeAfterVOIStart			= (VolumeAndOpenInterestUpdateDay)r.ReadByte();
			this._volumeBeforeVOIStart			= (VolumeAndOpenInterestUpdateDay)r.ReadByte();
			
			this._isDayBarCutoffDay				= r.ReadBool();
			// When the flag is false the field is left unchanged. On a new instance that is the
			// TimeSpan.MinValue initializer, which is what checkValid expects.
			if (_isDayBarCutoffDay)
				this._dayBarCutoffTimeSpan		= TimeSpan.FromSeconds(r.ReadVarByteLong());
			
			this._isVOICutoffDay				= r.ReadBool();
			if (_isVOICutoffDay)
				this._volumeAndOpenInterestCutoffTimeSpan	= TimeSpan.FromSeconds(r.ReadVarByteLong());
			
			this._isSettlementCutoffDay			= r.ReadBool();
			if (_isSettlementCutoffDay)
				this._settlementCutoffTimeSpan	= TimeSpan.FromSeconds(r.ReadVarByteLong());
		}

		/// <summary>
		/// Sets the IExchangeSessionDescriptor that the ExchangeSessionDOWDescriptor belongs to.
		/// </summary>
		public void SetParentSession(IExchangeSessionDescriptor parentSession)
		{
			this._parentSession = parentSession;
		}

		/// <summary>
		/// Gets the Nominal trading time range for a daily trading instrument according to
		/// this session descriptor. 
		/// </summary>
		/// <remarks>
		/// Use this for daily instruments only.
		/// </remarks>
		/// <param name="actualStartOfDay">the time that marks the official start of the day according to the session descriptor. Must
		///			have only a date portion specified.</param>
		public TimeRange GetNominalDailyTimeRange(DateTime actualStartOfDay)
		{
			// Only a midnight date is accepted, because the offsets already carry the time within
			// the trading day.
			QUAREVIAUtils.VerifyArgument(actualStartOfDay == actualStartOfDay.Date, "Start of Trading Day must only have a date portion specified. Date: {0}.", actualStartOfDay);

			// For example, with a start of day of 2:00 days before midnight and a nominal open of
			// 30 hours, the range begins at 06:00 on the following calendar day.
			return new TimeRange(actualStartOfDay + _nominalOpenTimeSpan, actualStartOfDay + _nominalCloseTimeSpan);
		}

		/// <summary>
		/// Gets the Valid trading time range for a daily trading instrument according to
		/// this session descriptor.
		/// </summary>
		/// <remarks>
		/// Use this for daily instruments only.
		/// </remarks>
		/// <param name="actualStartOfDay">the time that marks the official start of the day according to the session descriptor.  Must
		///		have only a date portion specified.</param>
		public TimeRange GetValidDailyTimeRange(DateTime actualStartOfDay)
		{
			QUAREVIAUtils.VerifyArgument(actualStartOfDay == actualStartOfDay.Date, "Start of Trading Day must only have a date portion specified. Date: {0}.", actualStartOfDay);

			return new TimeRange(actualStartOfDay + _validOpenTimeSpan, actualStartOfDay + _validCloseTimeSpan);
		}

		/// <summary>
		/// Gets the day bar cutoff time on the given day, or QUAREVIAEpoch.INVALID_TIME if this is not a day bar cutoff day.
		/// </summary>
		/// <param name="actualStartOfDay">the time that marks the official start of the day according to the session descriptor.  Must
		///		have only a date portion specified.</param>
		public DateTime GetDayBarCutoffTime(DateTime actualStartOfDay)
		{
			QUAREVIAUtils.VerifyArgument(actualStartOfDay == actualStartOfDay.Date, "Start of Trading Day must only have a date portion specified. Date: {0}.", actualStartOfDay);

			// Without a cutoff the stored span is MinValue, and adding it to a date would
			// overflow, so the method returns the sentinel instead.
			if (!_isDayBarCutoffDay)
				return QUAREVIAEpoch.INVALID_TIME;
			
			return actualStartOfDay + _dayBarCutoffTimeSpan;
		}

		/// <summary>
		/// Calculates the cutoff time for the VOI.
		/// </summary>
		/// <remarks>
		///	Gets the time on the day given by actualStartOfDay <see cref="VolumeAndOpenInterestCutoffTimeSpan" /> after 
		///	the start of the day, or QUAREVIAEpoch.INVALID_TIME if this is not a VOI cutoff day.
		/// </remarks>
		/// <param name="actualStartOfDay">the time that marks the official start of the day according to the session descriptor.  Must
		///		have only a date portion specified.</param>
		public DateTime GetVOICutoffTime(DateTime actualStartOfDay)
		{
			QUAREVIAUtils.VerifyArgument(actualStartOfDay == actualStartOfDay.Date, "Start of Trading Day must only have a date portion specified. Date: {0}.", actualStartOfDay);

			if (!_isVOICutoffDay)
				return QUAREVIAEpoch.INVALID_TIME;
			
			return actualStartOfDay + _volumeAndOpenInterestCutoffTimeSpan;
		}
		
		/// <summary>
		/// Gets the settlement cutoff time on the given day, or QUAREVIAEpoch.INVALID_TIME if this is not a settlement cutoff day.
		/// </summary>
		/// <param name="actualStartOfDay">the time that marks the official start of the day according to the session descriptor.  Must
		///		have only a date portion specified.</param>
		public DateTime GetSettlementCutoffTime(DateTime actualStartOfDay)
		{
			QUAREVIAUtils.VerifyArgument(actualStartOfDay == actualStartOfDay.Date, "Start of Trading Day must only have a date portion specified. Date: {0}.", actualStartOfDay);

			if (!_isSettlementCutoffDay)
				return QUAREVIAEpoch.INVALID_TIME;
			
			return actualStartOfDay + _settlementCutoffTimeSpan;
		}
		#endregion Public Methods
			
		#region Overriden Methods
		
		/// <summary>
		/// ToString
		/// </summary>
		public override string ToString()
		{
			ToStringUtility	s	= new ToStringUtility(typeof(ExchangeSessionDOWDescriptor));
            s.Append("sessionId", _sessionId);
		    if (_parentSession == null)
                s.Append("parentSessionID", "null");
            else
                s.Append("parentSessionID", this._parentSession.SessionId);
			s.Append("tradingDOW", this._tradingDOW);
			s.Append("nominalOpenTimeSpan", this._nominalOpenTimeSpan);
			s.Append("nominalCloseTimeSpan", this._nominalCloseTimeSpan);
			s.Append("validOpenTimeSpan", this._validOpenTimeSpan);
			s.Append("validCloseTimeSpan", this._validCloseTimeSpan);
			s.Append("openInterestAfterVOIStart", this._openInterestAfterVOIStart);
			s.Append("openInterestBeforeVOIStart", this._openInterestBeforeVOIStart);
			s.Append("volumeAfterVOIStart", this._volumeAfterVOIStart);
			s.Append("volumeBeforeVOIStart", this._volumeBeforeVOIStart);
			s.Append("isDayBarCutoffDay", this._isDayBarCutoffDay);
			s.Append("dayBarCutoffTimeSpan", this._dayBarCutoffTimeSpan);
			s.Append("isVOICutoffDay", this._isVOICutoffDay);
			s.Append("volumeAndOpenInterestCutoffTimeSpan", this._volumeAndOpenInterestCutoffTimeSpan);
			s.Append("isSettlementCutoffDay", this._isSettlementCutoffDay);
			s.Append("settlementCutoffTimeSpan", this._settlementCutoffTimeSpan);
			
			return s.ToString();
		}

		public override bool Equals(object obj)
		{
			// Exact type match is required, so a subclass never equals this type.
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			ExchangeSessionDOWDescriptor	comparing = (ExchangeSessionDOWDescriptor)obj;
			// Parents are compared by SessionId; a descriptor without a parent only equals another
			// without a parent. The descriptor's own _sessionId and CommodityId are not
			// compared.
			if		((comparing._parentSession == null)				!= (this._parentSession == null))		return false;
			else if	(comparing._parentSession != null && comparing._parentSession.SessionId	!= this._parentSession.SessionId)		return false;		
			else if	(comparing._tradingDOW							!= this._tradingDOW)		return false;		
			else if	(comparing._nominalOpenTimeSpan					!= this._nominalOpenTimeSpan)		return false;		
			else if	(comparing._nominalCloseTimeSpan				!= this._nominalCloseTimeSpan)		return false;		
			else if	(comparing._validOpenTimeSpan					!= this._validOpenTimeSpan)		return false;		
			else if	(comparing._validCloseTimeSpan					!= this._validCloseTimeSpan)		return false;		
			else if	(comparing._openInterestAfterVOIStart			!= this._openInterestAfterVOIStart)		return false;		
			else if	(comparing._openInterestBeforeVOIStart			!= this._openInterestBeforeVOIStart)		return false;		
			else if	(comparing._volumeAfterVOIStart					!= this._volumeAfterVOIStart)		return false;		
			else if	(comparing._volumeBeforeVOIStart				!= this._volumeBeforeVOIStart)		return false;		
			else if	(comparing._isDayBarCutoffDay					!= this._isDayBarCutoffDay)		return false;		
			else if	(comparing._dayBarCutoffTimeSpan				!= this._dayBarCutoffTimeSpan)		return false;		
			else if	(comparing._isVOICutoffDay						!= this._isVOICutoffDay)		return false;		
			else if	(comparing._volumeAndOpenInterestCutoffTimeSpan	!= this._volumeAndOpenInterestCutoffTimeSpan)		return false;		
			else if	(comparing._isSettlementCutoffDay				!= this._isSettlementCutoffDay)		return false;		
			else if	(comparing._settlementCutoffTimeSpan			!= this._settlementCutoffTimeSpan)		return false;		
			
			return true;
		}

		public override int GetHashCode()
		{
			// Always throws, so these descriptors cannot serve as keys in a hash-based collection.
			throw new NotImplementedException("Why are you storing these in a hash table?");
		}
		#endregion Overriden Methods
	}
}

namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
  using System;

  using QUAREVIA.Framework.Core.Utility;
  using QUAREVIA.Framework.Domain.DataContract;

  /// <summary>
  /// The base class for a time interval.
  /// </summary>
  public class TimeInterval : ISerializable
  {
    /// <summary>
    /// Written before every interval; version 0 archives are still readable and stored the count
    /// only for minutely intervals.
    /// </summary>
    private const int SERIALIZATION_VERSION = 1;
    /// <summary>
    /// Non-minutely intervals are shared singletons whose count is always 1.
    /// </summary>
    private static readonly TimeInterval _daily = new TimeInterval(TimeIntervalCode.Daily);
    private static readonly TimeInterval _weekly = new TimeInterval(TimeIntervalCode.Weekly);
    private static readonly TimeInterval _monthly = new TimeInterval(TimeIntervalCode.Monthly);
    private static readonly TimeInterval _quarterly = new TimeInterval(TimeIntervalCode.Quarterly);
    private static readonly TimeInterval _semiannual = new TimeInterval(TimeIntervalCode.Semiannual);
    private static readonly TimeInterval _yearly = new TimeInterval(TimeIntervalCode.Yearly);
    private uint _numberOfIntervals;
    private string _interval;
    private TimeIntervalCode _code;

    /// <summary>
    /// Gets <see cref="TimeIntervalCode"/> code.
    /// </summary>
    public TimeIntervalCode Code
    {
      get { return _code; }
    }

    /// <summary>
    /// Gets a number of intervals in a period.
    /// </summary>
    public uint NumberOfIntervals
    {
      get { return _numberOfIntervals; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeInterval"/> class.
    /// </summary>
    /// <param name="reader">The reader.</param>
    /// <param name="serializationVersion">Serialization version.</param>
    public TimeInterval(byte serializationVersion, IBitReader reader)
    {
      // A byte parameter cannot be null, so only the reader check can fail here.
      QUAREVIAUtils.VerifyArgumentNotNull(serializationVersion, "serializationVersion");
      QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");

      // The serializationVersion argument is not used; the version byte is read from the archive
      // itself.
      Deserialize(serializationVersion, reader);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeInterval"/> class.
    /// </summary>
    /// <param name="code">The code.</param>
    protected TimeInterval(TimeIntervalCode code)
      : this(getNameByTimeIntervalCode(code, 1), code, 1)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TimeInterval"/> class.
    /// </summary>
    /// <param name="interval">The interval.</param>
    /// <param name="code">The code.</param>
    /// <param name="numberOfIntervals">The number of intervals.</param>
    protected TimeInterval(string interval, TimeIntervalCode code, uint numberOfIntervals)
    {
      _interval = interval;
      _code = code;
      _numberOfIntervals = numberOfIntervals;
    }

    /// <summary>
    /// Retrieves or converts <see cref="TimeInterval"/> object from <see cref="TimeIntervalCode"/> code.
    /// </summary>
    /// <param name="code">Time interval code.</param>
    /// <returns>Time interval object.</returns>
    public static TimeInterval GetTimeInterval(TimeIntervalCode code)
    {
      switch (code)
      {
        case TimeIntervalCode.Daily:
          return _daily;
        case TimeIntervalCode.Monthly:
          return _monthly;
        case TimeIntervalCode.Quarterly:
          return _quarterly;
        case TimeIntervalCode.Semiannual:
          return _semiannual;
        case TimeIntervalCode.Weekly:
          return _weekly;
        case TimeIntervalCode.Yearly:
          return _yearly;
        case TimeIntervalCode.Minutely:
          // Each call builds a new one-minute instance; minutely intervals are not shared.
          return new TimeInterval(getNameByTimeIntervalCode(TimeIntervalCode.Minutely, 1), TimeIntervalCode.Minutely, 1);
        default:
          throw new ArgumentException("Unknown TimeIntervalCode");
      }
    }

    /// <summary>
    /// Gets an instance of the <see cref="TimeIntervalCode.Minutely"/> time interval.
    /// </summary>
    /// <param name="minutes">A number of minutes in a time period. Should be within the range [1, 1439].</param>
    /// <returns>An instance of <see cref="TimeInterval"/>.</returns>
    public static TimeInterval Minutely(uint minutes)
    {
      // The upper bound 1439 is one minute short of a full day, 24 * 60 = 1440.
      QUAREVIAUtils.VerifyArgument(
        minutes >= 1 && minutes <= 1439, "The number of minutes in a period should be within the range [1, 1439].");
      return new TimeInterval(getNameByTimeIntervalCode(TimeIntervalCode.Minutely, minutes), TimeIntervalCode.Minutely, minutes);
    }

    /// <summary>
    /// Gets an instance of the <see cref="TimeIntervalCode.Daily"/> time interval.
    /// </summary>
    /// <returns>An instance of <see cref="TimeInterval"/>.</returns>
    public static TimeInterval Daily()
    {
      return _daily;
    }

    /// <summary>
    /// Gets an instance of the <see cref="TimeIntervalCode.Weekly"/> time interval.
    /// </summary>
    /// <returns>An instance of <see cref="TimeInterval"/>.</returns>
    public static TimeInterval Weekly()
    {
      return _weekly;
    }

    /// <summary>
    /// Gets an instance of the <see cref="TimeIntervalCode.Monthly"/> time interval.
    /// </summary>
    /// <returns>An instance of <see cref="TimeInterval"/>.</returns>
    public static TimeInterval Monthly()
    {
      return _monthly;
    }

    /// <summary>
    /// Gets an instance of the <see cref="TimeIntervalCode.Quarterly"/> time interval.
    /// </summary>
    /// <returns>An instance of <see cref="TimeInterval"/>.</returns>
    public static TimeInterval Quarterly()
    {
      return _quarterly;
    }

    /// <summary>
    /// Gets an instance of the <see cref="TimeIntervalCode.Semiannual"/> time interval.
    /// </summary>
    /// <returns>An instance of <see cref="TimeInterval"/>.</returns>
    public static TimeInterval Semiannual()
    {
      return _semiannual;
    }

    /// <summary>
    /// Gets an instance of the <see cref="TimeIntervalCode.Yearly"/> time interval.
    /// </summary>
    /// <returns>An instance of <see cref="TimeInterval"/>.</returns>
    public static TimeInterval Yearly()
    {
      return _yearly;
    }

    #region Object Methods

    /// <summary>
    /// Returns a <see cref="System.String"/> that represents this instance.
    /// </summary>
    /// <returns>
    /// A <see cref="System.String"/> that represents this instance.
    /// </returns>
    public override string ToString()
    {
      return _interval;
    }

    /// <summary>
    /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
    /// <returns>True if the specified <see cref="System.Object"/> is equal to this instance.</returns>
    public override bool Equals(object obj)
    {
      TimeInterval timeInterval = obj as TimeInterval;
      if (timeInterval == null)
      {
        return false;
      }

      // Compares the code and the count; the display name is derived from these two.
      return _numberOfIntervals == timeInterval._numberOfIntervals && _code == timeInterval._code;
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
    public override int GetHashCode()
    {
      // The name is built from the code and count, so equal intervals produce the same name and
      // the same hash.
      return _interval.GetHashCode();
    }

    #endregion

    private static string getNameByTimeIntervalCode(TimeIntervalCode code, uint numberOfIntervals)
    {
      if (code == TimeIntervalCode.Minutely)
      {
        // A minutely name is just the count, for example "15" for 15 minutes; other codes use the
        // enum name with no count.
        return numberOfIntervals.ToString();
      }

      return string.Format("{0}", code);
    }

    private void serializeRecentVersion(IBitWriter archive)
    {
      archive.WriteByte((byte)Code);
      ArchiveUtils.WriteUInt32(archive, NumberOfIntervals);
    }

    private void deserializeVersion0(IBitReader archive)
    {
      _code = (TimeIntervalCode)archive.ReadByte();
      // Version 0 stored no count for non-minutely intervals, so it defaults to 1 to match the
      // singletons.
      _numberOfIntervals = 1u;
      if (_code == TimeIntervalCode.Minutely)
      {
        _numberOfIntervals = ArchiveUtils.ReadUInt32(archive);
      }

      _interval = getNameByTimeIntervalCode(_code, _numberOfIntervals);
    }

    private void deserializeVersion1(IBitReader archive)
    {
      _code = (TimeIntervalCode)archive.ReadByte();
      // Version 1 always stores the count, whatever the code.
      _numberOfIntervals = ArchiveUtils.ReadUInt32(archive);
      _interval = getNameByTimeIntervalCode(_code, _numberOfIntervals);
    }

    #region Common functions for primitives

    /// <summary>
    /// Gets the string representation of this <see cref="TimeInterval"/>.
    /// </summary>
    /// <param name="formattingContinuation">The formatting continuation.</param>
    /// <returns>The string representation of this <see cref="TimeInterval"/>.</returns>
    public virtual string ToString(Continuation formattingContinuation)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(formattingContinuation, "formattingContinuation");
      if (_code == TimeIntervalCode.Minutely)
      {
        return formattingContinuation.FormatMinutelyInterval(this);
      }
      else
      {
        return formattingContinuation.FormatNotMinutelyInterval(this);
      }
    }

    #endregion

    #region Serialization

    /// <summary>
    /// Serializes this object and returns the archive that has been used to write.
    /// </summary>
    /// <param name="version">The serialization version.</param>
    /// <returns>The archive that contains the serialized object.</returns>
    public IBitWriter Serialize(byte version)
    {
      IBitWriter archive = new BitWriter();
      // The version argument is not used; the current SERIALIZATION_VERSION is always written, in
      // a new BitWriter.
      archive.WriteByte(SERIALIZATION_VERSION);

      serializeRecentVersion(archive);

      return archive;
    }

    /// <summary>
    /// Deserializes the specified archive with the specified serialization version.
    /// </summary>
    /// <param name="version">The serialization version.</param>
    /// <param name="reader">The archive reader.</param>
    public void Deserialize(byte version, IBitReader reader)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(reader, "archive");

      // The object's own version byte decides the layout; the version parameter is not consulted.
      byte objectVersion = reader.ReadByte();

      switch (objectVersion)
      {
        case 0:
          deserializeVersion0(reader);
          break;

        case 1:
          deserializeVersion1(reader);
          break;

        default:
          // This should be treated as unspecified error since this object has been serialized using 
          // not supported version and might be cannot be parsed in the future.
          QUAREVIAUtils.Verify(
            false, "Not supported serialization version {0} of the type {1}.", objectVersion, typeof(TimeInterval));
          break;
      }
    }

    #endregion
  }
}

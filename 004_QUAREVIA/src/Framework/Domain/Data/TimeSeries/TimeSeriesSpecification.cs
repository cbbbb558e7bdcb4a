/*
 * Holds the settings that define a time series (interval, recalculation mode, tick filters, price
 * scale, session and continuation) and writes or reads them as a versioned binary archive.
 * Serialize writes a version byte and then the fields in a fixed order. Deserialize reads that
 * byte and hands off to a per-version reader that reads the same field order. Equals and
 * GetHashCode both use all six fields, so two specifications built separately with the same values
 * count as equal and hash alike.
 */
namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
  using System;
  using System.Diagnostics.CodeAnalysis;

  using QUAREVIA.Framework.Core.Utility;
  using QUAREVIA.Framework.Domain.DataContract;


  #region TimeSeriesSpecification -------------------------------------------

  /// <summary>
  /// Represents time series specification (interval, recalculation mode, tick filters, price scale, session specification).
  /// </summary>
  public sealed class TimeSeriesSpecification: IArchiveSerializable 
  {

    /// <summary>
    /// Version byte written by Serialize. Deserialize also accepts version 0, which differs only in
    /// how the time interval is stored. Raising this value needs a matching case in Deserialize.
    /// </summary>
    private const int 
      SERIALIZATION_VERSION = 1;


    #region Constructors ------------------------------------------------------ 

    /// <summary>
    /// Constructor for default time series specification.
    /// </summary>
    public TimeSeriesSpecification() 
    {
      _timeInterval = QUAREVIA.Framework.Domain.Data.TimeSeries.TimeInterval.Minutely(1);
      _recalculationMode = QUAREVIA.Framework.Domain.Data.TimeSeries.RecalculationMode.EndOfBar();    

      _tickFilters = TickFilters.Default;
      _priceScale = PriceScale.Default;
      _sessionSpecification = new SessionSpecification();
      _continuation = QUAREVIA.Framework.Domain.Data.TimeSeries.Continuation.Standard(ContinuationMode.Commodity);                 
    } // TimeSeriesSpecification

    /// <summary>
    /// Copy constructor
    /// </summary>
    /// <param name="timeSeriesSpecToCopy"></param>
    public TimeSeriesSpecification(TimeSeriesSpecification timeSeriesSpecToCopy) 
    {
      // The session specification is passed to its own copy constructor rather than assigned, so
      // this instance never holds the source's session object. The other five fields are assigned
      // directly.
      _timeInterval = timeSeriesSpecToCopy._timeInterval;
      _continuation = timeSeriesSpecToCopy._continuation;
      _recalculationMode = timeSeriesSpecToCopy._recalculationMode;
      _sessionSpecification = new SessionSpecification(timeSeriesSpecToCopy._sessionSpecification); 
      _tickFilters = timeSeriesSpecToCopy._tickFilters;
      _priceScale = timeSeriesSpecToCopy._priceScale;
    } // TimeSeriesSpecification

    /// <summary> 
    /// Constructor from archive.
    /// </summary>
    /// <param name="archive">Source for data required to construct object.</param>
    /// <exception cref="InvalidDataException">Object archive version didn't match code one, or checksum failed.</exception>
    public TimeSeriesSpecification(IBitReader archive) 
    {
      // The version readers fill the session in place through its Deserialize method rather than
      // replacing it, so an empty session must exist before the archive is read.
      _sessionSpecification = new SessionSpecification();
      Deserialize(archive);
    } 

    #endregion Constructors ---------------------------------------------------

   
    #region Properties -------------------------------------------------------- 

    public TimeInterval TimeInterval 
    { 
      get 
      { 
        return _timeInterval; 
      }
       
      set 
      {
        // Interval, recalculation mode, session and continuation reject null here. Tick filters
        // and price scale have no such check; they are converted to and from integers when
        // archived.
        _timeInterval = QUAREVIAUtils.EnsureArgumentNotNull(value);
      }
    }


    public RecalculationMode RecalculationMode 
    { 
      get 
      { 
        return _recalculationMode; 
      } 

      set 
      {
        _recalculationMode = QUAREVIAUtils.EnsureArgumentNotNull(value);
      }
    }


    public TickFilters TickFilters 
    { 
      get 
      { 
        return _tickFilters; 
      } 

      set 
      {
        _tickFilters = value;
      }
    }


    public PriceScale PriceScale 
    { 
      get 
      { 
        return _priceScale; 
      }

      set
      {
        _priceScale = value;
      }
    }


    public SessionSpecification SessionSpecification
    { 
      get 
      { 
        return _sessionSpecification; 
      }

      set
      {
        _sessionSpecification = QUAREVIAUtils.EnsureArgumentNotNull(value);
      }
    }


    public Continuation Continuation
    { 
      get 
      { 
        return _continuation;
      }

      set 
      {
        _continuation = QUAREVIAUtils.EnsureArgumentNotNull(value);
      }
    }


    #endregion Properties -----------------------------------------------------



    #region IArchiveSerializable interface implementation --------------------- 

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
    public void Serialize(IBitWriter archive)
    {
      // The version byte is written first; Deserialize reads it back to choose the field reader.
      QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");

      archive.WriteByte(SERIALIZATION_VERSION);
      serializeRecentVersion(archive);
    } // Serialize

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
    public void Deserialize(IBitReader archive)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");

      // Version 0 and 1 archives differ only in the time interval: version 1 stores it as a
      // length-counted byte block, while version 0 lets TimeInterval read straight from the
      // stream. Any other byte is reported through Verify with a message naming the version and
      // the type.
      byte versionOfSerialization = archive.ReadByte();
      switch (versionOfSerialization)
      {
        case 0:
          deserializeVersion0(archive);
          break;

        case 1:
          deserializeVersion1(archive);
          break;

        default:
          QUAREVIAUtils.Verify(false, "Not supported serialization version {0} of the type {1}.", versionOfSerialization, typeof(TimeSeriesSpecification));
          break;          
      } // switch
    } // Deserialize

    #endregion IArchiveSerializable interface implementation ------------------


    /// <summary>
    /// Equal only to another TimeSeriesSpecification whose six fields all match by object.Equals.
    /// Null or any other type gives false.
    /// </summary>
    public override bool Equals(object obj)
    {
      var o = obj as TimeSeriesSpecification;

      if (o == null)
      {
        return false;
      }

      return
        object.Equals(_timeInterval, o._timeInterval) &&
        object.Equals(_recalculationMode, o._recalculationMode) &&
        object.Equals(_tickFilters, o._tickFilters) &&
        object.Equals(_priceScale, o._priceScale) && 
        object.Equals(_sessionSpecification, o._sessionSpecification) &&
        object.Equals(_continuation, o._continuation);
    }

    public override int GetHashCode()
    {
      // Hashes the same six fields that Equals compares, so equal specifications give equal hash
      // codes.
      var hashCode = HashCodeUtility.SEED;

      hashCode = HashCodeUtility.hash(hashCode, _timeInterval);
      hashCode = HashCodeUtility.hash(hashCode, _recalculationMode);
      hashCode = HashCodeUtility.hash(hashCode, _tickFilters);
      hashCode = HashCodeUtility.hash(hashCode, _priceScale);
      hashCode = HashCodeUtility.hash(hashCode, _sessionSpecification);
      hashCode = HashCodeUtility.hash(hashCode, _continuation);

      return hashCode;
    }
    

    #region Implementation ----------------------------------------------------

    /// <summary>
    /// The field order here must match deserializeVersion1 exactly, because the archive carries no
    /// field tags. The order is: filters as a 32-bit value, scale as one byte, the interval as a
    /// counted byte array, then recalculation mode, session and continuation.
    /// </summary>
    private void serializeRecentVersion(IBitWriter archive)
    {
      ArchiveUtils.WriteUInt32(archive, (uint)_tickFilters);
      archive.WriteByte((byte)_priceScale);
      // +++
      // Archive._byteArray is public field, IBitWriter.WriteByteArray leads to double size writing, IBitReader.ReadByteArray leads to too short data reading
      // +++
      byte[] serializedTimeIntervalData = _timeInterval.Serialize(1).Bytes;
      // Written with a count so that deserializeVersion1 can bound the interval's bytes through
      // GetCountedReader.
      archive.WriteCountedByteArray(serializedTimeIntervalData);
      _recalculationMode.Serialize(archive);
      _sessionSpecification.Serialize(archive);      
      QUAREVIA.Framework.Domain.Data.TimeSeries.Continuation.Serialize(_continuation, archive);
    }

    /// <summary>
    /// Reads archives in which the interval was not length-counted. TimeInterval is built with
    /// version 0 from the shared reader, so it must consume exactly its own bytes for the fields
    /// after it to line up.
    /// </summary>
    private void deserializeVersion0(IBitReader archive)
    {      
      _tickFilters = (TickFilters)ArchiveUtils.ReadUInt32(archive);
      _priceScale = (PriceScale)archive.ReadByte();
      _timeInterval = new TimeInterval(0, archive);
      _recalculationMode = QUAREVIA.Framework.Domain.Data.TimeSeries.RecalculationMode.Deserialize(archive);
      _sessionSpecification.Deserialize(archive);
      _continuation = QUAREVIA.Framework.Domain.Data.TimeSeries.Continuation.Deserialize(archive);
    }

    private void deserializeVersion1(IBitReader archive)
    {      
      _tickFilters = (TickFilters)ArchiveUtils.ReadUInt32(archive);
      _priceScale = (PriceScale)archive.ReadByte();
      // GetCountedReader gives TimeInterval a reader over the counted block that
      // serializeRecentVersion wrote with WriteCountedByteArray.
      _timeInterval = new TimeInterval(1, archive.GetCountedReader());
      _recalculationMode = QUAREVIA.Framework.Domain.Data.TimeSeries.RecalculationMode.Deserialize(archive);
      _sessionSpecification.Deserialize(archive);      
      _continuation = QUAREVIA.Framework.Domain.Data.TimeSeries.Continuation.Deserialize(archive);
    }

    #endregion Implementation -------------------------------------------------

    #region Fields

    private TimeInterval _timeInterval;      
    private RecalculationMode _recalculationMode;
    private TickFilters _tickFilters;
    private PriceScale _priceScale; 
    private SessionSpecification _sessionSpecification;
    private Continuation _continuation;

    #endregion
  } // class TimeSeriesSpecification

  #endregion ----------------------------------------------------------------
} // namespace QUAREVIA.Framework.Domain.Data.TimeSeries

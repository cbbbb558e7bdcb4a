/*
 * Pairs a UTC timestamp with a value of any type and archives the pair in a versioned binary form.
 * The class writes the timestamp itself but not the value, so callers pass a delegate that writes
 * or reads the value. Serialize writes a version byte, then the timestamp, then calls the
 * delegate, and Deserialize reads them back in that same order.
 */
namespace QUAREVIA.Framework.Domain.Data
{
  using System;
  using System.Diagnostics.CodeAnalysis;

  using QUAREVIA.Framework.Core.Utility;
  using QUAREVIA.Framework.Domain.DataContract;

  /// <summary>
  /// Represents generic timed data item.
  /// </summary>
  /// <typeparam name="TData">Type of data.</typeparam>
  public sealed class TimedData<TData>
  {
    #region Constructors -----------------------------------------------------

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="timestamp">Timestamp.</param>
    /// <param name="data">Data.</param>
    public TimedData(DateTime timestamp, TData data)
    {
      // Only UTC timestamps are accepted here; a Local or Unspecified kind fails Verify.
      QUAREVIAUtils.Verify(timestamp.Kind == DateTimeKind.Utc, "Invalid DateTimeKind value.");

      _timestamp = timestamp;
      _data = data;
    }

    [SuppressMessage("Microsoft.Contracts", "CC1054:Uri parameters should not be strings")]
    public TimedData(
      IBitReader reader,
      ArchiveUtils.DeserializeDelegate<TData> dataDeserializationMethod)
    {
      // Both arguments are checked before Deserialize runs, and the version byte read there
      // decides which layout is expected.
      Deserialize(
        QUAREVIAUtils.EnsureArgumentNotNull(reader, "reader"),
        QUAREVIAUtils.EnsureArgumentNotNull(dataDeserializationMethod, "dataDeserializationMethod"));
    }

    #endregion Constructors --------------------------------------------------


    #region Properties -------------------------------------------------------

    public DateTime Timestamp 
    { 
      get 
      { 
        return _timestamp; 
      } 
    }


    /// <summary>
    /// Data has a setter while Timestamp is read-only, so the value can be replaced without
    /// changing the time it belongs to.
    /// </summary>
    public TData Data 

    { 
      get 
      {
        return _data; 
      }

      set
      {
        _data = value;
      }
    }  

    #endregion Properties ----------------------------------------------------


    [SuppressMessage("Microsoft.Contracts", "CC1054:Uri parameters should not be strings")]
    public void Serialize(IBitWriter writer, ArchiveUtils.SerializeDelegate<TData> dataSerializationMethod)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(dataSerializationMethod, "dataSerializationMethod");
      // The version byte comes first so Deserialize can pick the matching reader.
      writer.WriteByte(SERIALIZATION_VERSION);

      serializeRecentVersion(writer, dataSerializationMethod);   
    }

    [SuppressMessage("Microsoft.Contracts", "CC1054:Uri parameters should not be strings")]
    public void Deserialize(IBitReader reader, ArchiveUtils.DeserializeDelegate<TData> dataDeserializationMethod)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
      QUAREVIAUtils.VerifyArgumentNotNull(dataDeserializationMethod, "dataDeserializationMethod");
      
      byte versionOfSerialization = reader.ReadByte();
      // Only version 0 is known; any other byte is reported through Verify, naming the version and
      // type.
      switch (versionOfSerialization)
      {
        case 0:
          deserializeVersion0(reader, dataDeserializationMethod);
          break;

        default:
          QUAREVIAUtils.Verify(false, "Not supported serialization version {0} of type {1}.", versionOfSerialization, typeof(TimedData<TData>));
          break;
      }
    }

    [SuppressMessage("Microsoft.Contracts", "CC1054:Uri parameters should not be strings")]
    private void serializeRecentVersion(IBitWriter writer, ArchiveUtils.SerializeDelegate<TData> dataSerializationMethod)
    {    
      // The timestamp goes before the data, matching deserializeVersion0. The reading delegate
      // must consume exactly what the writing delegate wrote.
      writer.WriteQUAREVIADateTime(_timestamp);
      dataSerializationMethod(writer, _data);
    } 

    [SuppressMessage("Microsoft.Contracts", "CC1054:Uri parameters should not be strings")]
    private void deserializeVersion0(IBitReader reader, ArchiveUtils.DeserializeDelegate<TData> dataDeserializationMethod)
    {
      _timestamp = reader.ReadQUAREVIADateTime();
      _data = dataDeserializationMethod(reader);
    }

    #region Constants

    /// <summary>
    /// Written by Serialize and matched by the single case in Deserialize. A new layout needs a new
    /// version number and a new case.
    /// </summary>
    private const byte SERIALIZATION_VERSION = 0;

    #endregion

    #region Fields

    private DateTime _timestamp;
    private TData _data;

    #endregion
  }
}

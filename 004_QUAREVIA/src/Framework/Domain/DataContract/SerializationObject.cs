namespace QUAREVIA.Framework.Domain.DataContract
{
  using System;
  using System.Diagnostics.CodeAnalysis;

  using QUAREVIA.Framework.Core.Utility;

  /// <summary>
  /// Represents the highest level serialized object that a client program gets from a server or gets to save in memory/disk. 
  /// It has just enough metadata to convey its contents information 
  /// and versioning so that client can handle properly changes in serializable object's implementation over time.
  /// </summary>
  [Serializable]
  internal sealed class SerializationObject : ISerializationObject
  {
    #region Constructors -----------------------------------

    /// <summary>
    /// Construct an instance using specified parameters.
    /// </summary>
    /// <param name="type">Describes type of serialized object.</param>
    /// <param name="subType">Defines if some specific object's implementation are applied to serialize data.</param>
    /// <param name="serializationData">Instance of <see href="ISerializable" /> type that holds translated real data.</param>
    public SerializationObject(
      MessageType type,
      byte subType,
      ISerializable serializationData)
    {
      // Values are stored as given, with no null check. They are never reassigned after
      // construction.
      _type = type;
      _subType = subType;
      _serializationData = serializationData;
    }
    #endregion Constructors --------------------------------

    #region Public interfaces ------------------------------

    /// <summary>
    /// Explicitly define what type of serialized object should be
    /// </summary>
    MessageType ISerializationObject.MessageType
    {
      // These properties are explicit interface members, so callers reach them only through
      // ISerializationObject.
      get
      {
        return _type;
      }
    }

    /// <summary>
    /// Explicitly define what message subtype should be - depends on data
    /// </summary>
    /// <remarks>
    /// This property uses for explicit choice of ISerializable implementation (forse - for SelectedResultSet5 in the test case)
    /// </remarks>
    byte ISerializationObject.MessageSubtype
    {
      get
      {
        return _subType;
      }
    }

    /// <summary>
    /// Explicitly define what serializable data should be
    /// </summary>
    ISerializable ISerializationObject.SerializationData
    {
      get
      {
        return _serializationData;
      }
    }
    #endregion Public interfaces ---------------------------

    #region Operators override ----------------------------
    /// <summary>
    /// Serialization object string represealtion
    /// </summary>
    [SuppressMessage("Microsoft.Globalization", "CA1307:SpecifyStringComparison", 
      Justification = "The String.Join() method call doesn't have StringComparison argument.")]
    public override string ToString()
    {
      ToStringUtility toStr = new ToStringUtility(typeof(SerializationObject));
      toStr.Append("MessageType", _type);
      toStr.Append("MessageSubType", _subType);
      // Calls ToString on the serialization data, so this throws if that data is null.
      toStr.Append("Message", _serializationData.ToString());

      return toStr.ToString();
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }
      if (this.GetType() != obj.GetType())
      {
        return false;
      }
      SerializationObject other = (SerializationObject)obj;
      return object.Equals(_type, other._type)
        && _subType == other._subType
        && object.Equals(_serializationData, other._serializationData);
    }

    public override int GetHashCode()
    {
      int hashCode = HashCodeUtility.SEED;
      return hashCode;
    }
    #endregion Operators override -------------------------

    #region Constants --------------------------------------

    /// <summary>
    /// These are public constants, so their values are compiled into the code that uses them. After
    /// changing a value, rebuild every caller.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1705:LongAcronymsShouldBePascalCased", 
      MessageId = "MESSAGE")]
    public const int MESSAGE_TYPE_WIDTH = 6;

    [SuppressMessage("Microsoft.Design", "CA1705:LongAcronymsShouldBePascalCased", 
      MessageId = "SERIALIZATION")]
    public const int SERIALIZATION_VERSION_WIDTH = 2;

    [SuppressMessage("Microsoft.Design", "CA1705:LongAcronymsShouldBePascalCased", 
      MessageId = "SERIALIZATION")]
    public const int NEW_SERIALIZATION_VERSION_WIDTH = 8;

    /// <summary>
    /// The char literal converts implicitly to the int value 3.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1704")]
    public const int SIGN_OF_NEW_SERIALIZATION_VERSION = '\x03';

    #endregion Constants -----------------------------------

    #region Fields -----------------------------------------

    private MessageType 
      _type;

    private byte 
      _subType;

    private ISerializable 
      _serializationData;

    #endregion Fields --------------------------------------
  }
}

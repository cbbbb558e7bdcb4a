namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
  using System;

  using QUAREVIA.Framework.Core.Utility;
  using QUAREVIA.Framework.Domain.DataContract;

  /// <summary>
  /// Represents a group of sessions.
  /// </summary>
  [System.Diagnostics.DebuggerDisplay("{Code}: {_groupName} - {_groupTypeId}")]
  public sealed class SessionGroup
  {
    /// <summary>
    /// Represents the name of standard QUAREVIA session group.
    /// </summary>
    public const string QUAREVIA_STANDARD_GROUP_NAME = "QUAREVIA Standard";

    /// <summary>
    /// Serialization version.
    /// </summary>
    private const int SERIALIZATION_VERSION = 0;

    /// <summary>
    /// Name of a session group.
    /// </summary>
    private readonly string _groupName;

    /// <summary>
    /// Type Id of a session group.
    /// </summary>
    private readonly Guid _groupTypeId = Guid.Empty;

    /// <summary>
    /// Code of a session group.
    /// </summary>
    public readonly SessionGroupCode Code;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="groupName">A name of a session group.</param>
    /// <param name="groupTypeId">A unique identifier of a session group type.</param>
    /// <param name="code">A code for a session group.</param>
    private SessionGroup(string groupName, Guid groupTypeId, SessionGroupCode code)
    {
      // Instances come only from the static standard field and from Custom, so the constructor
      // does no validation of its own.
      _groupName = groupName;
      _groupTypeId = groupTypeId;
      Code = code;
    }

    #region [ Public Properties ]

    /// <summary>
    /// Returns whether a session group is standard (default).
    /// </summary>
    public bool IsQuareviaStandard
    {
      // Identity, not equality: only the shared static instance counts as standard, and a custom
      // group can never be equal to it because Custom rejects the standard name.
      [System.Diagnostics.DebuggerStepThrough] get { return ReferenceEquals(this, _quareviaStandard); }
    }

    /// <summary>
    /// Name of a session group.
    /// </summary>
    public string GroupName
    {
      [System.Diagnostics.DebuggerStepThrough] get { return _groupName; }
    }

    /// <summary>
    /// Type Id of a session group.
    /// </summary>
    public Guid GroupTypeId
    {
      [System.Diagnostics.DebuggerStepThrough] get { return _groupTypeId; }
    }

    #endregion

    /// <summary>
    /// Gets an instance of standard QUAREVIA session group.
    /// </summary>
    /// <returns>An instance of standard QUAREVIA session group.</returns>
    public static SessionGroup QuareviaStandard()
    {
      // The same shared instance is always returned, which is what the reference check in
      // IsQuareviaStandard relies on.
      return _quareviaStandard;
    }

    /// <summary>
    /// Gets an instance of a custom session group.
    /// </summary>
    /// <param name="groupName">An name of a custom session group. Should be different from standard one.</param>
    /// <param name="groupTypeId">An unique identifier of a custom session group. Should be uniq.</param>
    /// <returns>An instance of a custom session group.</returns>
    public static SessionGroup Custom(string groupName, string groupTypeId)
    {
      // Both strings must be non-empty; groupTypeId must also parse as a Guid, or the Guid
      // constructor throws a FormatException.
      QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(groupName, "groupName");
      QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(groupTypeId, "groupTypeId");
      QUAREVIAUtils.VerifyArgument(
        groupName != QUAREVIA_STANDARD_GROUP_NAME, "A name of custom session group should be different from standard one.");

      // A custom group always gets the Custom code, so its name and type id are written to the
      // archive with it.
      return new SessionGroup(groupName, new Guid(groupTypeId), SessionGroupCode.Custom);
    }

    /// <summary>
    /// Gets a string representation of a session group.
    /// </summary>
    /// <returns>A string representation of a session group.</returns>
    public override string ToString()
    {
      return _groupName;
    }

    /// <summary>
    /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
    /// <returns>True if the specified <see cref="System.Object"/> is equal to this instance.</returns>
    public override bool Equals(object obj)
    {
      SessionGroup group = obj as SessionGroup;
      if (group == null)
      {
        return false;
      }

      // Code is not compared: two groups with the same type id and name are equal whatever their
      // codes.
      if (_groupTypeId != group._groupTypeId)
      {
        return false;
      }

      if (_groupName != group._groupName)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
    public override int GetHashCode()
    {
      int hash = HashCodeUtility.SEED;
      // Hashes the same two fields that Equals compares, keeping equal groups on equal hash codes.
      hash = HashCodeUtility.hash(hash, _groupName.GetHashCode());
      hash = HashCodeUtility.hash(hash, _groupTypeId.GetHashCode());
      return hash;
    }

    #region [ Serialization ]

    /// <summary>
    /// Serializes this <see cref="SessionGroup"/> into the specified archive.
    /// </summary>
    /// <param name="archive">The archive writer.</param>
    internal void Serialize(IBitWriter archive)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");

      // The version byte goes first so that Deserialize can pick the matching reader before
      // reading any fields.
      archive.WriteByte(SERIALIZATION_VERSION);
      serializeRecentVersion(archive);
    }

    /// <summary>
    /// Deserializes a new instance of <see cref="SessionGroup"/> class from the specified archive.
    /// </summary>
    /// <param name="archive">The archive reader.</param>
    /// <returns>The deserialized <see cref="SessionGroup"/> instance.</returns>
    internal static SessionGroup Deserialize(IBitReader archive)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");

      byte version = archive.ReadByte();
      switch (version)
      {
        case 0:
          return deserializeVersion0(archive);

        default:
          // Throw an exception.
          QUAREVIAUtils.Verify(false, "Not supported serialization version {0} of the type {1}.", version, typeof(SessionGroup));
          break;
      }

      return null;
    }

    /// <summary>
    /// Serializes the latest version of the <see cref="SessionGroup"/> object using the specified writer.
    /// </summary>
    /// <param name="archive">The writer.</param>
    private void serializeRecentVersion(IBitWriter archive)
    {
      // Layout: code byte, then the name and the type id string only for Custom; the standard
      // group is the code byte alone.
      archive.WriteByte((byte) Code);

      if (Code == SessionGroupCode.Custom)
      {
        archive.WriteString(GroupName);
        archive.WriteString(GroupTypeId.ToString());
      }
    }

    /// <summary>
    /// Deserializes <see cref="SessionGroup"/> object using the version zero serialization algorithm, using the specified reader.
    /// </summary>
    /// <param name="archive">The reader.</param>
    private static SessionGroup deserializeVersion0(IBitReader archive)
    {
      // Field order must match serializeRecentVersion exactly, or every following field in the
      // archive is misread.
      SessionGroupCode code = (SessionGroupCode)archive.ReadByte();
      string groupName = string.Empty;
      string groupTypeId = string.Empty;
      if (code == SessionGroupCode.Custom)
      {
        groupName = archive.ReadString();
        groupTypeId = archive.ReadString();
      }

      // A custom group is rebuilt through Custom, so the name and Guid checks run again on the
      // data read back.
      return getSessionGroup(code, groupName, groupTypeId);
    }

    #endregion

    private static SessionGroup getSessionGroup(SessionGroupCode code, string groupName, string groupTypeId)
    {
      switch (code)
      {
        case SessionGroupCode.QuareviaStandard:
          return SessionGroup.QuareviaStandard();

        case SessionGroupCode.Custom:
          // An empty name or type id here fails the argument checks in Custom.
          return SessionGroup.Custom(groupName, groupTypeId);
      }

      // Codes other than the two handled map to null, so a later SessionGroup setter would reject
      // the result.
      return null;
    }

    /// <summary>
    /// The one shared standard instance, with an empty type id; it is never serialized with name or
    /// id.
    /// </summary>
    private static readonly SessionGroup _quareviaStandard = new SessionGroup(QUAREVIA_STANDARD_GROUP_NAME, Guid.Empty, SessionGroupCode.QuareviaStandard);
  }
}

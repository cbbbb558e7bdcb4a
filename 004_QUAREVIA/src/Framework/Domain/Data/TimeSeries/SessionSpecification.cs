namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
  using System.Diagnostics;

  using QUAREVIA.Framework.Core.Utility;
  using QUAREVIA.Framework.Domain.DataContract;

  /// <summary>
  /// Represents a session specification - session filter, flags and session group - which
  /// determines what sessions should be aggregated or recalculated (in case of reaggregation).
  /// </summary>
  public sealed class SessionSpecification
  {
    /// <summary>
    /// Version of serialization protocol.
    /// </summary>
    private const int SERIALIZATION_VERSION = 0;

    /// <summary>
    /// A session group.
    /// </summary>
    private SessionGroup _sessionGroup;

    /// <summary>
    /// Session filter.
    /// </summary>
    private SessionFilter _sessionFilter;

    /// <summary>
    /// Flags that tell how a session should be aggregated into a bar.
    /// </summary>
    private SessionFlags _sessionFlags;

    /// <summary>
    /// Initializes a new instance of the <see cref="SessionSpecification"/> class.
    /// </summary>
    public SessionSpecification()
    {
      // Defaults are the standard group, all sessions and no flags, which is also what the
      // converter starts from.
      _sessionGroup = SessionGroup.QuareviaStandard();
      _sessionFilter = SessionFilter.All();
      _sessionFlags = SessionFlags.None;
    }

		/// <summary>
		/// Initializes a new instance of the <see cref="SessionSpecification"/> class.
		/// </summary>
		/// <param name="sessionSpecification">Session specification.</param>
		public SessionSpecification(SessionSpecification sessionSpecification)
		{
			// Copies references, not the objects; the group and filter instances are shared with
			// the source.
			_sessionFilter = sessionSpecification.SessionFilter;
			_sessionGroup = sessionSpecification.SessionGroup;
			_sessionFlags = sessionSpecification.SessionFlags;
		}

    /// <summary>
    /// Gets or sets a session group.
    /// </summary>
    /// <value>The session group.</value>
    public SessionGroup SessionGroup
    {
      [DebuggerStepThrough] get { return _sessionGroup; }
      // Null is rejected so Serialize, Equals and GetHashCode can use the group without null
      // checks.
      [DebuggerStepThrough] set { _sessionGroup = QUAREVIAUtils.EnsureArgumentNotNull(value); }
    }

    /// <summary>
    /// Gets or sets a session filter.
    /// </summary>
    /// <value>The session filter.</value>
    public SessionFilter SessionFilter
    {
      [DebuggerStepThrough] get { return _sessionFilter; }
      // Null is rejected for the same reason as the group: serialization calls the filter
      // directly.
      [DebuggerStepThrough] set { _sessionFilter = QUAREVIAUtils.EnsureArgumentNotNull(value); }
    }

    /// <summary>
    /// Gets or sets a session flags.
    /// </summary>
    /// <value>The session flags.</value>
    public SessionFlags SessionFlags
    {
      [DebuggerStepThrough] get { return _sessionFlags; }
      [DebuggerStepThrough] set { _sessionFlags = value; }
    }

    /// <summary>
    /// Serializes this <see cref="SessionSpecification"/> into the specified archive.
    /// </summary>
    /// <param name="archive">The archive writer.</param>
    public void Serialize(IBitWriter archive)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");

      // Version byte first; Deserialize reads it back to choose the field layout.
      archive.WriteByte(SERIALIZATION_VERSION);
      serializeRecentVersion(archive);
    }

    /// <summary>
    /// Deserializes this <see cref="SessionSpecification"/> from the specified archive.
    /// </summary>
    /// <param name="archive">The archive reader.</param>
    public void Deserialize(IBitReader archive)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");

      // Only version 0 is known; any other byte is reported through Verify.
      byte version = archive.ReadByte();
      switch (version)
      {
        case 0:
          deserializeVersion0(archive);
          break;
        default:
          // Throw an exception
          QUAREVIAUtils.Verify(false, "Not supported serialization version {0} of the type {1}.", version, typeof(SessionSpecification));
          break;
      }
    }

    #region [ Object methods ]

    /// <summary>
    /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
    /// <returns>
    /// True if the specified <see cref="System.Object"/> is equal to this instance.
    /// </returns>
    public override bool Equals(object obj)
    {
      SessionSpecification sessionSpec = obj as SessionSpecification;
      if (sessionSpec == null)
      {
        return false;
      }

      // Static Equals handles nulls and then calls each object's own Equals, so groups compare by
      // type id and name.
      return
        Equals(_sessionGroup, sessionSpec._sessionGroup) &&
        Equals(_sessionFilter, sessionSpec._sessionFilter) &&
        _sessionFlags == sessionSpec._sessionFlags;
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>
    /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode()
    {
      int hash = HashCodeUtility.SEED;
      hash = HashCodeUtility.hash(hash, _sessionGroup);
      hash = HashCodeUtility.hash(hash, _sessionFilter);
      hash = HashCodeUtility.hash(hash, _sessionFlags);
      return hash;
    }

    #endregion

    #region [ Serialization (helper methods) ]

    /// <summary>
    /// Serializes the latest version of the <see cref="SessionSpecification"/> object using the specified writer.
    /// </summary>
    /// <param name="archive">The writer.</param>
    private void serializeRecentVersion(IBitWriter archive)
    {
      // Layout: flags as UInt32, then the group, then the filter; the readers below must use the
      // same order.
      ArchiveUtils.WriteUInt32(archive, (uint)_sessionFlags);

      _sessionGroup.Serialize(archive);
      _sessionFilter.Serialize(archive);
    }

    /// <summary>
    /// Deserializes the latest version of the <see cref="SessionSpecification"/> object using the specified reader.
    /// </summary>
    /// <param name="archive">The reader.</param>
    private void deserializeVersion0(IBitReader archive)
    {
      // Overwrites this instance in place; the fields come back in the order they were written.
      _sessionFlags = (SessionFlags)ArchiveUtils.ReadUInt32(archive);

      _sessionGroup = SessionGroup.Deserialize(archive);
      _sessionFilter = SessionFilter.Deserialize(archive);
    }

    #endregion
  }
}

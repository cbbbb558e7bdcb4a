namespace QUAREVIA.Framework.Domain.Data
{
  using QUAREVIA.Framework.Domain.DataContract;

  /// <summary>
  /// Defines contents of a message that is born and lived by the GenericStreamingService.Parser facility
  /// </summary>
  public class ParserMessage : IParserMessage
  {
    #region Constructors -----------------------------------
    /// <summary>
    /// Construct an instance using specified parameters.
    /// </summary>
    /// <param name="obj">Instance of Serializable object that contains data.</param>
    /// <param name="groupId">Data(s) are received from the multicast group by its unique id.</param>
    public ParserMessage(ITimeSeriesData obj, int groupId)
    {
      // Both values are stored as given, with no null check. The class has no setters, so they do
      // not change after construction.
      _timeSeriesData = obj;
      _multicastGroupId = groupId;
    }
    #endregion Constructors --------------------------------

    #region Public interfaces -------------------------------------------------------------------------


    /// <summary>
    /// Gets the value identifying a multicast group where message came from.
    /// </summary>
    public int MulticasterGroupID
    {
      get { return _multicastGroupId; }
    } 

    /// <summary>
    /// Gets the value wrapping incoming data and represented as instance of ISerializable.
    /// </summary>
    public ITimeSeriesData TimeSeriesData
    {
      get { return _timeSeriesData; }
    }   

    #endregion Public interfaces --------------------------------------------------------------------------

    #region Fields

    private int _multicastGroupId;
    private ITimeSeriesData _timeSeriesData;

    #endregion
  }
}

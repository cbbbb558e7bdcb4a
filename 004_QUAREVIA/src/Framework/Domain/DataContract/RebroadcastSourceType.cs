/*
 * Where a rebroadcast came from; None is 0, and the next two members are 1 and 2.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    public enum RebroadcastSourceType
    {
        None = 0,
        QUAREVIARebroadcasted,
        DataFeedRebroadcasted
    }
}

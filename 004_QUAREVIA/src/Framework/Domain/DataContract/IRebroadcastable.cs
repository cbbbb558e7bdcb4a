/*
 * Says whether a message is a rebroadcast and from which source.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    public interface IRebroadcastable
    {
        bool IsRebroadcast { get; }
        RebroadcastSourceType RebroadcastSource { get; set; }
    }
}

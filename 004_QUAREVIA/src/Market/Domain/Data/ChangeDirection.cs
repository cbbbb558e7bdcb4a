/*
 * Direction of a change; Up is 0 and the default, and Unknown is 2.
 */
namespace QUAREVIA.Market.Domain.Data
{
    public enum ChangeDirection
    {
        Up,
        Down,
        Unknown
    }
}

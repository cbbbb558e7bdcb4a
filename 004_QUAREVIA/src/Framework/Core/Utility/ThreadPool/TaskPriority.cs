/*
 * Two task priorities; Low is 0 and so the default.
 */
namespace QUAREVIA.Framework.Core.Utility.ThreadPool
{
    public enum TaskPriority
    {
        Low = 0,
        Normal = 1
    }
}

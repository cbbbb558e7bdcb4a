/*
 * Work to run: it takes a state object and returns an object result.
 */
namespace QUAREVIA.Framework.Core.Utility.ThreadPool
{
    public delegate object WorkItemCallback(object state);
}

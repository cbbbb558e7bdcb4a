/*
 * Takes a Dataflow and handles it; IDataflowTrackerConfigurator supplies these per section.
 */
namespace QUAREVIA.Framework.Core.ComponentsContract.Diagnostics.DataflowTracker
{
    public interface IDataflowProcessor
    {
        void Process(Dataflow dataflow);
    }
}

/*
 * Tells a tracker which sections to follow, through GetSections, and which processors handle each
 * one, through GetSectionProcessors.
 */
namespace QUAREVIA.Framework.Core.ComponentsContract.Diagnostics.DataflowTracker
{
    using System.Collections.Generic;

    public interface IDataflowTrackerConfigurator
    {
        IList<DataflowSection> GetSections();
        IList<IDataflowProcessor> GetSectionProcessors(DataflowSection section);
    }
}

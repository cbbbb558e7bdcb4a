using System;
using System.Collections.Generic;

namespace QUAREVIA.Framework.Core.ComponentsContract.Diagnostics.DataflowTracker
{
    /// <summary>
    /// A dataflow id together with the checkpoints it passed through and when.
    /// </summary>
    public sealed class Dataflow
    {
        /// <summary>
        /// Gets the dataflow identifier.
        /// </summary>
        public object Id { get; private set; }

        /// <summary>
        /// Gets the list of checkpoints with timestamps.
        /// </summary>
        public IList<KeyValuePair<DataflowCheckpoint, DateTime>> Checkpoints { get; private set; }

        /// <summary>
        /// The list is stored by reference, not copied, so a caller that later changes it also
        /// changes Checkpoints.
        /// </summary>
        public Dataflow(object dataflowId, IList<KeyValuePair<DataflowCheckpoint, DateTime>> checkpoints)
        {
            Id = dataflowId;
            Checkpoints = checkpoints;
        }
    }
}

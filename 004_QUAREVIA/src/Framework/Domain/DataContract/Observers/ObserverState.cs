namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
    /// <summary>
    /// Describes the current state of the observer when an <see cref="ObserverStatus"/> event is climbing the
    /// shoulders of publishers so that all observers down stream may be notified.
    /// </summary>
    public sealed class ObserverState
    {
        /// <summary>
        /// The status being reported. Usually a failure on the part of the observing thread that may need special
        /// handling like a reconnect.
        /// </summary>
        public readonly ObserverStatus Status;

        /// <summary>
        /// Additional details that may assist observers in handling how do deal with the situation the publisher
        /// encountered.
        /// </summary>
        public readonly string Description;

        /// <summary>
        /// Create a new instance of the class with the given parameters.
        /// </summary>
        /// <param name="status">The status being reported.</param>
        /// <param name="description">
        /// Additional details that may assist observers in handling how do deal with the situation the publisher
        /// encountered.
        /// </param>
        public ObserverState(ObserverStatus status, string description)
        {
            Status = status;
            Description = description;
        }

        /// <summary>
        /// Get a string version of the contents of this class.
        /// </summary>
        /// <returns>A string version of the contents of this class.</returns>
        public override string ToString()
        {
            // A null Description is formatted as an empty string.
            return string.Format("ObserverState[Status: {0}, Description: {1}]", Status, Description);
        }
    }
}

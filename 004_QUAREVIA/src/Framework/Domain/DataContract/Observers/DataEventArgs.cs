namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
    using System;

    /// <summary>
    /// Custom event arguments for notifying an observer of data being available.
    /// </summary>
    /// <typeparam name="TData">The type of data being passed.</typeparam>
    public sealed class DataEventArgs<TData> : EventArgs
    {
        /// <summary>
        /// The data represented.
        /// </summary>
        public readonly TData Data;

        /// <summary>
        /// Create a new event arg wrapper with the data they are providing.
        /// </summary>
        /// <param name="data">The data to pass.</param>
        public DataEventArgs(TData data)
        {
            Data = data;
        }

        /// <summary>
        /// Get a string representing the data contained with this EventArg.
        /// </summary>
        /// <returns>A string representing the data contained with this EventArg.</returns>
        public override string ToString()
        {
            TData data = Data;
            // Throws if Data is null, since ToString is called on it directly.
            return data.ToString();
        }
    }
}

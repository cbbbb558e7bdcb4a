/*
 * Holds one fixed data value and one fixed ObserverState, and hands both back unchanged for as
 * long as the object lives. Its StateChanged and LastChanged events are declared but never raised
 * by this class, so subscribers get nothing beyond what GetState and GetLast return. Release does
 * no work. Two instances are equal when their data match by Object.Equals and their states share a
 * Status, and GetHashCode mixes those same two values.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data.Observers;
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    public class ConstantObserver<T> : DataContract.Observers.IObserver<T>, IReleasable
    {
        #region Implementation

        protected readonly T Data;

        private readonly ObserverState _state;

        #endregion

        #region .ctor

        /// <summary>
        /// A data-only observer reports DataAvailable with an empty message.
        /// </summary>
        public ConstantObserver(T data)
            : this(data, new ObserverState(ObserverStatus.DataAvailable, string.Empty))
        {
        }

        /// <summary>
        /// A state-only observer returns default(T) from GetLast, for example null for a reference
        /// type or 0 for int.
        /// </summary>
        public ConstantObserver(ObserverState state)
            : this(default(T), state)
        {
        }

        public ConstantObserver(T data, ObserverState state)
        {
            Data = data;
            _state = state;
        }

        #endregion

        #region IObserver<T> Members
        // event
        public event DataEventHandler<ObserverState> StateChanged;

        // event
        public event DataEventHandler<T> LastChanged;

        // method
        public ObserverState GetState()
        {
            return _state;
        }

        // method
        public T GetLast()
        {
            return Data;
        }
        #endregion

        #region IReleasable Members

        // method
        public void Release()
        {
            // nothing to release
        }
        #endregion

        public bool Equals(ConstantObserver<T> other)
        {
            if (other == null)
            {
                return false;
            }

            // Only Status is compared, so two observers holding the same data, both DataAvailable
            // but with different messages, are equal; Object.Equals also handles null data on
            // either side.
            return Object.Equals(Data, other.Data) && _state.Status == other._state.Status;
        }

        public override bool Equals(object obj)
        {
            var realObserver = obj as ConstantObserver<T>;
            if (realObserver == null)
            {
                return false;
            }

            return Equals(realObserver);
        }

        public override int GetHashCode()
        {
            var result = HashCodeUtility.SEED;

            result = HashCodeUtility.hash(result, Data);
            // Hashes the same two inputs that Equals compares, so equal instances hash alike.
            result = HashCodeUtility.hash(result, _state.Status);

            return result;
        }
    }
}

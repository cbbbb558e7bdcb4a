/*
 * Gathers general helpers: a sorted integer set, ASCII conversion, a reference pair, password
 * hashing and checks, timed pending calls, and a queue worker. It also holds ring-buffer caches, a
 * merge walker over sorted lists, Windows handle wrappers, a process runner, an XML writer and a
 * sortable binding list. Most pieces stand alone. The links are QueueWorker driving
 * SmartThreadPool, PendingCallStorage polling PendingCall through a timer, AssigningRevolverCache
 * overriding RevolverCache's slot access, and StandardProcessStrategy implementing
 * ProcessStrategyBase. Only PendingCallStorage locks, so the other collections need outside
 * synchronization when shared between threads.
 */
namespace QUAREVIA.Framework.Core.Utility
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml;
    using QUAREVIA.Framework.Domain.DataContract;
    using QUAREVIA.Framework.Core.Utility.PendingCalls;
    using QUAREVIA.Framework.Core.Utility.ThreadPool;
    using QUAREVIA.Framework.Core.Utility.SafeHandles;
    using Microsoft.Win32;
    using QUAREVIA.Framework.Core.Utility.Shell;

    /// <summary>
    /// Keeps distinct integers in a sorted array so that membership is a binary search. _size
    /// counts the used slots, and every slot beyond it holds zero.
    /// </summary>
    public class IntegerSet : ICollection
    {
        private const Int32 DEFAULT_CAPACITY = 16;

        public IntegerSet() : this(DEFAULT_CAPACITY) { }

        public IntegerSet(Int32 capacity)
        {
            // Zero is allowed; the first Add then grows the array to two slots.
            if (capacity < 0)
                throw new System.ArgumentException("Should be greater or equal to 0.", "capacity");

            _list = new Int32[capacity];
            _size = 0;
        }

        public Boolean Add(Int32 value)
        {
            // BinarySearch returns the index when the value is found. Otherwise it returns the
            // bitwise complement of the insertion point, which ~ turns back into that position.
            var index = find(value);
            if (index >= 0)
                return false;

            index = ~index;
            if (_list.Length == _size)
            {
                // Capacity doubles when full, or becomes 2 from empty, and growth copies the
                // values on each side of the gap in one pass. Example: for a full [2, 5], Add 3
                // gets index 1, and the new array of 4 receives 2, then 3, then 5.
                var newCapacity = (_size > 0) ? (2 * _size) : 2;
                var list = new Int32[newCapacity];
                if (index > 0)
                    Array.Copy(_list, list, index);

                list[index] = value;

                if (_size > index)
                    Array.Copy(_list, index, list, index + 1, _size - index);

                _list = list;
            }
            else
            {
                // Shifts the larger values one slot right to open the insertion point. Example:
                // with room in [2, 5, 9], Add 7 gets ~2 from the search, so 9 moves to slot 3 and
                // 7 goes into slot 2.
                if (_size > index)
                    Array.Copy(_list, index, _list, index + 1, _size - index);
                _list[index] = value;
            }
            ++_size;

            return true;
        }

        public Boolean Contains(Int32 value)
        {
            var index = find(value);
            return index >= 0;
        }

        public Boolean Delete(Int32 value)
        {
            var index = find(value);

            if (index >= 0)
            {
                // Moves the later values left over the gap and zeroes the freed last slot, keeping
                // the tail all zero.
                Array.Copy(_list, index + 1, _list, index, _size - index - 1);
                _list[_size - 1] = 0;
                --_size;
                return true;
            }

            return false;
        }

        public void Clear()
        {
            // Only the used part is zeroed, and the array keeps its capacity.
            Array.Clear(_list, 0, _size);
            _size = 0;
        }

        #region ICollection Members

        public Int32 Count
        {
            get { return _size; }
        }

        public Boolean IsSynchronized
        {
            get { return false; }
        }

        /// <summary>
        /// SyncRoot is the set itself, though the set takes no lock of its own.
        /// </summary>
        public Object SyncRoot
        {
            get { return this; }
        }

        public void CopyTo(Array array, Int32 index)
        {
            // Copies the values in ascending order into the target starting at index.
            Array.Copy(_list, 0, array, index, _size);
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Yields each value boxed, in ascending order, reading the live array as it goes.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            for (var i = 0; i < _size; i++)
                yield return _list[i];
        }

        #endregion

        private Int32 find(Int32 value)
        {
            // Searches only the used range, so the zeroed tail never matches a search for zero.
            return Array.BinarySearch(_list, 0, _size, value);
        }

        private Int32[] _list;
        private Int32 _size;
    }

    /// <summary>
    /// Class to operate with different grip data.
    /// </summary>
    public static class Manipulation
    {
        /// <summary>
        /// Converts output from GetBinaryData into a string.
        /// </summary>
        /// <param name="barry">Output array from GetBinaryData.</param>
        /// <returns>String.</returns>
        public static string ByteArrayToStr(byte[] barry)
        {
            // ASCII decoding maps each byte to one char, and bytes above 127 come out as '?'.
            System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
            return enc.GetString(barry);
        }

        /// <summary>
        /// Converts string into an array of bytes.
        /// </summary>
        /// <param name="str">String.</param>
        /// <returns>Array of bytes.</returns>
        public static byte[] StrToByteArray(string str)
        {
            // Characters outside ASCII become '?', so a round trip through ByteArrayToStr
            // preserves only pure ASCII text.
            System.Text.ASCIIEncoding enc = new System.Text.ASCIIEncoding();
            return enc.GetBytes(str);
        }
    }

    /// <summary>
    /// Represents a generic KeyValuePair but with reference semantics.
    /// </summary>
    /// <typeparam name="TFirst">The key's type.</typeparam>
    /// <typeparam name="TSecond">The value's type.</typeparam>
    [Serializable]
    [DebuggerDisplay("[{First}, {Second}]")]
    public class Pair<TFirst, TSecond>
    {
        private TFirst _first;
        private TSecond _second;

        /// <summary>
        /// Initializes a new instance of the <see cref="Pair{TFirst,TSecond}"/> class
        /// with the given first and second parts.
        /// </summary>
        /// <param name="first">The first.</param>
        /// <param name="second">The second.</param>
        public Pair(TFirst first, TSecond second)
        {
            _first = first;
            _second = second;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Pair{TFirst,TSecond}"/> class.
        /// </summary>
        public Pair()
        {
        }

        /// <summary>
        /// Gets or sets the first part of the Pair.
        /// </summary>
        public TFirst First
        {
            [DebuggerStepThrough]
            get { return _first; }
            [DebuggerStepThrough]
            set { _first = value; }
        }

        /// <summary>
        /// Gets or sets the second part of the Pair.
        /// </summary>
        public TSecond Second
        {
            [DebuggerStepThrough]
            get { return _second; }
            [DebuggerStepThrough]
            set { _second = value; }
        }

        /// <summary>
        /// Determines whether the specified <see cref="Pair{TFirst,TSecond}"/> is equal to this instance.
        /// </summary>
        /// <param name="value">The <see cref="Pair{TFirst,TSecond}"/> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="Pair{TFirst,TSecond}"/> instance is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public Boolean Equals(Pair<TFirst, TSecond> value)
        {
            if (value == null) return false;

            // Compares both parts with their own Equals, so two distinct Pair objects with equal
            // parts are equal.
            return _first.Equals(value._first) && _second.Equals(value._second);
        }

        ///<inheritdoc/>
        public override Boolean Equals(Object value)
        {
            return value is Pair<TFirst, TSecond> && Equals((Pair<TFirst, TSecond>)value);
        }

        ///<inheritdoc/>
        public override int GetHashCode()
        {
            // Multiplying the parts' hash codes gives equal pairs equal codes, and swapping the
            // parts gives the same code when both types match.
            return _first.GetHashCode() * _second.GetHashCode();
        }

        /// <summary>
        /// Implements the operator KeyValuePair conversion.
        /// </summary>
        /// <param name="pair"></param>
        public static implicit operator System.Collections.Generic.KeyValuePair<TFirst, TSecond>(Pair<TFirst, TSecond> pair)
        {
            // Both conversions copy the parts. The KeyValuePair is a value, so later changes to
            // the Pair do not reach it.
            return new KeyValuePair<TFirst, TSecond>(pair.First, pair.Second);
        }
        /// <summary>
        /// Implements the operator KeyValuePair conversion.
        /// </summary>
        /// <param name="keyValuePair"></param>
        public static implicit operator Pair<TFirst, TSecond>(System.Collections.Generic.KeyValuePair<TFirst, TSecond> keyValuePair)
        {
            return new Pair<TFirst, TSecond>(keyValuePair.Key, keyValuePair.Value);
        }
    }

    /// <summary>
    /// Utility class for password operations.
    /// </summary>
    public static class PasswordUtility
    {
        private const int GENERATED_PASSWORD_LENGTH = 8;

        /// <summary>
        /// Generates the password hash using the given hash algorithm.
        /// </summary>
        public static string GeneratePasswordHash(string password, string salt, HashAlgorithm hashAlgorithm)
        {
            if (password == null)
                throw new ArgumentNullException("password");

            if (salt == null)
                throw new ArgumentNullException("salt");

            if (hashAlgorithm == null)
                throw new ArgumentNullException("hashAlgorithm");

                        // Hashes the UTF-16 bytes of the password followed by the salt and returns
                        // Base64. The same password, salt and algorithm always give the same
                        // string, so changing the encoding or the concatenation order stops stored
                        // hashes from matching.
                        byte[] passwordBytes = Encoding.Unicode.GetBytes(password + salt);
            byte[] hashedBytes = hashAlgorithm.ComputeHash(passwordBytes);
            string hashedPasswordAndSalt = Convert.ToBase64String(hashedBytes);

            return hashedPasswordAndSalt;
        }

        /// <summary>
        /// Generates the password hash using random instance.
        /// </summary>
        public static string GeneratePasswordSalt()
        {
            var rng = new RNGCryptoServiceProvider();
            // Five random bytes encode to eight Base64 characters, the last of which is '='
            // padding.
            var saltBytes = new byte[5]; // 40 bits
            rng.GetBytes(saltBytes);
            string salt = Convert.ToBase64String(saltBytes);

            return salt;
        }

        /// <summary>
        /// Generates temporary password.
        /// </summary>
        public static string GeneratePassword()
        {
            var rng = new RNGCryptoServiceProvider();
            var randomBytes = new byte[8];
            // Each of the eight random bytes chooses one character of the result.
            rng.GetBytes(randomBytes);

            var chars = new char[8];
            for (int i = 0; i < chars.Length; i++)
                switch (i)
                {
                    // Positions 2 and 5 get a digit from '2' to '8' ('2' plus the byte mod 7). The
                    // other positions get a letter from 'a' to 'j' ('a' plus the byte mod 10).
                    // Example: byte 200 at position 0 gives 200 mod 10 = 0, which is 'a'.
                    case 2:
                    case 5:
                        chars[i] = (Char)(Convert.ToInt32('2') + randomBytes[i] % 7);
                        break;
                    default:
                        chars[i] = (Char)(Convert.ToInt32('a') + randomBytes[i] % 10);
                        break;
                }

            return new String(chars);
        }

        /// <summary>
        /// Check password on all requirements.
        /// </summary>
        /// <param name="newPassword">New password.</param>
        /// <param name="minimumNumberOfAlphaCharacters">Minimum number of alphabet characters.</param>
        /// <param name="minimumNumberOfNumericCharacters">Minimum number of numeric characters.</param>
        /// <param name="minimumNumberOfCharacters">Minimum number of characters.</param>
        /// <returns>True if password correspond to all requirements at the same time,otherwise-false.</returns>
        public static bool CheckPasswordRequirements(string newPassword, NullableInt32 minimumNumberOfAlphaCharacters, NullableInt32 minimumNumberOfNumericCharacters, NullableInt32 minimumNumberOfCharacters)
        {
            // Processes enforcing minimum number of characters
            if ((minimumNumberOfCharacters.HasValue) && (newPassword.Length < minimumNumberOfCharacters.Value))
                return false;

            // Processes enforcing minimum number of numeric characters
            if (minimumNumberOfNumericCharacters.HasValue)
            {
                // Char.IsDigit counts any Unicode decimal digit, not only 0 to 9.
                int intNumericCount = 0;
                for (int intCharacter = 0; intCharacter < newPassword.Length; intCharacter++)
                    if (Char.IsDigit(newPassword, intCharacter)) intNumericCount++;
                if (intNumericCount < minimumNumberOfNumericCharacters.Value) return false;
            }

            // Processes enforcing minimum number of alpha characters
            if (minimumNumberOfAlphaCharacters.HasValue)
            {
                // Char.IsLetter accepts letters of any script, so non-Latin letters also count
                // toward the minimum.
                int intAlphaCount = 0;
                for (int intCharacter = 0; intCharacter < newPassword.Length; intCharacter++)
                    if (Char.IsLetter(newPassword, intCharacter)) intAlphaCount++;
                if (intAlphaCount < minimumNumberOfAlphaCharacters.Value) return false;
            }

            // A rule whose minimum has no value is skipped, so with no minimums set every password
            // passes.
            return true;
        }

        /// <summary>
        /// Check if new password is actually a new one.
        /// </summary>
        /// <param name="newPassword">New password.</param>
        /// <param name="oldPassword">Old password.</param>
        /// <returns>True if new password is actually new one,otherwise-false.</returns>
        public static bool CheckPasswordIsActuallyNew(string newPassword, string oldPassword)
        {
            if (newPassword == null)
                throw new ArgumentNullException("New password can't be null.");
                      if (oldPassword == null)
                throw new ArgumentNullException("Old password can't be null.");
            // Both strings are lowercased with the current culture before comparing, so passwords
            // that differ only in case count as the same. For example, 'Secret1' against 'sECRET1'
            // returns false.
            return string.Compare(newPassword.ToLower(), oldPassword.ToLower()) != 0;
        }
    }
}

namespace QUAREVIA.Framework.Core.Utility.PendingCalls
{
    using System;
    using System.Collections.Generic;
    using System.Timers;
    using QUAREVIA.Framework.Domain.DataContract.Communication;
    using QUAREVIAEpoch = QUAREVIA.Framework.Domain.DataContract.QUAREVIAEpoch;

    /// <summary>
    /// Tracks one outstanding request object together with its timeout, its timeout callback and
    /// the time it was started.
    /// </summary>
    public class PendingCall
    {
        /// <summary>
        /// A zero timeout means no expiry, and IsTimeoutExpired never reports such a call.
        /// </summary>
        public static readonly TimeSpan INFINITE_TIMEOUT = TimeSpan.Zero;
        private readonly IIdentifiable _pendingObject;
        private TimeSpan _timeout;
        private readonly EventHandler<ServerTimeoutEventArgs> _timeoutCallback;
        /// <summary>
        /// EARLIEST_TIME marks a call that has not been started.
        /// </summary>
        private DateTime _timeStarted = QUAREVIAEpoch.EARLIEST_TIME;

        public PendingCall(IIdentifiable pendingObject, TimeSpan timeout, EventHandler<ServerTimeoutEventArgs> timeoutCallback)
        {
            if (pendingObject == null)
                throw new ArgumentNullException("pendingObject");

            _pendingObject = pendingObject;
            _timeout = timeout;
            _timeoutCallback = timeoutCallback;
        }

        public IIdentifiable PendingObject
        {
            get { return _pendingObject; }
        }

        public TimeSpan Timeout
        {
            get { return _timeout; }
            // The timeout can change after Start, and each check uses the current value.
            set { _timeout = value; }
        }

        public EventHandler<ServerTimeoutEventArgs> TimeoutCallback
        {
            get { return _timeoutCallback; }
        }

        /// <summary>
        /// Reports expiry only after Start and only for a non-zero timeout. Started at t with a
        /// 5-second timeout, the call reports expired from t + 5 s onward.
        /// </summary>
        public bool IsTimeoutExpired(DateTime utcNow)
        {
            return _timeStarted != QUAREVIAEpoch.EARLIEST_TIME
                   && _timeout != INFINITE_TIMEOUT
                   && utcNow - _timeStarted >= _timeout;
        }

        public void Start(DateTime utcNow)
        {
            _timeStarted = utcNow;
        }
    }

    /// <summary>
    /// Holds pending calls keyed by their object's key under one lock. A one-shot timer polls them
    /// and runs only while something is pending.
    /// </summary>
    public class PendingCallStorage
    {
        private readonly IDictionary<Object, PendingCall> _pendingCalls = new Dictionary<Object, PendingCall>();
        private readonly System.Timers.Timer _pendingCallsTimer;
        private readonly Object _syncRoot = new Object();

        public PendingCallStorage(int pollIntervalMilliseconds)
        {
            _pendingCallsTimer = new System.Timers.Timer(pollIntervalMilliseconds);
            _pendingCallsTimer.Elapsed += pendingCallsTimerElapsed;
            // With AutoReset off, each tick fires once and the handler restarts the timer, so
            // ticks never overlap.
            _pendingCallsTimer.AutoReset = false;
        }

        /// <summary>
        /// Adds and starts the <see cref="pendingItem"/> if not pending.
        /// </summary>
        /// <param name="pendingItem">The <see cref="pendingItem"/> to add.</param>
        /// <returns>The current number of pending items.</returns>
        public Int32 Add(PendingCall pendingItem)
        {
            if (pendingItem == null)
                throw new ArgumentNullException("pendingItem");

            lock (_syncRoot)
            {
                var key = pendingItem.PendingObject.GetKey();
                // A duplicate key throws instead of replacing the call already waiting.
                if (_pendingCalls.ContainsKey(key))
                    throw new ArgumentException("There is already a pending item with a key=" + key);

                // The call's clock starts when it is stored, not when it was built.
                pendingItem.Start(TimeUtilities.LocalSystemUtcTime);
                _pendingCalls[key] = pendingItem;

                Log.Debug("New pending item added. Type={0}, Key='{1}', Timeout={2}, Request={3}",
                          pendingItem.PendingObject.GetType().Name, key, pendingItem.Timeout, pendingItem.PendingObject);

                // Only the first item starts the timer; items added later are picked up by the
                // polling already under way.
                if (_pendingCalls.Count == 1)
                    _pendingCallsTimer.Start();

                return _pendingCalls.Count;
            }
        }

        /// <summary>
        /// Fetches and removes the pending item with the key of the given <see cref="identifiable"/>.
        /// </summary>
        /// <param name="identifiable">The pending item.</param>
        /// <returns><see langword="null"/> if the item doesn't exist.</returns>
        public PendingCall Remove(IIdentifiable identifiable)
        {
            lock (_syncRoot)
            {
                var key = identifiable.GetKey();
                if (!_pendingCalls.ContainsKey(key))
                    return null;

                var pendingItem = _pendingCalls[key];
                _pendingCalls.Remove(key);

                Log.Debug("Pending item removed: Type={0}; Key='{1}'.", pendingItem.PendingObject.GetType().Name, key);

                // Removing the last item stops the timer, and the next Add starts it again.
                if (_pendingCalls.Count == 0)
                    _pendingCallsTimer.Stop();

                return pendingItem;
            }
        }

        /// <summary>
        /// Retrieves all pending items and removes them from storage.
        /// </summary>
        /// <returns>A list of all pending items.</returns>
        public IList<PendingCall> FetchAll()
        {
            lock (_syncRoot)
            {
                var itemsArray = new PendingCall[_pendingCalls.Count];
                _pendingCalls.Values.CopyTo(itemsArray, 0);

                // FetchAll and Clear leave the timer running. Its next tick finds nothing, so it
                // does not restart.
                _pendingCalls.Clear();

                return itemsArray;
            }
        }

        /// <summary>
        /// Clears the storage.
        /// </summary>
        public void Clear()
        {
            lock (_syncRoot)
            {
                _pendingCalls.Clear();
            }
        }

        private void pendingCallsTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                IList<PendingCall> timedOut = new List<PendingCall>();

                lock (_syncRoot)
                {
                    var keys = new List<Object>(_pendingCalls.Keys); // Copy because modifying while iterating not allowed
                    foreach (var key in keys)
                    {
                        var pendingItem = _pendingCalls[key];
                        // Each item is checked against a fresh clock reading.
                        if (!pendingItem.IsTimeoutExpired(TimeUtilities.LocalSystemUtcTime))
                            continue;

                        Log.Info("Pending item timed out: Type={0}; Key='{1}'.", pendingItem.PendingObject.GetType().FullName, key);

                        _pendingCalls.Remove(key);
                        timedOut.Add(pendingItem); // Collect callbacks to "fire" them outside the lock
                    }
                }

                // Fire callbacks outside the lock
                foreach (var pendingItem in timedOut)
                    EventsHelper.FireAsync(pendingItem.TimeoutCallback, this, new ServerTimeoutEventArgs(pendingItem));
            }
            finally
            {
                // The finally block restarts polling, as long as items remain, even if logging or
                // firing a callback threw.
                lock (_syncRoot)
                {
                    if (_pendingCalls.Count > 0)
                        _pendingCallsTimer.Start(); // Restart only when there are still pending items left
                }
            }
        }
    }

    /// <summary>
    /// Hands the timed-out call, already removed from storage, to the timeout callback.
    /// </summary>
    public class ServerTimeoutEventArgs : EventArgs
    {
        public readonly PendingCall PendingCall;

        public ServerTimeoutEventArgs(PendingCall pendingCall)
        {
            PendingCall = pendingCall;
        }
    }
}

namespace QUAREVIA.Framework.Core.Utility
{
    using System;
    using System.Collections.Generic;
    using QUAREVIA.Framework.Domain.DataContract;
    using ThreadPool;

    /// <summary>
    /// Wraps a SmartThreadPool that has a fixed idle timeout of 6000 ms, and offers a stop that
    /// takes effect once.
    /// </summary>
    public class QueueWorker
    {
        private const Int32 DEFAULT_TIMEOUT = 6000;

        private SmartThreadPool _threadPool;
        private bool _isStopped = false;

        public Int32 WorkerCount
        {
            // Reports the number of queued items that no thread has picked up yet, not the number
            // of threads.
            get { return _threadPool.WaitingCallbacks; }
        }

        public QueueWorker(string poolName, int maxThreads, int minThreads)
        {
            _threadPool = new SmartThreadPool(poolName, DEFAULT_TIMEOUT, maxThreads, minThreads);
        }

        public void EnqueueWorkItem(WorkItemCallback wic, object processable)
        {
            _threadPool.QueueWorkItem(wic, processable);
        }

        public void Stop(bool forceAbort, TimeSpan timeout)
        {
            // _isStopped makes every Stop after the first do nothing.
            if (!_isStopped)
            {
                // Shutdown waits for the threads, then Dispose sets the shutdown flag again. The
                // pool is then dropped, so this worker cannot take new work.
                _threadPool.Shutdown(forceAbort, timeout);
                _threadPool.Dispose();
                _threadPool = null;
                _isStopped = true;
            }
        }
    }

    /// <summary>
    /// A fixed-size ring buffer exposed as a list whose index 0 is the newest item. Once the buffer
    /// is full, each Add overwrites the oldest item. _newestItem is the array slot of index 0, and
    /// it starts at _length to mean empty.
    /// </summary>
    public class RevolverCache<T> : IList<T>
    {
        public RevolverCache(int length)
        {
            _length = length;
            _newestItem = _length;
            _internalCache = new T[length];
        }

        private T[] _internalCache;
        private int _count;
        private int _length;
        private int _newestItem;

        private int getRealIndex(int index)
        {
            // Maps a list index to an array slot by offsetting from the newest slot and wrapping
            // once. With length 3 and newest slot 2, index 1 maps to slot 0.
            int realIndex = _newestItem + index;
            return (realIndex >= _length) ? realIndex - _length : realIndex;
        }

        private void checkIndex(int index)
        {
            // Valid indexes run from 0 to Count - 1.
            if ((index >= _count) || (index < 0))
                throw new ArgumentOutOfRangeException("index", string.Format("Requested index {0} is out of range in RevolverCache, it contains only {1} items.", index, _count));
        }

        /// <summary>
        /// setData and getData are the only overridable slot access. Insert and RemoveAt move slot
        /// contents directly, so overrides see only the item written or read by index.
        /// </summary>
        protected virtual void setData(int index, T data)
        {
            _internalCache[getRealIndex(index)] = data;
        }

        protected virtual T getData(int index)
        {
            return _internalCache[getRealIndex(index)];
        }

        #region IList<T> Members

        public int IndexOf(T item)
        {
            throw new NotImplementedException();
        }

        public void Insert(int index, T item)
        {
            if ((index > _count) || (index < 0))
                throw new ArgumentOutOfRangeException("index", string.Format("Requested index {0} is out of range in RevolverCache, it contains only {1} items.", index, _count));

            // A full cache keeps its count, so an insert pushes the oldest item off the end.
            if (_count != _length)
                _count++;
            if (index < _count - 1)
            {
                // The slot about to fall off the end is saved and moved into the insertion
                // position after the shift, so no two slots hold the same object, and
                // AssigningRevolverCache then assigns into a slot of its own. Example: with [X, Y]
                // in length 3, Insert(1, Z) moves Y to index 2 and the spare slot to index 1. Z is
                // then written there, giving [X, Z, Y].
                T tmpData = _internalCache[getRealIndex(_count - 1)];
                for (int i = _count - 1; i > index; i--)
                    _internalCache[getRealIndex(i)] = _internalCache[getRealIndex(i - 1)];
                _internalCache[getRealIndex(index)] = tmpData;
            }

            setData(index, item);
        }

        public void RemoveAt(int index)
        {
            checkIndex(index);

            // The removed slot's object is rotated to the end instead of being discarded, so it
            // stays in the array for reuse.
            T tmpData = _internalCache[getRealIndex(index)];
            for (int i = index; i < _count - 1; i++)
                _internalCache[getRealIndex(i)] = _internalCache[getRealIndex(i + 1)];
            _internalCache[getRealIndex(_count - 1)] = tmpData;

            _count--;
        }

        public virtual T this[int index]
        {
            get
            {
                checkIndex(index);
                return getData(index);
            }
            set
            {
                checkIndex(index);
                setData(index, value);
            }
        }

        #endregion

        #region ICollection<T> Members

        public void Add(T item)
        {
            if (_count < _length)
                _count++;

            // Stepping the newest slot back by one, and wrapping to the end, makes room at index
            // 0. Example with length 3 from empty: A goes to slot 2, B to slot 1 and C to slot 0.
            // D then wraps to slot 2 and overwrites A, so the list reads D, C, B.
            _newestItem = (_newestItem > 0) ? _newestItem - 1 : _length - 1;

            setData(0, item);
        }

        public void Clear()
        {
            // Clear resets the counters only, and the array still references the old items.
            _count = 0;
            _newestItem = _length;
        }

        public int Count
        {
            get { return _count; }
        }

        public bool Contains(T item)
        {
            throw new NotImplementedException();
        }

        public bool Remove(T item)
        {
            throw new NotImplementedException();
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void CopyTo(T[] array, int index)
        {
            throw new NotImplementedException();
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates newest first through getData, so overrides apply to each item.
            for (int i = 0; i < _count; i++)
                yield return getData(i);
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// Stores private copies: values are cloned on the way in and out, so callers never hold a
    /// reference to an object inside the cache. T must implement ICloneable, and objects already in
    /// a slot must implement IAssignable.
    /// </summary>
    public class AssigningRevolverCache<T> : RevolverCache<T>
    {
        public AssigningRevolverCache(int length) : base(length)
        {
        }

        protected override void setData(int index, T data)
        {
            // A slot that already holds an object is updated in place through Assign, reusing that
            // instance. An empty slot receives a clone of the data.
            T originalData = base.getData(index);

            if (originalData != null)
                (originalData as IAssignable).Assign(data);
            else
                base.setData(index, (T)(data as ICloneable).Clone());
        }

        protected override T getData(int index)
        {
            // Every read returns a new clone, so changing the returned object does not change the
            // cache.
            return (T)(base.getData(index) as ICloneable).Clone();
        }
    }

    /// <summary>
    /// Allows user to sequentially iterate through jointly, but respectively sorted, collections.
    /// 
    /// Usage example:
    /// <![CDATA[foreach (int input in new SequentialWalker<int>(new List<IList<int>>() { new List<int>() { 1, 2, 3 }, new List<int>() { 2, 3, 4 }, new List<int>() { 3, 5, 6 } }))]]>
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SequentialWalker<T> : IEnumerable<T> where T : IComparable
    {
        #region Private properties

        /// <summary>
        /// The lists are read lazily during enumeration. Each must already be sorted in the
        /// walker's direction for the output to come out ordered.
        /// </summary>
        private readonly ICollection<IList<T>> _inputCollections;

        private bool _isAscending;

        #endregion

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="SequentialWalker{T}"/> class.
        /// </summary>
        /// <param name="inputCollections">The input collections.</param>
        public SequentialWalker(ICollection<IList<T>> inputCollections)
            : this(inputCollections, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SequentialWalker{T}"/> class.
        /// </summary>
        /// <param name="inputCollections">The input collections.</param>
        /// <param name="isAscending">If set to <c>true</c> sorts data in ascending order, otherwise - in descending order.</param>
        public SequentialWalker(ICollection<IList<T>> inputCollections, bool isAscending)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(inputCollections, "inputCollections");

            this._inputCollections = inputCollections;

            this._isAscending = isAscending;
        }

        #endregion

        #region IEnumerable<T> Members

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<T> GetEnumerator()
        {
            // Merges the lists k-way. orderedIterators holds one iterator per unfinished list,
            // sorted by current value. The head's values are yielded until they pass the next
            // iterator's current value.
            var orderedIterators = new List<IEnumerator<T>>();

            foreach (var list in _inputCollections)
            {
                // Null and empty lists are skipped.
                if (list != null && list.Count > 0)
                {
                    var iterator = list.GetEnumerator();
                    if (iterator.MoveNext())
                        addListIterator(orderedIterators, iterator);
                }
            }

            while (orderedIterators.Count > 0)
            {
                var iterator = orderedIterators[0];
                var consequentIterator = orderedIterators.Count > 1 ? orderedIterators[1] : null;

                var iteratorIsOver = false;
                // Ties stay with the head: in ascending order it keeps yielding while its value is
                // less than or equal to the next one. Example: {1,2,3}, {2,3,4} and {3,5,6} yield
                // 1, 2, 2, 3, 3, 3, 4, 5, 6.
                while (!iteratorIsOver && (consequentIterator == null || (!_isAscending && iterator.Current.CompareTo(consequentIterator.Current) >= 0) || (_isAscending && iterator.Current.CompareTo(consequentIterator.Current) <= 0)))
                {
                    yield return iterator.Current;

                    iteratorIsOver = !iterator.MoveNext();
                }

                // The head is removed and, if it still has values, reinserted according to its new
                // current value.
                orderedIterators.RemoveAt(0);
                if (!iteratorIsOver)
                    addListIterator(orderedIterators, iterator);
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Private helpers.

        private void addListIterator(IList<IEnumerator<T>> orderedIterators, IEnumerator<T> info)
        {
            int i = 0;
            // Skips iterators whose current value sorts strictly before the new one. On a tie, the
            // new iterator therefore goes in front of existing ones with the same value.
            while (i < orderedIterators.Count && ((!_isAscending && info.Current.CompareTo(orderedIterators[i].Current) < 0) || (_isAscending && info.Current.CompareTo(orderedIterators[i].Current) > 0)))
                i++;
            orderedIterators.Insert(i, info);
        }

        #endregion
    }
}
namespace QUAREVIA.Framework.Core.Utility.Shell
{
    using System;
    using System.Threading;
    using System.Runtime.InteropServices;
    using Microsoft.Win32.SafeHandles;
    using System.Runtime.ConstrainedExecution;
    using System.Security.Permissions;
    using System.Diagnostics;

    /// <summary>
    /// A WaitHandle on a process that owns its own duplicate of the process handle. Waiting on it
    /// returns when the process ends, and the caller's handle can be closed independently.
    /// </summary>
    class ProcessWaitHandle : WaitHandle
    {
        internal ProcessWaitHandle(SafeHandle processHandle)
        {
            SafeWaitHandle tmp;
            // DUPLICATE_SAME_ACCESS gives the copy the same rights as the original, and the
            // current process is both source and target.
            if (!NativeMethods.DuplicateHandle(
                new HandleRef(this, NativeMethods.GetCurrentProcess()),
                processHandle,
                new HandleRef(this, NativeMethods.GetCurrentProcess()),
                out tmp,
                0,
                false,
                NativeMethods.DUPLICATE_SAME_ACCESS
                ))
            {
                // A failed duplicate turns the last Win32 error into an exception, so no wait
                // handle is built around an invalid copy.
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }
            this.SafeWaitHandle = tmp;
        }

    }
}
namespace QUAREVIA.Framework.Core.Utility.SafeHandles
{
    using System;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Owns memory from the Windows local heap and frees it with LocalFree on release. Zero and -1
    /// count as invalid, so those values are never freed.
    /// </summary>
    [SuppressUnmanagedCodeSecurity, HostProtection(MayLeakOnAbort = true)]
    public sealed class SafeLocalMemHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        internal SafeLocalMemHandle() : base(true) { }

        [DllImport("kernel32.dll"), ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
        private static extern IntPtr LocalFree(IntPtr hMem);

        /// <summary>
        /// With ownsHandle false, the pointer is wrapped without being freed on release.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal SafeLocalMemHandle(IntPtr existingHandle, bool ownsHandle) : base(ownsHandle) { SetHandle(existingHandle); }

        protected override bool ReleaseHandle()
        {
            // LocalFree returns zero on success, which is reported as a successful release.
            return LocalFree(handle) == IntPtr.Zero;
        }
    }
}
namespace QUAREVIA.Framework.Core.Utility.SafeHandles
{
    using System;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;
    using Microsoft.Win32.SafeHandles;

    [SuppressUnmanagedCodeSecurity, HostProtection(MayLeakOnAbort = true)]
    public sealed class SafeProcessHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        internal SafeProcessHandle() : base(true) { }

        /// <summary>
        /// Wraps zero, which the base class treats as invalid, so disposing this instance never
        /// calls CloseHandle.
        /// </summary>
        internal static SafeProcessHandle InvalidHandle = new SafeProcessHandle(System.IntPtr.Zero);

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal SafeProcessHandle(IntPtr handle)
            : base(true)
        {
            SetHandle(handle);
        }

        internal void InitialSetHandle(IntPtr h)
        {
            // Writes the handle field directly, unlike the constructor, which goes through
            // SetHandle.
            handle = h;
        }

        protected override bool ReleaseHandle()
        {
            // The bool result of CloseHandle becomes the release result.
            return SafeNativeMethods.CloseHandle(handle);
        }
    }
}
namespace QUAREVIA.Framework.Core.Utility.SafeHandles
{
    using System;
    using System.Diagnostics;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;
    using Microsoft.Win32.SafeHandles;

    /// <summary>
    /// Owns a thread handle and closes it on release. InitialSetHandle stores a raw handle after
    /// construction.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    sealed class SafeThreadHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        internal SafeThreadHandle() : base(true) { }

        internal void InitialSetHandle(IntPtr h)
        {
            SetHandle(h);
        }

        protected override bool ReleaseHandle()
        {
            return SafeNativeMethods.CloseHandle(handle);
        }
    }
}
namespace QUAREVIA.Framework.Core.Utility.Shell
{
    using System.Diagnostics;
    using System.IO;

    /// <summary>
    /// Implements the strategy by passing every member straight to one Process object created with
    /// the strategy.
    /// </summary>
    class StandardProcessStrategy : ProcessStrategyBase
    {
        readonly Process _process = new Process();

        public StandardProcessStrategy()
        {
        }

        ///<inheritdoc/>
        public override int Id
        {
            get { return _process.Id; }
        }

        ///<inheritdoc/>
        public override bool HasExited
        {
            get { return _process.HasExited; }
        }

        ///<inheritdoc/>
        public override int ExitCode
        {
            get { return _process.ExitCode; }
        }

        ///<inheritdoc/>
        public override StreamReader StandardOutput
        {
            // Process throws unless RedirectStandardOutput was set in StartInfo before Start;
            // StandardError likewise needs RedirectStandardError.
            get { return _process.StandardOutput; }
        }

        ///<inheritdoc/>
        public override StreamReader StandardError
        {
            get { return _process.StandardError; }
        }

        ///<inheritdoc/>
        public override ProcessStartInfo StartInfo
        {
            get { return _process.StartInfo; }
            // StartInfo must be set before Start for its settings to apply.
            set { _process.StartInfo = value; }
        }

        ///<inheritdoc/>
        public override bool Start()
        {
            return _process.Start();
        }

        ///<inheritdoc/>
        public override bool WaitForExit(int timeout)
        {
            // The timeout is in milliseconds, and false means the process was still running when
            // it ran out.
            return _process.WaitForExit(timeout);
        }
    }
}
namespace QUAREVIA.Framework.Core.Utility
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml;

    /// <summary>
	/// Represents writer w/o/ <?xml version="1.0" ?> header.
	/// Used for serializing AppData for config file,for example.
	/// </summary>
	public class SimpleXmlWriter : XmlTextWriter
	{
		public SimpleXmlWriter(System.IO.TextWriter w) : base(w){}

		/// <summary>
		/// Overrided to suppress <xml ?> header.
		/// </summary>
		public override void WriteStartDocument()
		{
			// Writing nothing leaves the output without an XML declaration, even when a caller
			// asks for one.
			return;
		}

		/// <summary>
		/// Overrided to prevent ns generation.
		/// </summary>
		public override string LookupPrefix(string ns)
		{
			// Every call answers with the empty string, so any caller asking for a namespace's
			// prefix is told to use none.
			return String.Empty;
		}
	}

    /// <summary>
    /// A BindingList that implements sorting logic
    /// </summary>
    /// <example>
    /// SortableBindingList&lt;DataType&gt; bindingList = new SortableBindingList&lt;DataType&gt;(dataList);
    /// dataGridView1.DataSource = bindingList;
    /// </example>
    public class SortableBindingList<T> : BindingList<T>
    {
        /// <summary>
        /// Sort state reported to bound controls through the Core overrides below.
        /// </summary>
        private PropertyDescriptor _sortProperty;
        private ListSortDirection _sortDirection;
        private bool _isSorted;

        public SortableBindingList()
        {
        }

        public SortableBindingList(IList<T> list)
            : base(list)
        {
        }

        public void Sort()
        {
            // Sorting works only when the underlying list is a List<T>; otherwise the call returns
            // and nothing changes. The list-taking constructor wraps the given list, so sorting
            // then reorders the caller's list too.
            List<T> items = this.Items as List<T>;
            if (items == null)
                return;

            // Uses T's default comparer, so T must be comparable or List.Sort throws.
            items.Sort();
            _isSorted = true;
            // A Reset notification makes bound controls reload the whole list after the reorder.
            this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        public void Sort(Comparison<T> comparision)
        {
            List<T> items = this.Items as List<T>;
            if (items == null)
                return;

            items.Sort(comparision);
            _isSorted = true;
            this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        public void Sort(IComparer<T> comparer)
        {
            List<T> items = this.Items as List<T>;
            if (items == null)
                return;

            items.Sort(comparer);
            _isSorted = true;
            this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        public void Sort(int index, int count, IComparer<T> comparer)
        {
            List<T> items = this.Items as List<T>;
            if (items == null)
                return;

            items.Sort(index, count, comparer);
            _isSorted = true;
            this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        public void AddRange(IEnumerable<T> collection)
        {
            List<T> items = this.Items as List<T>;
            if (items == null)
                return;

            // Adding straight to the inner list skips the per-item events, so a single Reset is
            // raised instead. The list is marked unsorted because the new items are appended
            // unsorted.
            items.AddRange(collection);
            _isSorted = false;
            this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        #region BindingList methods

        protected override PropertyDescriptor SortPropertyCore
        {
            get { return _sortProperty; }
        }

        protected override ListSortDirection SortDirectionCore
        {
            get { return _sortDirection; }
        }

        protected override bool IsSortedCore
        {
            get { return _isSorted; }
        }

        protected override bool SupportsSortingCore
        {
            get { return true; }
        }

        #endregion

        #region BindingList Abstract methods

        /// <summary>
        /// Called by data binding to sort by a property. It stores the property and direction,
        /// sorts with PropertyComparer, then raises Reset.
        /// </summary>
        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            List<T> items = this.Items as List<T>;
            if (items == null)
                return;

            _sortProperty = prop;
            _sortDirection = direction;

            PropertyComparer<T> pc = new PropertyComparer<T>(_sortProperty, _sortDirection);
            items.Sort(pc);
            _isSorted = true;
            this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        #endregion

        private class PropertyComparer<Tparam> : IComparer<Tparam>
        {
            private PropertyDescriptor _propertyDescriptor;
            private ListSortDirection _sortDirection;

            public PropertyComparer(PropertyDescriptor property, ListSortDirection direction)
            {
                if (property == null)
                    throw new ArgumentNullException("property");

                // Rejects a direction value that is not defined in the enum.
                if (!Enum.IsDefined(typeof(ListSortDirection), direction))
                    throw new InvalidEnumArgumentException("direction", (int)direction, typeof(ListSortDirection));
                
                _propertyDescriptor = property;
                _sortDirection = direction;
            }

            public int Compare(Tparam x, Tparam y)
            {
                object xValue = getPropertyValue(x, _propertyDescriptor.Name);
                object yValue = getPropertyValue(y, _propertyDescriptor.Name);

                if (_sortDirection == ListSortDirection.Ascending)
                    return compareAscending(xValue, yValue);
                else
                    return compareDescending(xValue, yValue);
            }

            private object getPropertyValue(Tparam value, string property)
            {
                // Looks the property up by name on each item's runtime type, so derived item types
                // that have the same property name sort too.
                Type valueType = value.GetType();
                System.Reflection.PropertyInfo propertyInfo = valueType.GetProperty(property);
                return propertyInfo.GetValue(value, null);
            }

            private int compareAscending(object x, object y)
            {
                // In ascending order, nulls sort before any value.
                if (x == null && y == null)
                    return 0;

                if (x == null && y != null)
                    return -1;

                if (x != null && y == null)
                    return 1;

                // IComparable values compare directly. Otherwise, equal values give 0 and unequal
                // ones fall back to comparing their ToString text; for example, objects printing
                // 'B' and 'A' give a positive result.
                if (x is IComparable)
                    return ((IComparable)x).CompareTo(y);

                if (x.Equals(y))
                    return 0;

                return x.ToString().CompareTo(y.ToString());
            }

            private int compareDescending(object x, object y)
            {
                // Descending negates the ascending result, which also moves nulls to the end.
                return -compareAscending(x, y);
            }
        }
    }
}

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace QUAREVIA.Trader.Core.MemoryMapping
{
    /// <summary>
    /// Provides implementation of writing binary data from/into data structures into <see cref="MemoryStream"/>. 
    /// This is an alternative to using unsafe code and pointers. 
    /// Initial buffer could have a size of some specific structure, in case if no size specified - buffer size will be 100 bytes by default,
    /// the memory stream is expanded automatically unless the instance is bound to a given buffer. 
    /// </summary>
    public sealed class MemoryBinaryWriter : BinaryWriter
    {
        /// <summary>
        /// Used when no size, or a size of zero or less, is given.
        /// </summary>
        private const int DEFAULT_BUFFER_SIZE = 100;

        private MemoryStream _memoryStream;
        private bool _expandable;

        /// <summary>
        /// Creates new instance with buffer sized for 100 bytes, expandable automatically
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
                Justification = "Made sure we are passing non-negative value")]
        public MemoryBinaryWriter() : this(DEFAULT_BUFFER_SIZE) { }

        /// <summary>
        /// Initialize the instance with specified data s ize.
        /// Buffer is expandable.
        /// </summary>
        /// <param name="size">The required data size</param>
        public MemoryBinaryWriter(Int32 size) : 
            base(new MemoryStream(verifySizeForArray(size)))
        {
            // Grows on demand through CanWrite.
            initialize(expandable: true);
        }

        /// <summary>
        /// Initialize the instance binding to the specified buffer
        /// </summary>
        /// <param name="buffer">The initial buffer</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public MemoryBinaryWriter(Byte[] buffer) :
            base(new MemoryStream(ensureArgumentNotNull(buffer, "buffer"), 0, ensureArgumentNotNull(buffer, "buffer").Length, true, true))
        {
            // Bound to the caller's array, which is writable but cannot grow, and publicly visible
            // so GetBuffer works. The argument is checked inside the base call because the base
            // constructor runs before this body.
            initialize(expandable: false);
        }

        /// <summary>
        /// Gets the underlying <see cref="MemoryStream"/> for binding to the structure
        /// </summary>
        public MemoryStream MemoryStream
        {
            get
            {
                _memoryStream.Flush();
                return _memoryStream;
            }
        }

        /// <summary>
        /// Checks possibility to write the specified number of bytes.
        /// For expandable instances does expansion the underlying stream
        /// </summary>
        /// <param name="size">The required size</param>
        /// <returns>True if the specified size could be written</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
                Justification = "Made sure we are passing non-negative value")]
        public Boolean CanWrite(Int32 size)
        {
            // A negative size is reported as unwritable rather than thrown.
            if (size < 0)
                return false;

            // A bound buffer cannot grow, so only the space left before Capacity counts.
            if (!_expandable)
                return ((_memoryStream.Capacity - _memoryStream.Position) >= size);

            var newSize = (Int32)(_memoryStream.Position + size);
            if (newSize > Int32.MaxValue)
                return false;

            // Capacity grows to exactly the size needed, so CanWrite has a side effect. For
            // example, Position 90 plus 20 bytes on a 100-byte stream gives Capacity 110.
            if (newSize > _memoryStream.Capacity)
                _memoryStream.Capacity = newSize;

            return true;
        }

        /// <summary>
        /// Writes structure into memory stream and moves the position forward
        /// </summary>
        /// <typeparam name="T">The structure type to write</typeparam>
        /// <param name="structure"> structure object</param>
        public void WriteStructure<T>(T structure) where T : struct, IStructureSerializer
        {
            // Room for StructureSize bytes is ensured before Serialize runs. A bound buffer
            // without that room throws here instead.
            if (!CanWrite(structure.StructureSize))
                throw new InternalBufferOverflowException(String.Format("Can not write {0} bytes", structure.StructureSize));

            structure.Serialize(_memoryStream);
        }

        /// <summary>
        /// Adds the specified number of bytes to the current stream position
        /// </summary>
        /// <param name="addToCurrent">The number of bytes to move the position forward from its current position</param>
        public void MoveForward(Int64 addToCurrent)
        {
            // The position may move past the written data, and a later write fills the gap with
            // zeros. A negative result throws ArgumentOutOfRangeException.
            _memoryStream.Position += addToCurrent;
        }

        /// <remarks>
        /// Does not guarantee byte by byte copy from left to right.
        /// </remarks>
        [SuppressMessage("Microsoft.Reliability", "CA2020:FixCastOrConversionToAvoidPossibilityOfDataLossOrOverflow")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "2", Justification = "We never do this and never should as it really kills performance")]
        [CLSCompliant(false)]
        public static unsafe void MemoryCopy(byte* source, MemoryStream destination, Int32 size)
        {
            // Copies one byte at a time through the stream, and a size of zero or less copies
            // nothing. The caller must make sure source holds size bytes.
            for (Int32 i = 0; i < size; i++)
                destination.WriteByte(*source++);
        }

        private void initialize(bool expandable)
        {
            // The cast always succeeds, since every constructor passes a MemoryStream to the base.
            _memoryStream = (MemoryStream) BaseStream;
            _expandable = expandable;
        }

        private static Int32 verifySizeForArray(Int32 size)
        {
            // Zero or negative sizes fall back to DEFAULT_BUFFER_SIZE instead of failing.
            if (size > 0)
                return size;

            return DEFAULT_BUFFER_SIZE;
        }

        private static T ensureArgumentNotNull<T>(T argument, string argumentName) where T : class
        {
            if (argument == null)
                throw new ArgumentNullException(argumentName);

            return argument;
        }
    }
}

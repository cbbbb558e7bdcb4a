using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace QUAREVIA.Trader.Core.MemoryMapping
{
    /// <summary>
    /// Provides implementation of reading binary data into data structures from <see cref="MemoryStream"/>. 
    /// This is an alternative to using unsafe code and pointers. 
    /// Initial buffer must have a size of required data structure.
    /// </summary>
    public sealed class MemoryBinaryReader : BinaryReader
    {
        private readonly MemoryStream _castedRefStream;
        private readonly Stack<Int64>  _positionStack;

        /// <summary>
        /// Initialize the reader with specified byte array stream.
        /// </summary>
        /// <param name="rawDataArray">Contains the read buffer</param>
        public MemoryBinaryReader(Byte[] rawDataArray) :
            base(new MemoryStream(rawDataArray, 0, rawDataArray.Length, false, true))
        {
            // The stream is read-only but publicly visible, so MapStructure can reach the array
            // through GetBuffer.
            _castedRefStream = BaseStream as MemoryStream;
            _positionStack = new Stack<Int64>(1);
        }

        /// <summary>
        /// Gets the underlying <see cref="MemoryStream"/> for binding to the structure
        /// </summary>
        public MemoryStream MemoryStream
        {
            get { return _castedRefStream; }
        }

        /// <summary>
        /// Stores current position
        /// </summary>
        public void PushPosition()
        {
            _positionStack.Push(_castedRefStream.Position);
        }

        /// <summary>
        /// Restores position from the stack
        /// </summary>
        public void PopPosition()
        {
            // Popping with nothing pushed leaves the position unchanged.
            if (_positionStack.Count > 0)
                _castedRefStream.Position = _positionStack.Pop();
        }

        /// <summary>
        /// Adds the specified number of bytes to the current stream position
        /// </summary>
        /// <param name="addToCurrent">The number of bytes to move the position forward from its current position</param>
        public void MoveForward(Int64 addToCurrent)
        {
            // Moving past Length is allowed; CanRead then reports false.
            _castedRefStream.Position += addToCurrent;
        }

        /// <summary>
        /// Checks possibility to read the specified number of bytes
        /// </summary>
        /// <param name="size">The required size</param>
        /// <returns>True if the specified size could be read</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
                Justification = "Made sure we are passing non-negative value")]
        public Boolean CanRead(Int32 size)
        {
            // Compares against Length, which is the end of the array.
            return ((_castedRefStream.Length - _castedRefStream.Position) >= size);
        }

        public T MapAndValidateStructure<T>()
            where T : struct, IMappableStructure, IValidatedStructure
        {
            var result = MapStructure<T>();
            // Validate sees the whole underlying array, and by now the position has already moved
            // past the structure.
            result.Validate(_castedRefStream.GetBuffer());
            return result;
        }

        /// <summary>
        /// Binds structure object to the specified position of memory map buffer,
        /// and moves the position forward
        /// </summary>
        /// <typeparam name="T">The structure type to cast</typeparam>
        /// <returns>Structure object bound to the appropriate position on the stream</returns>
        public unsafe T MapStructure<T>() where T : struct, IMappableStructure
        {
            var result = new T();
            // The position is read before the size check and before MoveForward, so it marks the
            // structure's first byte.
            var position = _castedRefStream.Position;
            if (!CanRead(result.StructureSize))
                throw new EndOfStreamException();

            // The stream was created with origin 0 over the whole array, so a stream position
            // equals an array index.
            Byte[] rawData = _castedRefStream.GetBuffer();

            // The array is pinned only while CastStructure runs.
            fixed (byte* pRawData = rawData)
            {
                Byte* requiredRealPosition = pRawData + position;
                result.CastStructure(requiredRealPosition);
            }

            MoveForward(result.StructureSize);
            return result;
        }

        public TInterface MapStructure<TInterface, TMessage2005, TMessage2013>(int version, int archiveVersion2013)
            where TMessage2005 : struct, TInterface, IMappableStructure
            where TMessage2013 : struct, TInterface, IMappableStructure
        {
            // A version equal to archiveVersion2013 already uses the 2013 layout; anything lower
            // maps the 2005 layout.
            if (version >= archiveVersion2013)
                return MapStructure<TMessage2013>();
            return MapStructure<TMessage2005>();
        }
    }
}

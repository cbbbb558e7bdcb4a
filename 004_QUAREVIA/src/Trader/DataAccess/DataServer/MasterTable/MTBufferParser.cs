using System.Collections.Generic;
using System.IO;
using QUAREVIA.Trader.Core.MemoryMapping;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Enums;
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Factories;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;
using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.DataServer.MasterTable
{
	/// <summary>
	/// Contains methods for parsing Master Table data
	/// </summary>
	internal static class MTBufferParser
	{
		/// <summary>
		/// Maximum element length
		/// </summary>
		private const int MAX_ELEMENT_LENGTH = 10000000;

		/// <summary>
		/// Facrories container
		/// </summary>
		private static readonly IDictionary<MTDataType, IMasterTableElementFactory> _factories;

		/// <summary>
		/// Initializes this class.
		/// </summary>
		static MTBufferParser()
		{
			// Capacity is the number of MTDataType values; only the three types below become
			// elements.
			_factories = new SortedList<MTDataType, IMasterTableElementFactory>(EnumHelper<MTDataType>.Size);
			
			//add factories
			_factories[MTDataType.MT_CONTRACT] = new ContractFactory();
			_factories[MTDataType.MT_COMMODITY] = new CommodityFactory();
			_factories[MTDataType.MT_OPTIONLD] = new OptionLdFactory();
		}

		/// <summary>
		/// Extracts the CRC stored in the message and compares it with the calculated one
		/// </summary>
		private static bool checkCRC(MemoryBinaryReader reader, uint length, ushort waitableCRC)
		{
			//crc is counted from start of the ascii representation
			ushort crc = Crc16.Calc(reader.MemoryStream.GetBuffer(), (uint) reader.MemoryStream.Position, length);
			// The CRC covers length bytes starting at the reader's current position in the
			// underlying buffer; the position is not moved.
			return waitableCRC == crc;
		}

		/// <summary>
		/// Parsing MTBuffer
		/// </summary>
		/// <returns>
		/// List of parsed elements
		/// </returns>
		internal static List<IMasterTableData> ParseMTData(MemoryBinaryReader reader)
		{
			//return no parsed data if only has MTBufferHeader
			if (reader.MemoryStream.Length == reader.MemoryStream.Position)
			{
				// Nothing left past the current position yields an empty list, not an error.
				return new List<IMasterTableData>();
			}

			// The buffer CRC runs from the position right after this header over header.Bytes
			// bytes.
			MTBufferHeader header = reader.MapAndValidateStructure<MTBufferHeader>();

			// CRC is counted start from ascii representation of Bytes to the end of package.
			if (!checkCRC(reader, header.Bytes, header.Crc))
			{
				throw new DataServerResponseFormatException(
					"CRC value in MTBuffer structure is wrong. Package is corrupted", reader.MemoryStream);
			}

			List<IMasterTableData> result = new List<IMasterTableData>();

			if (!reader.BaseStream.CanRead)
			{
				throw new EndOfStreamException();
			}

			for (int i = 0; i < header.Elements; i++)
			{
				// Each element is a 4-byte size, entity data and a 2-byte CRC; the next element
				// always starts size bytes after this one, however much the factory read.
				int elementSize = 0;

				//TRADE-14586
				//We need to save our position here because Master Table Private Label package contains data,
				//which doesn't map to entities is below.
				long idOfCurrentElement = reader.BaseStream.Position;
				// Pushed before the size is read so checkElementsCRC can pop back to the element
				// start.
				reader.PushPosition();
				// The size includes its own 4 bytes: size 20 leaves 16 bytes after the size field.
				elementSize = reader.ReadInt32();
				checkElementSize(reader, i, elementSize);
                checkElementsCRC(reader, i, elementSize, idOfCurrentElement);
				 
			    //attempt to deserialize element
				//rewind reader to the start of current element and try to deserialize it
				IMasterTableData deserialized = deserialize(reader);

				//if could not deserialize - skip IT. Add data to result hirarchy
				if (deserialized != null)
				{
					result.Add(deserialized);
				}

                //we use position counted before deserializing instead of reader.PopPosition() here,
                //because Master Table Private Label package contains data, which doesn not map to entities.
				// move to next element to be sure that reader has correct position
			    reader.BaseStream.Position = idOfCurrentElement + elementSize;
			}

			return result;
		}

		private static void checkElementsCRC(MemoryBinaryReader reader, int elementNumber, int elementSize, long elementPosition)
		{
			// For size 20 the CRC covers element bytes 0 to 17, size field included, and is stored
			// in bytes 18 and 19.
			uint lengthToDetermineCrc = (uint) (elementSize - 2);
			// CRC is counted from start to n-2
			reader.BaseStream.Position = elementPosition + lengthToDetermineCrc;
			ushort waitableCrc = reader.ReadUInt16();
			// Back at the element start pushed in ParseMTData, where checkCRC must begin.
			reader.PopPosition();
			if(!checkCRC(reader, lengthToDetermineCrc, waitableCrc))
			{
				throw new DataServerResponseFormatException(
					string.Format("The CRC of {0} element is wrong", elementNumber),
					reader.MemoryStream);
			}
			// Skips the size field so deserialization starts at the entity header.
			reader.BaseStream.Position += 4;
		}

		private static void checkElementSize(MemoryBinaryReader reader, int elementNumber, int elementSize)
		{
			// Rejects zero, sizes above MAX_ELEMENT_LENGTH, and sizes whose remaining bytes are
			// not all present.
			if(elementSize == 0
				|| elementSize > MAX_ELEMENT_LENGTH
				|| !reader.CanRead(elementSize - 4))
			{
				throw new
					DataServerResponseFormatException(
					string.Format("The size of {0} element is wrong", elementNumber),
					reader.MemoryStream);
			}
		}

		/// <summary>
		/// Creates an instance of element from Master Table
		/// </summary>
		/// <returns>
		/// An element from Master Table
		/// </returns>
		private static IMasterTableData deserialize(MemoryBinaryReader reader)
		{
			InfoEntityHeader entityHeader = reader.MapStructure<InfoEntityHeader>();
			IMasterTableElementFactory factory;
			// Types without a factory give null and the element is skipped, not rejected.
			if (_factories.TryGetValue(entityHeader.Type, out factory))
			{
				return factory.CreateElement(entityHeader, reader);
			}
			return null;
		}
	}
}

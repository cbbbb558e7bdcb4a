/*
 * Sequential binary reader and writer. Reading walks a list of input blocks using a block index
 * and a position, skips blocks that are used up, and counts the bytes consumed in InLength.
 * Writing appends to one array that grows as needed, of which only the first OutLength bytes
 * count. Numbers use BitConverter's byte order, and strings are an Int32 byte count followed by
 * UTF-8. Serializable objects start with a class id and a version so that ReadSerializable can
 * rebuild them.
 */
using System;
using System.Text;
using VeltaLia.Cbi;
using VeltaLia.Server;

namespace VeltaLia.Data
{
	/// <summary>
	/// Little-endian byte buffer of the .ntd files and the data server messages: reads in order
	/// through a list of input blocks, writes to a growing output array.
	/// </summary>
	public class Bytes
	{
		private byte[][]	inBufs;
		private int			inBuf;
		private int			inPos;
		private int			inLength;
		private byte[]		outBuf		= new byte[256];
		private int			outLength;

		public Bytes() : this(new byte[0][])
		{}

		public Bytes(byte[][] inBufs)
		{
			this.inBufs = inBufs;
		}

		/// <summary>
		/// Input in blocks of 8192 bytes, the block size the .ntd reader (BarsBytes.FromBytes) expects.
		/// </summary>
		public Bytes(byte[] inBuf)
		{
			// Splits the input into 8192-byte blocks with a shorter last one: 20000 bytes give
			// (20000 + 8191) / 8192 = 3 blocks of 8192, 8192 and 3616 bytes, and empty input gives
			// no blocks.
			inBufs = new byte[(inBuf.Length + 8191) / 8192][];
			for (int i = 0; i < inBufs.Length; i++)
			{
				inBufs[i] = new byte[Math.Min(8192, inBuf.Length - i * 8192)];
				Array.Copy(inBuf, i * 8192, inBufs[i], 0, inBufs[i].Length);
			}
		}

		/// <summary>Input blocks</summary>
		internal byte[][] InBufs { get { return inBufs; } }

		/// <summary>Number of bytes read so far</summary>
		internal int InLength { get { return inLength; } }

		/// <summary>Output buffer; only the first OutLength bytes are valid</summary>
		internal byte[] Out { get { return outBuf; } }

		internal int OutLength { get { return outLength; } }

		#region read
		public byte ReadByte()
		{
			// Loops rather than stepping once so that empty blocks are skipped too. Reading past
			// the last block indexes beyond inBufs and throws IndexOutOfRangeException.
			while (inPos >= inBufs[inBuf].Length)
			{
				inBuf++;
				inPos = 0;
			}
			inLength++;
			return inBufs[inBuf][inPos++];
		}

		private byte[] Read(int count)
		{
			byte[] ret = new byte[count];
			for (int i = 0; i < count; i++)
				ret[i] = ReadByte();
			return ret;
		}

		public bool ReadBoolean()			{ return ReadByte() != 0; }
		public int ReadInt32()				{ return BitConverter.ToInt32(Read(4), 0); }
		public long ReadInt64()				{ return BitConverter.ToInt64(Read(8), 0); }
		public float ReadSingle()			{ return BitConverter.ToSingle(Read(4), 0); }
		public double ReadDouble()			{ return BitConverter.ToDouble(Read(8), 0); }
		public DateTime ReadDateTime()		{ return new DateTime(ReadInt64()); }
		public string ReadString()			{ return Encoding.UTF8.GetString(Read(ReadInt32())); }

		/// <summary>
		/// Reads an object written by WriteSerializable: class id, version, then the object's own fields.
		/// </summary>
		internal INTSerializable ReadSerializable()
		{
			ClassId classId	= (ClassId) ReadInt32();
			int version		= ReadInt32();
			// Each case hands this reader and the version to the type's constructor, which reads
			// its own fields. A new serializable type needs a case here, or reading it throws.
			switch (classId)
			{
				case ClassId.DataFileHeader:		return new DataFileHeader(this, version);
				case ClassId.BarsRequest:			return new VeltaLia.Server.BarsRequest(this, version);
				case ClassId.BarsReply:				return new BarsReply(this, version);
				case ClassId.AuthenticateRequest:	return new AuthenticateRequest(this, version);
				case ClassId.AuthenticateReply:		return new AuthenticateReply(this, version);
				case ClassId.HeartBeatRequest:		return new HeartBeatRequest(this, version);
				case ClassId.HeartBeatReply:		return new HeartBeatReply(this, version);
				case ClassId.RollOverReply:			return new RollOverReply(this, version);
				case ClassId.AbortRequest:			return new AbortRequest(this, version);
				default:							throw new ArgumentException("Data.Bytes.ReadSerializable: unknown class id " + classId);
			}
		}
		#endregion

		#region write
		internal void Write(byte[] value)
		{
			if (outLength + value.Length > outBuf.Length)
			{
				// Grows to at least double the size: with 256 bytes and outLength 250, writing 10
				// bytes gives max(512, 260) = 512.
				byte[] tmp = new byte[Math.Max(outBuf.Length * 2, outLength + value.Length)];
				Array.Copy(outBuf, tmp, outLength);
				outBuf = tmp;
			}
			value.CopyTo(outBuf, outLength);
			outLength += value.Length;
		}

		public void Write(byte value)		{ Write(new byte[] { value }); }
		public void Write(bool value)		{ Write(value ? (byte) 1 : (byte) 0); }
		public void Write(int value)		{ Write(BitConverter.GetBytes(value)); }
		public void Write(long value)		{ Write(BitConverter.GetBytes(value)); }
		public void Write(float value)		{ Write(BitConverter.GetBytes(value)); }
		public void Write(double value)		{ Write(BitConverter.GetBytes(value)); }
		/// <summary>
		/// Only Ticks are written, so ReadDateTime returns a DateTime of unspecified Kind.
		/// </summary>
		public void Write(DateTime value)	{ Write(value.Ticks); }

		public void Write(string value)
		{
			// A null string is written as an empty one, so it reads back as empty rather than
			// null.
			byte[] buf = Encoding.UTF8.GetBytes(value == null ? string.Empty : value);
			Write(buf.Length);
			Write(buf);
		}

		internal void WriteSerializable(INTSerializable serializable)
		{
			Write((int) serializable.ClassId);
			Write(serializable.Version);
			// Serialize gets the same version that was written, so the writer and the reader agree
			// on which fields are present.
			serializable.Serialize(this, serializable.Version);
		}
		#endregion
	}
}

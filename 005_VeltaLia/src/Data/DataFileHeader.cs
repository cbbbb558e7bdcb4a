using System;
using VeltaLia.Cbi;

namespace VeltaLia.Data
{
	/// <summary>
	/// Header of one side (ask/bid/last) of a market replay file: time range, OHLC, tick size and
	/// the running count and volume of the records. Version 0 headers stored count and volume as
	/// 32-bit values and are 8 bytes shorter than SizeOf.
	/// </summary>
	internal class DataFileHeader : INTSerializable
	{
		/// <summary>Bytes a version 1 header takes when written through Bytes.WriteSerializable</summary>
		internal const int SizeOf = 4 + 4 + 8 + 8 + 4 * 8 + 8 + 8 + 8;

		internal double		close			= double.MinValue;
		internal long		count;
		internal bool		first			= true;
		internal double		high			= double.MinValue;
		internal double		low				= double.MaxValue;
		internal double		open			= double.MinValue;
		internal double		priceCurrent;
		internal double		tickSize;
		internal DateTime	timeFirst		= Globals.MinDate;
		internal DateTime	timeLast		= Globals.MinDate;
		internal int		version			= 1;
		internal long		volume;

		internal DataFileHeader()
		{}

		internal DataFileHeader(Bytes bytes, int version)
		{
			this.version	= version;
			timeFirst		= bytes.ReadDateTime();
			timeLast		= bytes.ReadDateTime();
			open			= bytes.ReadDouble();
			high			= bytes.ReadDouble();
			low				= bytes.ReadDouble();
			close			= bytes.ReadDouble();
			tickSize		= bytes.ReadDouble();
			count			= version == 0 ? bytes.ReadInt32() : bytes.ReadInt64();
			volume			= version == 0 ? bytes.ReadInt32() : bytes.ReadInt64();
			first			= count == 0;
		}

		public ClassId ClassId { get { return ClassId.DataFileHeader; } }

		public int Version
		{
			get { return version; }
			set { version = value; }
		}

		public void Serialize(Bytes bytes, int version)
		{
			bytes.Write(timeFirst);
			bytes.Write(timeLast);
			bytes.Write(open);
			bytes.Write(high);
			bytes.Write(low);
			bytes.Write(close);
			bytes.Write(tickSize);
			if (version == 0)
			{
				bytes.Write((int) count);
				bytes.Write((int) volume);
			}
			else
			{
				bytes.Write(count);
				bytes.Write(volume);
			}
		}
	}
}

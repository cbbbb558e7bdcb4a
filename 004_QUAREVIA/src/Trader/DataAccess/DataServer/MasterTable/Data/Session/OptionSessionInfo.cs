using System;
using System.Runtime.InteropServices;
using QUAREVIA.Trader.Core.MemoryMapping;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;

namespace QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Session
{
	/// <summary>
	/// Member variables correspond to SessExchSessions mapping from pma2
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct OptionSessionInfo : IMappableStructure
	{
		/// <summary>
		/// session t beg (24 hour no date)
		/// </summary>
		public int SesHi;

		/// <summary>
		/// session t end (24 hour no date)
		/// </summary>
		public int SesLo;

		/// <summary>
		/// 1/1/1900 = 0, 9/25/2003=37890 2 byte offset
		/// </summary>
		public int SesOpen;

		/// <summary>
		/// 1/1/1900 = 0, 9/25/2003=37890 2 byte offset
		/// </summary>
		public int SesClose;

		/// <summary>
		/// 1/1/1900 = 0, 9/25/2003=37890 2 byte offset
		/// </summary>
		private ushort _tradeDate;


		/// <summary>
		/// Ctor used in unit test only
		/// </summary>
		public OptionSessionInfo(int hi, int lo, int open, int close, ushort date)
		{
			SesHi = hi;
			SesLo = lo;
			SesOpen = open;
			SesClose = close;
			_tradeDate = date;
		}

		/// <summary>
		/// Base session days time
		/// </summary>
		public DateTime TradeDateUtc
		{
			// _tradeDate is a two-byte day count handed to ATime; TradeDateRaw exposes it
			// unconverted.
			get { return ATime.GetDateSince1900Utc(_tradeDate); }
		}

		internal ushort TradeDateRaw
		{
			get { return _tradeDate; }
		}


		#region IMappableStructure implementation

		/// <summary>
		/// With Pack = 1, four ints and a ushort make 18 bytes that must match the wire layout;
		/// reordering or adding fields changes what is mapped.
		/// </summary>
		public unsafe int StructureSize
		{
			get { return sizeof (OptionSessionInfo); }
		}

		public unsafe void CastStructure(byte* pointer)
		{
			// Copies StructureSize bytes from pointer; the caller must have that many readable
			// bytes there.
			this = *(OptionSessionInfo*) pointer;
		}

		#endregion
	}
}

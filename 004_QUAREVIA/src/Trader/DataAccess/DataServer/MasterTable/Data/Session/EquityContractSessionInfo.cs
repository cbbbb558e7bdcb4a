using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using QUAREVIA.Trader.Core.MemoryMapping;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;

namespace QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Session
{
	/// <summary>
	/// A structure that contains all of the session info for a Equity type instrument
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	[DebuggerStepThrough]
    public struct EquityContractSessionInfo : IMappableStructure
    {
		/// <summary>
		/// Retrieves the time of the trade date for this instrument in UTC time
		/// </summary>
		public DateTime TradeDateUtc
		{
			// The trade date is stored as a day count from 1/1/1900 and converted on each read.
			get { return ATime.GetDateSince1900Utc( _tradeDate ); }
		}

		/// <summary>
		/// Retrieves the high value for the contract for a given session
		/// </summary>
        public readonly int SesHi;
		/// <summary>
		/// Retrieves the low value for the contract for a given session
		/// </summary>
        public readonly int SesLo;
		/// <summary>
		/// Retrieves the open value for the contract for a given session
		/// </summary>
        public readonly int SesOpen;
		/// <summary>
		/// Retrieves the closing value for the contract for a given session
		/// </summary>
        public readonly int SesClose;
		/// <summary>
		/// Retrieves the trade date, in days from 1/1/1900, for which this session info is stored
		/// </summary>
        readonly ushort _tradeDate;
		/// <summary>
		/// Retrieves the volume for the contract over a given session
		/// </summary>
        public readonly uint Volume;

        /// <see cref="IMappableStructure.StructureSize"/>
		[SuppressMessage(
			"Microsoft.Portability", "CA1901:PInvokeDeclarationsShouldBePortable",
			Justification = "This code is garunteee to be 'unsafe' - if it isn't this project won't build with unsafe blocks."
			)]
        public int StructureSize { get { unsafe { return sizeof( EquityContractSessionInfo ); } } }

		/// <see cref="IMappableStructure.CastStructure"/>
		[SuppressMessage("Microsoft.Design", "CA1062:Validatearguments",
			Justification = "This code must be mapped as unsafe - which is guarunteed by the project settings - which includes support for unsafe."
			)]
		[SuppressMessage( "Microsoft.Portability", "CA1901:PInvokeDeclarationsShouldBePortable",
			Justification = "This code is garunteee to be 'unsafe' - if it isn't this project won't build with unsafe blocks."
			)]
        public unsafe void CastStructure( byte* pointer )
        {
            // The structure is overwritten byte for byte from the pointer. The field order and
            // Pack = 1 must match the wire layout exactly, and the pointer must address at least
            // StructureSize bytes.
            this = *(EquityContractSessionInfo*)pointer;
        }
    }
}

using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using QUAREVIA.Trader.Core.MemoryMapping;
using QUAREVIA.Trader.DataAccess.DataServer.Enums;

namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol
{
    /// <summary>
    /// A request message for data from the DataServer.
    /// 
    /// Use this message type if the <see cref="BasicClientRequestData"/> type isn't sufficient.
    /// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LongClientRequestData : IDataServerRequestData, IStructureSerializer
    {
		/// <see cref="IDataServerRequestData.Token"/>
        public uint Token { [DebuggerStepThrough] get { return _dataWithoutLength.Token; } [DebuggerStepThrough] set { _dataWithoutLength.Token = value; } }
        /// <see cref="IMappableStructure.StructureSize"/>
		[SuppressMessage(
			"Microsoft.Portability", "CA1901:PInvokeDeclarationsShouldBePortable",
			Justification = "This code is garunteee to be 'unsafe' - if it isn't this project won't build with unsafe blocks."
			)]
        public int StructureSize { [DebuggerStepThrough] get { unsafe { return sizeof( ClientRequestDataWithoutLength ) + sizeof( uint ); } } }
		/// <summary>
		/// Initializes an instance of the <see cref="LongClientRequestData"/> class with the given values
		/// </summary>
		/// <param name="serialNum">The serial number for tracking the message response</param>
		/// <param name="requestType">The type of request to be made</param>
		/// <param name="subType">The sub-type of the request to be made (typically seen when also using the requestType variable)</param>
		/// <param name="returnDirect">The return-direct flag to place into the client request</param>
		/// <param name="length">The length of the entire request</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validatearguments",
			Justification = "This code must be mapped as unsafe - which is guarunteed by the project settings - which includes support for unsafe."
			)]
		public LongClientRequestData(
			uint serialNum,
			ClientDataRequestType requestType,
			byte subType,
			bool returnDirect,
			uint length
			)
        {
            // The length sits after all other fields in sequential, unpadded layout, so the header
            // can be written first and the length patched at a fixed offset.
            _dataWithoutLength = new ClientRequestDataWithoutLength( serialNum, requestType, subType, returnDirect );
            // The length is of the entire request, not only this header.
            Length = length;
        }
		/// <summary>
		/// Stores all data that is NOT the length (used separately to allow for pointer arithmetic with the length variable)
		/// </summary>
        private ClientRequestDataWithoutLength _dataWithoutLength;
		/// <summary>
		/// The length of the client request message
		/// </summary>
		[SuppressMessage( "Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields",
			Justification = "This field is not unused - rather it is written to directly through pointer operations"
			)]
		internal uint Length;

        public unsafe void Serialize(System.IO.MemoryStream destination)
        {
            // The fields are laid out sequentially without padding, so the bytes of the struct are
            // the wire header.
            var copy = this;
            MemoryBinaryWriter.MemoryCopy((byte*)&copy, destination, StructureSize);
        }
    }
}

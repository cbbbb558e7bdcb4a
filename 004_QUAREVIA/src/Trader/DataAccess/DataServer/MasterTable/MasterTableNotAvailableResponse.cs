using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.Core.MemoryMapping;

namespace QUAREVIA.Trader.DataAccess.DataServer.MasterTable
{
	/// <summary>
	/// A class that contains the data related to an unsuccessful request made to the QUAREVIA Data Server for master table information
	/// </summary>
    public sealed class MasterTableNotAvailableResponse : BaseClientResponse<MasterTableNotAvailableResponse.MasterTableNotAvailableFactory>, IDataServerData
	{
		/// <summary>
		/// A class that can parse DataServer messages containing failed master table responses
		/// </summary>
        public sealed class MasterTableNotAvailableFactory : IDataServerDataFactory
		{
			/// <see cref="IDataServerDataFactory.CreateDataServerData"/>
            public IDataServerData[] CreateDataServerData(
				uint token,
                MemoryBinaryReader reader
				)
            {
				// Whatever the reader holds, the result is always exactly one response carrying
				// only the token.
				IDataServerData[] masterTablesNotAvailable = new IDataServerData[] { new MasterTableNotAvailableResponse(token) };
                return masterTablesNotAvailable;
            }
        }


		/// <summary>
		/// Initializes an instance of the <see cref="MasterTableNotAvailableResponse"/> class with the given <paramref name="token"/> value
		/// </summary>
		/// <param name="token">The token to use when constructing the class</param>
		public MasterTableNotAvailableResponse(
			uint token
			) : base(token)
		{
		}

		/// <summary>
		/// Retrieves a value that indicates if this <see cref="MasterTableNotAvailableResponse"/> object is the last response message in a series of master table messages
		/// </summary>
		public bool IsFinalizingResponse
		{
			// A not-available reply always ends the series, so no further master table messages
			// follow for this token.
			[DebuggerStepThrough]
			get { return true; }
		}

		/// <see cref="IDataServerData"/>
		public void AcceptDataServerDataVisitor(
			IDataServerDataVisitor visitor
			)
		{
			// The visitor dispatches on this concrete type, so handlers must implement the
			// not-available case.
			visitor.VisitMasterTableNotAvailableResponse(this);
		}

    }
}

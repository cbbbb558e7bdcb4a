using QUAREVIA.Trader.DataAccess.DataServer.DoM;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;

namespace QUAREVIA.Trader.Domain.Instruments.Subscription
{
	/// <summary>
	/// The side of an instrument that its subscription tasks report to.
	/// </summary>
	public interface ISubscriptionEventsReceiver
	{
		ContractStatus ContractStatus { get; }
		InstrumentMetadata GetMetadata();
		void ProcessSubscriptionResponse(SubscriptionResponseEventArgs ea);
		void ApplyDoMBookRawData(DoMBookRawData domBook);
		void ApplyMasterTableData(IContractData contractData);
	}
}

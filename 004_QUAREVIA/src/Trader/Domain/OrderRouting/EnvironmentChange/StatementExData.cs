using System;

namespace QUAREVIA.Trader.Domain.OrderRouting.EnvironmentChange
{
	/// <summary>
	/// Header of a statement_event_ex environment change.
	/// </summary>
	public sealed class StatementExData
	{
		public int AccountId { get; set; }

		public DateTime StatementDate { get; set; }

		public DateTime Timestamp { get; set; }

		/// <summary>
		/// The statement's reconciliation flag.
		/// </summary>
		public byte State { get; set; }

		/// <summary>
		/// Orders whose first transaction is older than this are covered by the statement.
		/// </summary>
		public DateTime CutoffTimestamp { get; set; }
	}
}

#region Using declarations
using System;
using System.Collections;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// The trades of a strategy or of a set of executions: all, long, short and those closed in real time.
	/// Positions record their trades here through PoolGetTrade and Add as exits match entries.
	/// </summary>
	public class SystemPerformance
	{
		/// <summary>
		/// Orders trades by exit time, earliest first.
		/// </summary>
		public class CompareExitTime : IComparer
		{
			public int Compare(object x, object y)
			{
				return ((Trade) x).ExitExecution.Time.CompareTo(((Trade) y).ExitExecution.Time);
			}
		}

		#region Variables
		private TradeCollection		allTrades;
		private ExecutionCollection	executions		= new ExecutionCollection();
		private bool				includeCommission;
		private TradeCollection		longTrades;
		private TradeCollection		realtimeTrades;
		private TradeCollection		shortTrades;
		#endregion

		public SystemPerformance(bool includeCommission)
		{
			this.includeCommission	= includeCommission;
			executions.PositionsEnabled = false;
			Reset();
		}

		public void Add(Trade trade)
		{
			allTrades.Add(trade);
			if (trade.EntryExecution.MarketPosition == MarketPosition.Long)
				longTrades.Add(trade);
			else
				shortTrades.Add(trade);
			if (trade.ExitExecution.RealTime)
				realtimeTrades.Add(trade);
		}

		public TradeCollection AllTrades { get { return allTrades; } }

		/// <summary>
		/// Matches the executions, by time, per account and instrument into trades.
		/// </summary>
		public static SystemPerformance Calculate(ExecutionCollection executions, bool includeCommission)
		{
			SystemPerformance	performance	= new SystemPerformance(includeCommission);
			ArrayList			sorted		= new ArrayList();
			foreach (Execution execution in executions)
				sorted.Add(execution);
			sorted.Sort(new Execution.CompareTimeCounterId());

			ArrayList positions = new ArrayList();
			foreach (Execution execution in sorted)
			{
				Position position = null;
				foreach (Position p in positions)
					if (p.Account == execution.Account && p.Instrument.IsEqual(execution.Instrument))
					{
						position = p;
						break;
					}
				if (position == null)
					positions.Add(position = new Position(execution.Account, execution.Instrument, MarketPosition.Flat, 0, execution.Instrument.MasterInstrument.Currency, 0));
				position.AddExecution(execution, performance, false);
				performance.executions.Add(execution);
			}
			return performance;
		}

		/// <summary>
		/// The executions the trades were made of (those given to Calculate or added by the strategy).
		/// </summary>
		public ExecutionCollection Executions { get { return executions; } }

		public bool IncludeCommission { get { return includeCommission; } }

		public TradeCollection LongTrades { get { return longTrades; } }

		/// <summary>
		/// A trade of the entry matched by the exit for the quantity given.
		/// </summary>
		public Trade PoolGetTrade(Execution entry, Execution exit, int quantity, bool includeCommission)
		{
			return new Trade(entry, exit, quantity, includeCommission);
		}

		public TradeCollection RealtimeTrades { get { return realtimeTrades; } }

		public void Reset()
		{
			allTrades		= new TradeCollection(includeCommission, true);
			longTrades		= new TradeCollection(includeCommission, true);
			shortTrades		= new TradeCollection(includeCommission, true);
			realtimeTrades	= new TradeCollection(includeCommission, true);
			executions.Clear();
		}

		public TradeCollection ShortTrades { get { return shortTrades; } }
	}
}

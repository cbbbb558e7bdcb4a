/*
 * Turns one matched pair of entry and exit executions into a closed trade's profit, adverse
 * excursion and favorable excursion, each in currency, percent and points. Set does all the work
 * at construction and can be called again to reuse the object. It leaves cumProfit, drawdown and
 * tradeNumber untouched; TradesPerformance fills those for the collection it is built over.
 */
#region Using declarations
using System;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// A closed trade: the part of an entry execution matched by an exit execution.
	/// Values per unit are indexed by PerformanceUnit (Currency, Percent, Points).
	/// </summary>
	public class Trade
	{
		#region Variables
		/// <summary>
		/// Running cumulated profit per unit up to and including this trade, as written by
		/// TradesPerformance.
		/// </summary>
		internal double[]	cumProfit		= new double[3];
		/// <summary>
		/// How far this trade's cumulated profit sits below the previous peak, per unit; the value
		/// is zero or negative and is written by TradesPerformance.
		/// </summary>
		internal double[]	drawdown		= new double[3];
		private Execution	entryExecution;
		private Execution	exitExecution;
		private bool		includeCommission;
		internal double[]	mae				= new double[3];
		internal double[]	mfe				= new double[3];
		internal double		profitCurrency;
		internal double		profitPercent;
		internal double		profitPoints;
		private int			quantity;
		internal int		tradeNumber;
		#endregion

		public Trade(Execution entryExecution, Execution exitExecution, int quantity, bool includeCommission)
		{
			Set(entryExecution, exitExecution, quantity, includeCommission);
		}

		internal void Set(Execution entryExecution, Execution exitExecution, int quantity, bool includeCommission)
		{
			this.entryExecution		= entryExecution;
			this.exitExecution		= exitExecution;
			this.quantity			= quantity;
			this.includeCommission	= includeCommission;

			// Any position other than Long counts as short, which flips the sign of every price
			// difference below.
			int		direction	= entryExecution.MarketPosition == MarketPosition.Long ? 1 : -1;
			// a currency's executions carry its multiplier (a tenth pip) as Position.GetProfitLoss applies it
			double	pointValue	= entryExecution.Instrument.MasterInstrument.PointValue * exitExecution.Multiplier;
			// A rate of zero is taken as 1, so currency values stay in the instrument's own terms.
			double	rate		= exitExecution.Rate == 0 ? 1 : exitExecution.Rate;

			// A long entry at 1.2000 with an exit at 1.2050 gives 0.0050; the same prices on a
			// short give -0.0050.
			profitPoints	= direction * (exitExecution.Price - entryExecution.Price);
			// This is a fraction, not a percentage: 0.0050 over 1.2000 is about 0.00417. A zero
			// entry price gives 0.
			profitPercent	= entryExecution.Price == 0 ? 0 : profitPoints / entryExecution.Price;
			// Commission lowers only the currency figure; points and percent stay gross.
			profitCurrency	= profitPoints * quantity * pointValue * rate - (includeCommission ? Commission : 0);

			// Without a recorded price range the trade's own prices bound it.
			double maxPrice = entryExecution.MaxPrice > 0 ? entryExecution.MaxPrice : Math.Max(entryExecution.Price, exitExecution.Price);
			double minPrice = entryExecution.MinPrice > 0 ? entryExecution.MinPrice : Math.Min(entryExecution.Price, exitExecution.Price);
			// Excursions are clamped at zero. A long entry at 100 with a range of 98 to 105 gives
			// an MAE of 2 and an MFE of 5; a short at the same prices gives 5 and 2.
			double maePoints = Math.Max(0, direction > 0 ? entryExecution.Price - minPrice : maxPrice - entryExecution.Price);
			double mfePoints = Math.Max(0, direction > 0 ? maxPrice - entryExecution.Price : entryExecution.Price - minPrice);
			// Currency excursions use the same scale as profit but never subtract commission.
			SetUnits(mae, maePoints, quantity * pointValue * rate, entryExecution.Price);
			SetUnits(mfe, mfePoints, quantity * pointValue * rate, entryExecution.Price);
		}

		private static void SetUnits(double[] values, double points, double currencyPerPoint, double price)
		{
			values[(int) PerformanceUnit.Currency]	= points * currencyPerPoint;
			values[(int) PerformanceUnit.Percent]	= price == 0 ? 0 : points / price;
			values[(int) PerformanceUnit.Points]	= points;
		}

		/// <summary>
		/// The commission share of this trade: each execution's commission in proportion to the quantity matched.
		/// </summary>
		public double Commission
		{
			get
			{
				// Each execution's commission is shared by quantity: an entry of 4 paying 10 gives
				// a trade of 1 a share of 2.5. An execution with zero quantity adds nothing.
				return (entryExecution.Quantity == 0 ? 0 : entryExecution.Commission * quantity / entryExecution.Quantity)
					+ (exitExecution.Quantity == 0 ? 0 : exitExecution.Commission * quantity / exitExecution.Quantity);
			}
		}

		public Execution Entry { get { return entryExecution; } }

		public Execution EntryExecution { get { return entryExecution; } }

		/// <summary>
		/// End trade drawdown: what the trade gave back from its best point.
		/// </summary>
		public double GetEtd(PerformanceUnit unit) { return mfe[(int) unit] - GetProfit(unit); }

		public double GetMae(PerformanceUnit unit) { return mae[(int) unit]; }

		public double GetMfe(PerformanceUnit unit) { return mfe[(int) unit]; }

		public double GetProfit(PerformanceUnit unit)
		{
			return unit == PerformanceUnit.Currency ? profitCurrency : (unit == PerformanceUnit.Percent ? profitPercent : profitPoints);
		}

		public Execution Exit { get { return exitExecution; } }

		public Execution ExitExecution { get { return exitExecution; } }

		public bool IncludeCommission { get { return includeCommission; } }

		public double ProfitCurrency { get { return profitCurrency; } }

		public double ProfitPercent { get { return profitPercent; } }

		public double ProfitPoints { get { return profitPoints; } }

		public int Quantity { get { return quantity; } }

		public int TradeNumber { get { return tradeNumber; } }

		public override string ToString()
		{
			return "Entry=" + entryExecution + " Exit=" + exitExecution + " Quantity=" + quantity + " Profit=" + profitCurrency;
		}
	}
}

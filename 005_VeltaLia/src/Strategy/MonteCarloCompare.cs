/*
 * Provides two IComparer implementations for ordering Monte Carlo results. One ranks Trade objects
 * by their currency profit; the other ranks SystemPerformance objects by a chosen statistic. The
 * second comparer is configured through its four properties before sorting. Each Compare call then
 * narrows both objects to the same trade subset, picks a currency, points or percent value set,
 * and compares one metric. Both comparers throw when either argument has the wrong type, including
 * null, so anything sorted with them must hold only the matching type.
 */
#region Using declarations
using System;
using System.Collections;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Compare Function for Monte Carlo Simulation
	/// </summary>
	internal class MonteCarloTradesCompare : IComparer
	{
		/// <summary>
		/// Returns the sign of CompareTo on the two profits, so a sort using this comparer puts the
		/// smallest profit first. A null or non-Trade x fails the first check, and y is checked
		/// only after x passes.
		/// </summary>
		public int Compare(object x, object y)
		{
			if( x is Trade )
			{	
				Trade tempTrade1 = x as Trade;
				if( ! ( y is Trade ) ){ throw new Exception("Invalid Object Type to Use MonteCarloTradeCompare, must use Trade"); }		// Type Check
				Trade tempTrade2 = y as Trade;
				return tempTrade1.profitCurrency.CompareTo(tempTrade2.ProfitCurrency);				
			}
			else
                { throw new Exception("Invalid Object Type to Use MonteCarloTradeCompare, must use Trade"); }		// Type Check				
		}	
	}
}

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Compare Function for Monte Carlo Simulation
	/// </summary>
	internal class MonteCarloCompare : IComparer
	{
		/// <summary>
		/// Selects the statistic that Compare reads; each member maps to exactly one case of the
		/// switch.
		/// </summary>
		public enum CompareType
		{
			CumulatedProfit,
			AverageProfit,
			DrawDown,
			MAE,
			MFE,
			MaxConsWinner,
			MaxConsLoser,
			GrossProfit,
			GrossLoss,
			ProfitFactor,
			SharpeRatio,
			MaxTimeRecover
		}

		public enum DisplayType
		{
			Currency,
			Percent,
			Points
		}

		public enum LongShort
		{
			Long,
			Short,
			All
		}

		public enum WinningLosing
		{
			Winning,
			Losing,
			All
		}

		#region Private declarations
		/// <summary>
		/// Unset enum fields hold zero, so the comparer defaults to the first members,
		/// CumulatedProfit and Currency.
		/// </summary>
		private CompareType				compareType;
		private DisplayType				displayType;
		/// <summary>
		/// Together with winLose this selects one of nine trade subsets. Both start at All, so the
		/// full trade list is used unless it is narrowed.
		/// </summary>
		private LongShort				longShort = LongShort.All;
		private WinningLosing			winLose = WinningLosing.All;
		#endregion

		#region Properties

		public CompareType CompareMethod
		{
			get { return compareType; }
			set { compareType = value; }
		}

		public DisplayType DisplayTypeInclude
		{
			get { return displayType;}
			set { displayType = value; }
		}

		public LongShort LongShortInclude
		{
			get { return longShort; }
			set { longShort = value; }
		}

		public WinningLosing WinningLosingInclude
		{
			get { return winLose; }
			set { winLose = value; }
		}

		#endregion
	
		/// <summary>
		/// Both arguments are narrowed the same way so that their metrics are comparable. For
		/// example, LongShortInclude Short with WinningLosingInclude Winning reads
		/// ShortTrades.WinningTrades.TradesPerformance from each object. An enum value outside the
		/// declared members, such as one cast from an integer, reaches a final else or default
		/// branch and throws.
		/// </summary>
		public int Compare(object x, object y)
		{
			SystemPerformance sp1;		
			SystemPerformance sp2;		
			TradesPerformance tp1;
			TradesPerformance tp2;
			
			if( x is SystemPerformance )
			{	
				sp1 = x as SystemPerformance;
				if( ! ( y is SystemPerformance ) ){ throw new Exception("Invalid Object Type to Use MonteCarloCompare, must use SystemPerformance"); }		// Type Check
				sp2 = y as SystemPerformance;

				#region DetermineTradeTypes
				// Determine Which Metric to Use
				if( this.longShort == LongShort.All && this.winLose == WinningLosing.All )
				{ tp1 = sp1.AllTrades.TradesPerformance; tp2 = sp2.AllTrades.TradesPerformance; }
				else if( this.longShort == LongShort.All && this.winLose == WinningLosing.Winning )
				{ tp1 = sp1.AllTrades.WinningTrades.TradesPerformance; tp2 = sp2.AllTrades.WinningTrades.TradesPerformance; }			
				else if( this.longShort == LongShort.All && this.winLose == WinningLosing.Losing )
				{ tp1 = sp1.AllTrades.LosingTrades.TradesPerformance; tp2 = sp2.AllTrades.LosingTrades.TradesPerformance; }
				else if( this.longShort == LongShort.Long && this.winLose == WinningLosing.All )
				{ tp1 = sp1.LongTrades.TradesPerformance; tp2 = sp2.LongTrades.TradesPerformance; }
				else if( this.longShort == LongShort.Long && this.winLose == WinningLosing.Winning )
				{ tp1 = sp1.LongTrades.WinningTrades.TradesPerformance; tp2 = sp2.LongTrades.WinningTrades.TradesPerformance; }			
				else if( this.longShort == LongShort.Long && this.winLose == WinningLosing.Losing )
				{ tp1 = sp1.LongTrades.LosingTrades.TradesPerformance; tp2 = sp2.LongTrades.LosingTrades.TradesPerformance; }
				else if( this.longShort == LongShort.Short && this.winLose == WinningLosing.All )
				{ tp1 = sp1.ShortTrades.TradesPerformance; tp2 = sp2.ShortTrades.TradesPerformance; }
				else if( this.longShort == LongShort.Short && this.winLose == WinningLosing.Winning )
				{ tp1 = sp1.ShortTrades.WinningTrades.TradesPerformance; tp2 = sp2.ShortTrades.WinningTrades.TradesPerformance; }			
				else if( this.longShort == LongShort.Short && this.winLose == WinningLosing.Losing )
				{ tp1 = sp1.ShortTrades.LosingTrades.TradesPerformance; tp2 = sp2.ShortTrades.LosingTrades.TradesPerformance; }
				else { throw new Exception("Invalid Compare Type"); }
				#endregion

				#region DetermineDisplayType

				TradesPerformanceValues tpv1;
				TradesPerformanceValues tpv2;

				// Only the first five metrics use the value set chosen here. The rest read the
				// subset's performance object directly, so DisplayTypeInclude has no effect on
				// them.
				if( this.displayType == DisplayType.Currency )
				{ tpv1 = tp1.Currency; tpv2 = tp2.Currency; }
				else if( this.displayType == DisplayType.Points )
				{ tpv1 = tp1.Points; tpv2 = tp2.Points; }
				else if( this.displayType == DisplayType.Percent )
				{ tpv1 = tp1.Percent; tpv2 = tp2.Percent; }
				else { throw new Exception("Invalid Compare Type"); }
				#endregion

				// Perform Requested Compare
				switch( this.compareType )
				{
					// No case inverts the sign, so higher values order after lower ones for every
					// metric, whether the metric measures a gain or a loss.
					case CompareType.CumulatedProfit :
						return tpv1.CumProfit.CompareTo( tpv2.CumProfit ); 
					case CompareType.AverageProfit :
						return tpv1.AvgProfit.CompareTo( tpv2.AvgProfit ); 
					case CompareType.DrawDown :
						return tpv1.DrawDown.CompareTo( tpv2.DrawDown ); 
					case CompareType.MAE :
						return tpv1.AvgMae.CompareTo( tpv2.AvgMae );
					case CompareType.MFE :
						return tpv1.AvgMfe.CompareTo( tpv2.AvgMfe );
					case CompareType.MaxConsWinner :
						return tp1.MaxConsecWinner.CompareTo( tp2.MaxConsecWinner );
					case CompareType.MaxConsLoser :
						return tp1.MaxConsecLoser.CompareTo( tp2.MaxConsecLoser );
					case CompareType.GrossProfit :
						return tp1.GrossProfit.CompareTo( tp2.GrossProfit );
					case CompareType.GrossLoss :
						return tp1.GrossLoss.CompareTo( tp2.GrossLoss );
					case CompareType.ProfitFactor :
						return tp1.ProfitFactor.CompareTo( tp2.ProfitFactor );
					case CompareType.SharpeRatio :
						return tp1.SharpeRatio.CompareTo( tp2.SharpeRatio );
					case CompareType.MaxTimeRecover :
						return tp1.MaxTime2Recover.CompareTo( tp2.MaxTime2Recover );
					default : throw new Exception("Invalid Compare Type");		// Type Check
				}
			}
			else
			{ throw new Exception("Invalid Object Type to Use MonteCarloCompare, must use SystemPerformance"); }		// Type Check				
        }			
	}
}

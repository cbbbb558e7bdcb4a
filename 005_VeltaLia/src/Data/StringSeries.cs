#region Using declarations

using System;
using System.Collections;

using VeltaLia.Indicator;
using VeltaLia.MarketAnalyzer;
using VeltaLia.Strategy;


#endregion
 
namespace VeltaLia.Data
{
	/// <summary>
	/// Enables string series objects to be accessed by index, as if they were an array, 
	/// where position 0 is the most recent bar available at the current point in execution.
	/// </summary>
	/// <remarks>
	/// StringSeries objects are sub-objects of NinjaScript
	/// objects such as <see cref="VeltaLia.Indicator.Indicator" /> or
	/// <see cref="VeltaLia.MarketAnalyzer.Column" />, and provide an indexed
	/// cache for string values you wish to store for each bar.
	/// </remarks>
	public class StringSeries : IDisposable
	{
		/// <summary>
		/// In Infinite mode, values live in a growing list of 256-entry chunks. Otherwise buffer
		/// and plot form a single 256-entry ring, and only one of the two layouts is ever
		/// allocated.
		/// </summary>
		private ArrayList		bufferSlots;
		private string[]		buffer;
		private IndicatorBase	indicator;
		private MaximumBarsLookBack maximumBarsLookBack;
		private ArrayList		plotSlots;
		private bool[]			plot;
		/// <summary>
		/// Must stay a power of two, because indexes are masked with slotSize-1. The "&gt;&gt; 8"
		/// used to pick a chunk also assumes exactly 256, so changing this value needs both to
		/// change together.
		/// </summary>
		private int				slotSize								= 256;

		#region Members/Methods

		/// <summary>
		/// Indicates whether a value has been set for the bar the specified number of bars ago.
		/// </summary>
		/// <param name="barsAgo"></param>
		public bool ContainsValue(int barsAgo)
		{
			// In fixed mode only the last 256 bars exist. Reaching further back would wrap onto a
			// newer bar's entry, so it is rejected instead.
			if (maximumBarsLookBack == MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
			{
				throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}", slotSize - 1, barsAgo));
			}

			// Unlike Set and Reset, this read subtracts the indicator's Displacement, so a shifted
			// indicator reports validity for the shifted bar.
			int lastBarIndex = indicator._BarsArray[0].CurrentBar - barsAgo - indicator.Displacement;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				// Chunks must exist before the indicator is updated, because the update may write
				// into them.
				Extend(lastBarIndex + 1);
			}

			// Reads ahead of the indicator's last processed bar first make the indicator compute
			// up to that bar.
			if (lastBarIndex > indicator.LastBarProcessed)
			{
				indicator.Update(lastBarIndex);
			}

			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				// Example: index 300 reads chunk 300>>8 = 1, at position 300&255 = 44.
				return ((bool[]) plotSlots[lastBarIndex >> 8])[lastBarIndex & (slotSize - 1)];
			}
			else
			{
				// In fixed mode, index 300 lands on ring position 44, the same entry used by bar
				// 44 and bar 556.
				return plot[lastBarIndex & (slotSize - 1)];
			}
		}

		/// <summary>
		/// Gets the number of string value elements cached in this StringSeries.
		/// </summary>
		public int Count
		{
			// Follows the primary bars, not the number of values actually set; unset entries stay
			// null and false.
			get { return indicator._BarsArray[0].CurrentBar + 1; }
		}


		/// <summary>
		/// Disposes resources used by this object.
		/// </summary>
		public void Dispose()
		{
			// After Dispose, any member that uses the indicator or the buffers throws
			// NullReferenceException.
			indicator = null;
			bufferSlots = null;
			buffer = null;
			plotSlots = null;
			plot = null;
		}

		/// <summary>
		/// Adds chunks in pairs until capacity covers max entries. For example, max 513 needs 3
		/// chunks, or 768 entries. String and flag chunks are always added together, so their
		/// counts stay equal.
		/// </summary>
		private void Extend(int max)
		{
			while (max > bufferSlots.Count * slotSize)
			{
				bufferSlots.Add(new string[slotSize]);
				plotSlots.Add(new bool[slotSize]);
			}
		}



		/// <summary>
		/// Gets the string value at the specified absolute bar index.
		/// </summary>
		/// <param name="index"></param>
		public string Get(int index)
		{
			// index is an absolute bar number. Only Displacement is applied, with no range check
			// against the fixed 256-bar window.
			int lastBarIndex = index - indicator.Displacement;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				Extend(lastBarIndex + 1);
			}
			
			if (lastBarIndex > indicator.LastBarProcessed)
			{
				indicator.Update(lastBarIndex);
			}

			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				return ((string[]) bufferSlots[lastBarIndex >> 8])[lastBarIndex & (slotSize - 1)];
			}
			else
			{
				return buffer[lastBarIndex & (slotSize - 1)];
			}
		}


		/// <summary>
		/// Gets the NinjaScript object containing this DataSeries object.
		/// </summary>
		public IndicatorBase Indicator
		{
			get { return indicator; }
		}


		/// <summary>
		/// Nothing valid for barIdx == Bars.CurrentBar, but NinjaScript is unaware Bars.CurrentBar, so the passed barIdx is always historic (never Bars.CurrentBar).
		/// An alternative would be to hand in 0 for barsAgo in this special case, but that is not consistent with other indicators and would not adjust to moving windows anyway.
		/// </summary>
		/// <param name="barIdx"></param>
		public bool IsValidPlot(int barIdx)
		{
			int lastBarIndex = barIdx - indicator.Displacement;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				Extend(lastBarIndex + 1);
			}
			
			if (lastBarIndex > indicator.LastBarProcessed)
			{
				indicator.Update(lastBarIndex);
			}

			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
			return ((bool[]) plotSlots[lastBarIndex >> 8])[lastBarIndex & (slotSize - 1)];
			}
			else
			{
				return plot[lastBarIndex & (slotSize - 1)];
			}
		}


		/// <summary>
		/// Resets the current StringSeries bar value.
		/// </summary>
		public void Reset()
		{
			Reset(0);
		}


		/// <summary>
		/// Resets the StringSeries bar value for the the numbers
		/// of bars ago as specified.
		/// </summary>
		/// <param name="barsAgo"></param>
		public void Reset(int barsAgo)
		{
			if (maximumBarsLookBack == MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
			{
				throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}", slotSize - 1, barsAgo));
			}

			// Displacement is not applied here or in Set, so writes address the unshifted bar
			// while Get and ContainsValue read the shifted one.
			int lastBarIndex = indicator._BarsArray[0].CurrentBar - barsAgo;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				// A reset stores an empty string and clears the flag, so ContainsValue returns
				// false while the indexer returns "".
				Extend(lastBarIndex + 1);
				((string[]) bufferSlots[lastBarIndex >> 8])[lastBarIndex & (slotSize - 1)] = string.Empty;
				((bool[]) plotSlots[lastBarIndex >> 8])[lastBarIndex & (slotSize - 1)] = false;
			}
			else
			{
				buffer[lastBarIndex & (slotSize - 1)] = string.Empty;
				plot[lastBarIndex & (slotSize - 1)] = false;
			}
		}


		/// <summary>
		/// Sets the current StringSeries bar value.
		/// </summary>
		public void Set(string value)
		{
			// Writes at the current primary bar. The flag marks the entry as set even when value
			// is null.
			int lastBarIndex = indicator._BarsArray[0].CurrentBar;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				Extend(lastBarIndex + 1);
				((string[]) bufferSlots[lastBarIndex >> 8])[lastBarIndex & (slotSize - 1)] = value;
				((bool[]) plotSlots[lastBarIndex >> 8])[lastBarIndex & (slotSize - 1)] = true;
			}
			else
			{
				buffer[lastBarIndex & (slotSize - 1)] = value;
				plot[lastBarIndex & (slotSize - 1)] = true;
			}
		}

		/// <summary>
		/// Sets the StringSeries bar value for the the numbers
		/// of bars ago as specified.
		/// </summary>
		/// <param name="barsAgo"></param>
		/// <param name="value"></param>
		public void Set(int barsAgo, string value)
		{
			if (maximumBarsLookBack == MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
			{
				throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}", slotSize - 1, barsAgo));
			}

			int lastBarIndex = indicator._BarsArray[0].CurrentBar - barsAgo;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				Extend(lastBarIndex + 1);
				((string[]) bufferSlots[lastBarIndex >> 8])[lastBarIndex & (slotSize - 1)] = value;
				((bool[]) plotSlots[lastBarIndex >> 8])[lastBarIndex & (slotSize - 1)] = true;
			}
			else
			{
				buffer[lastBarIndex & (slotSize - 1)] = value;
				plot[lastBarIndex & (slotSize - 1)] = true;
			}
		}


		/// <summary>
		/// Initializes a StringSeries with the indicator's maximum bars lookback.
		/// </summary>
		/// <param name="indicator"></param>
		public StringSeries(IndicatorBase indicator)
			: this(indicator, indicator.MaximumBarsLookBack)
		{ }


		/// <summary>
		/// Initializes a StringSeries instance with the maximum bars lookback specified.
		/// </summary>
		/// <param name="indicator"></param>
		/// <param name="maximumBarsLookBack"></param>
		public StringSeries(IndicatorBase indicator, MaximumBarsLookBack maximumBarsLookBack)
		{
			// The indicator may be null; the series is then created but not registered, and any
			// member that reaches the indicator fails.
			this.indicator = indicator;
			this.maximumBarsLookBack = maximumBarsLookBack;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				bufferSlots = new ArrayList();
				plotSlots = new ArrayList();
			}
			else
			{
				buffer = new string[slotSize];
				plot = new bool[slotSize];
			}

			if (this.indicator != null)
			{
				// Registration lets the indicator keep this series among its data series.
				this.indicator.dataSeries.Add(this);
			}
		}


		/// <summary>
		/// Initializes a StringSeries with the lead indicator's maximum bars lookback.
		/// </summary>
		/// <param name="column"></param>
		public StringSeries(ColumnBase column)
			: this(column.LeadIndicator, column.LeadIndicator.MaximumBarsLookBack)
		{ }


		/// <summary>
		/// Initializes a StringSeries instance with the maximum bars lookback specified.
		/// </summary>
		/// <param name="column"></param>
		/// <param name="maximumBarsLookBack"></param>
		public StringSeries(ColumnBase column, MaximumBarsLookBack maximumBarsLookBack)
			: this(column.LeadIndicator, maximumBarsLookBack)
		{ }


		/// <summary>
		/// Initializes a StringSeries with the lead indicator's maximum bars lookback.
		/// </summary>
		/// <param name="strategy"></param>
		public StringSeries(StrategyBase strategy)
			: this(strategy.LeadIndicator, strategy.LeadIndicator.MaximumBarsLookBack)
		{ }


		/// <summary>
		/// Initializes a StringSeries instance with the maximum bars lookback specified.
		/// </summary>
		/// <param name="strategy"></param>
		/// <param name="maximumBarsLookBack"></param>
		public StringSeries(StrategyBase strategy, MaximumBarsLookBack maximumBarsLookBack)
			: this(strategy.LeadIndicator, maximumBarsLookBack)
		{ }

		/// <summary>
		/// Gets the current value as a string representation.
		/// </summary>
		public override string ToString()
		{
			// Unlike the indexer, this read never triggers indicator.Update, so it may return a
			// value that has not been computed yet.
			int lastBarIndex = indicator._BarsArray[0].CurrentBar;

			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				Extend(lastBarIndex + 1);
			}

			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				return ((string[]) bufferSlots[lastBarIndex >> 8])[lastBarIndex & (slotSize - 1)];
			}
			else
			{
				return buffer[lastBarIndex & (slotSize - 1)];
			}
		}

		/// <summary>
		/// Gets or sets the String to associate with a data point relative to the current bar.
		/// </summary>
		public string this[int barsAgo]
		{
			get
			{
				// Only the fixed mode bounds barsAgo. Negative values are not rejected in either
				// mode.
				if (maximumBarsLookBack == MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
				{
					throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}", slotSize - 1, barsAgo));
				}

				int lastBarIndex = indicator._BarsArray[0].CurrentBar - barsAgo;

				if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
				{
					Extend(lastBarIndex + 1);
				}
            
				if (lastBarIndex > indicator.LastBarProcessed)
				{
					indicator.Update(lastBarIndex);
				}

				if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
				{
					return ((string[]) bufferSlots[lastBarIndex >> 8])[lastBarIndex & (slotSize - 1)];
				}
				else
				{
					return buffer[lastBarIndex & (slotSize - 1)];
				}
			}
			set
			{
				if (maximumBarsLookBack == MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
				{
					throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}", slotSize - 1, barsAgo));
				}

				int lastBarIndex = indicator._BarsArray[0].CurrentBar - barsAgo;
				if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
				{
					Extend(lastBarIndex + 1);
					((string[]) bufferSlots[lastBarIndex >> 8])[lastBarIndex & (slotSize - 1)] = value;
					((bool[]) plotSlots[lastBarIndex >> 8])[lastBarIndex & (slotSize - 1)] = true;
				}
				else
				{
					buffer[lastBarIndex & (slotSize - 1)] = value;
					plot[lastBarIndex & (slotSize - 1)] = true;
				}
			}
		}
		#endregion
	}
}

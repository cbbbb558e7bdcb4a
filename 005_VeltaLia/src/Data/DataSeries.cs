#region Using declarations
using System;
using System.Collections;
using VeltaLia.Indicator;
using VeltaLia.MarketAnalyzer;
using VeltaLia.Strategy;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Data
{
	/// <summary>
	/// A dataseries that holds double values: the Values of an indicator and the series
	/// scripts create for their own results
	/// </summary>
	public class DataSeries : IDataSeries, IDisposable
	{
		#region Private Values
		/// <summary>
		/// Power-of-two slot size: slot = idx &gt;&gt; 8 and position = idx &amp; 255 depend on it
		/// being 256.
		/// </summary>
		private const int						slotSize		= 256;
		/// <summary>
		/// Infinite mode only: a growing list of double[256] slots, never trimmed.
		/// </summary>
		private ArrayList				bufferSlots		= null;
		/// <summary>
		/// 256-bar mode only: a ring buffer, so bar idx overwrites bar idx - 256.
		/// </summary>
		private double[]					buffer				= null;
		private IndicatorBase		indicator			= null;
		private MaximumBarsLookBack	maximumBarsLookBack	= MaximumBarsLookBack.TwoHundredFiftySix;
		/// <summary>
		/// One flag per bar marking whether it was set; always grown together with bufferSlots.
		/// </summary>
		private ArrayList				plotSlots			= null;
		private bool[]					plot				= null;
		#endregion

		/// <summary>
		/// A test on the current bar, for CountIf, MRO and LRO
		/// </summary>
		public delegate bool Condition();

		/// <summary>
		/// Median of the series' values over the look back period (barsAgo 0 to lookBackPeriod).
		/// </summary>
		public static double GetMedian(IDataSeries series, int lookBackPeriod)
		{
			double[] values = new double[lookBackPeriod + 1];
			for (int i = 0; i <= lookBackPeriod; i++)
				values[i] = series[i];
			Array.Sort(values);
			return values.Length % 2 == 1 ? values[values.Length / 2] : (values[values.Length / 2 - 1] + values[values.Length / 2]) / 2;
		}

		/// <summary>
		/// Bars ago of the highest value over the period (barsAgo 0 to period); ties keep the newest bar.
		/// </summary>
		public static int HighestBar(IDataSeries series, int period)
		{
			int ret = 0;
			for (int i = 1; i <= period; i++)
				if (series[i] > series[ret])
					ret = i;
			return ret;
		}

		/// <summary>
		/// Bars ago of the lowest value over the period (barsAgo 0 to period); ties keep the newest bar.
		/// </summary>
		public static int LowestBar(IDataSeries series, int period)
		{
			int ret = 0;
			for (int i = 1; i <= period; i++)
				if (series[i] < series[ret])
					ret = i;
			return ret;
		}

		/// <summary>
		/// Checks if the series has a value for the specified number of bars ago
		/// </summary>
		/// <param name="barsAgo">The number of bars ago</param>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		/// <returns>True if a value exists, otherwise false</returns>
		public bool ContainsValue(int barsAgo)
		{
			// The range check applies only in 256-bar mode, since older bars are overwritten in
			// the ring. Negative values pass this check.
			if (maximumBarsLookBack== MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
				throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}",  slotSize - 1, barsAgo));
			
			// For example CurrentBar 300, barsAgo 2 and Displacement 3 give idx 295.
			int idx = indicator._BarsArray[0].CurrentBar - barsAgo - indicator.Displacement;
			// Slots must exist before Update or the read; a negative idx is not handled by Extend.
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite) Extend(idx + 1);
			// Makes the indicator compute up to idx before the flag is read.
			if (idx > indicator.LastBarProcessed) indicator.Update(idx);
		
			if (maximumBarsLookBack != MaximumBarsLookBack.Infinite)
				return plot[idx & (slotSize - 1)];
			else
				return ((bool[]) plotSlots[idx >> 8])[idx & (slotSize - 1)];
		}

		/// <summary>
		/// Gets the number of data in the serie (rather than the index of the last useable data)
		/// </summary>
		public int Count
		{
			// This is CurrentBar + 1 of the primary bars, regardless of how many values were set.
			get { return indicator._BarsArray[0].CurrentBar + 1; }
		}
		/// <summary>
		/// Cleans up objects before they are reclaimed by the garbage collector
		/// </summary>
		public void Dispose()
		{
			// After this, all accessors throw, because they dereference indicator. The series is
			// not removed from the dataSeries list here.
			indicator	= null;
			bufferSlots	= null;
			buffer		= null;
			plotSlots	= null;
			plot 		= null;
		}

		/// <summary>
		/// Expands the buffers if needed
		/// </summary>
		/// <param name="max"></param>
		private void Extend(int max)
		{
			// Adds 256-bar slots until max bars fit; for example max 257 needs 2 slots. New
			// entries are 0 and unflagged.
			while (max > bufferSlots.Count * slotSize)
			{
				bufferSlots.Add(new double[slotSize]);
				plotSlots.Add(new Boolean[slotSize]);
			}
		}
		#region Constructors
		/// <summary>
		/// Initializes the object with a maximumBarsLookBack value of 256 bars
		/// </summary>
		/// <param name="indicator"></param>
		/// <remarks>
		/// Increasing maximumBarsLookBack will cause slightly more system resources to be used.  When using an indicator as input into another
		/// indicator , set the maximumBarsLookBack on the secondary indicator to match the value of the inner indicator
		/// </remarks>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public DataSeries(IndicatorBase indicator) : this(indicator, indicator.MaximumBarsLookBack) {}
		/// <summary>
		/// Initializes the object with maximumBarsLookBack set to the value of a MaximumBarsLookBack enum property
		/// </summary>
		/// <param name="indicator">The indicator associated with the object</param>
		/// <param name="maximumBarsLookBack">The lookback value to use</param>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public DataSeries(IndicatorBase indicator, MaximumBarsLookBack maximumBarsLookBack)
		{
			// we need to keep a copy to get access to running bar number
			this.indicator = indicator;
			// The mode cannot change later; only the storage for this mode is allocated.
			this.maximumBarsLookBack = maximumBarsLookBack;
			
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				bufferSlots = new ArrayList();
				plotSlots = new ArrayList();
			}
			else
			{
				buffer = new double[slotSize];
				plot = new bool[slotSize];
			}

			// A null indicator skips registration, but every accessor will still dereference it
			// and fail.
			if (this.indicator != null)
				this.indicator.dataSeries.Add(this);
		}
		/// <summary>
		/// Initializes the object with a maximumBarsLookBack value of 256 bars
		/// </summary>
		/// <param name="column">The column associated with the object</param>
		/// <remarks>
		/// Increasing maximumBarsLookBack will cause slightly more system resources to be used.  When using an indicator as input into another indicator , set the
		/// maximumBarsLookBack on the secondary indicator to match the value of the inner indicator
		/// </remarks>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public DataSeries(ColumnBase column) : this(column.LeadIndicator, column.LeadIndicator.MaximumBarsLookBack) {}
		/// <summary>
		/// Initializes the object
		/// </summary>
		/// <param name="column">The column associated with the object</param>
		/// <param name="maximumBarsLookBack">The lookback value to use</param>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public DataSeries(ColumnBase column, MaximumBarsLookBack maximumBarsLookBack) : this(column.LeadIndicator, maximumBarsLookBack) {}
		/// <summary>
		/// Initializes the object with a maximumBarsLookBack value of 256 bars
		/// </summary>
		/// <param name="strategy"></param>
		/// <remarks>
		/// Increasing maximumBarsLookBack will cause slightly more system resources to be used.  When using an indicator as input into another indicator , set the
		/// maximumBarsLookBack on the secondary indicator to match the value of the inner indicator
		/// </remarks>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public DataSeries(StrategyBase strategy) : this(strategy.LeadIndicator, strategy.LeadIndicator.MaximumBarsLookBack) {}
		/// <summary>
		/// Initializes the object with maximumBarsLookBack set to the value of a MaximumBarsLookBack enum property
		/// </summary>
		/// <param name="strategy">The strategy associated with the object</param>
		/// <param name="maximumBarsLookBack">The lookback value to use</param>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public DataSeries(StrategyBase strategy, MaximumBarsLookBack maximumBarsLookBack) : this(strategy.LeadIndicator, maximumBarsLookBack) {}
		#endregion
		#region Methods

		/// <summary>
		/// Gets the value at the specified bar index
		/// </summary>
		/// <param name="index">The bar index corresponding to the series user index</param>
		/// <remarks>
		/// Unlike the BuiltFrom data access this method takes the actual bar index as specified by the user and thus
		/// does not take the displacement into account
		/// </remarks>
		/// <returns>A double value</returns>
		public double Get(int index)
		{
			// The absolute bar index is shifted by Displacement only.
			int idx = index - indicator.Displacement;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite) Extend(idx + 1);
			// Bars past LastBarProcessed are computed before the read.
			if (idx > indicator.LastBarProcessed) indicator.Update(idx);
			
			if (maximumBarsLookBack != MaximumBarsLookBack.Infinite)
				return buffer[idx & (slotSize - 1)];
			else
				return ((double[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)];
		}

		/// <summary>
		/// the Indicator associated with this series
		/// </summary>
		public IndicatorBase Indicator
		{
			get { return indicator; }
		}

		/// <summary>
		/// Checks if the series has a value at the previous bar index
		/// </summary>
		/// <param name="barIdx">The user specified bar index to check</param>
		/// <remarks>Will be true if a value has set at the previous barIdx</remarks>
		/// <returns>True if a value was set at the specified bar index, otherwise false</returns>
		public bool IsValidPlot(int barIdx)
		{
			// Absolute-index form of ContainsValue; Displacement is still applied.
			int idx = barIdx - indicator.Displacement;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite) Extend(idx + 1);
			if (idx > indicator.LastBarProcessed) indicator.Update(idx);
		
			if (maximumBarsLookBack != MaximumBarsLookBack.Infinite)
				return plot[idx & (slotSize - 1)];
			else
				return ((bool[]) plotSlots[idx >> 8])[idx & (slotSize - 1)];
		}

		/// <summary>
		/// Resets the series value to its default
		/// </summary>
		public void Reset()
		{ Reset(0); }

		/// <summary>
		/// Resets the series value at the specified bar index to its default
		/// </summary>
		/// <param name="barsAgo">The bar index specified as how many bars ago relative to the last bar index</param>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public void Reset(int barsAgo)
		{
			if ( maximumBarsLookBack== MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
				throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}",  slotSize - 1, barsAgo));

			// Displacement is not applied on writes, unlike ContainsValue.
			int idx = indicator._BarsArray[0].CurrentBar - barsAgo;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				Extend(idx + 1);
				((double[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = 0;
				((Boolean[]) plotSlots[idx >> 8])[idx & (slotSize - 1)] = false;
			}
			else
			{
				// A reset stores 0 and clears the flag; the flag separates a reset bar from a bar
				// that was set to 0.
				buffer[idx & (slotSize - 1)] = 0;
				plot[idx & (slotSize - 1)] = false;
			}
		}

		
		/// <summary>
		/// Sets the value at the current bar index
		/// </summary>
		/// <param name="value"></param>
		public void Set(double value)
		{
			// Writes the current bar with no range check and no indicator update.
			int idx = indicator._BarsArray[0].CurrentBar;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				Extend(idx + 1);
				((double[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = value;
				((Boolean[]) plotSlots[idx >> 8])[idx & (slotSize - 1)] = true;
			}
			else
			{
				buffer[idx & (slotSize - 1)] = value;
				plot[idx & (slotSize - 1)] = true;
			}
		}

		/// <summary>
		/// Sets the value at the specified bar index
		/// </summary>
		/// <param name="barsAgo">The bar index specified as how many bars ago relative to the last bar index</param>
		/// <param name="value"></param>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public void Set(int barsAgo, double value)
		{
			if ( maximumBarsLookBack== MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
				throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}",  slotSize - 1, barsAgo));

			// In ring mode idx & 255 wraps; for example idx 260 writes position 4.
			int idx = indicator._BarsArray[0].CurrentBar - barsAgo;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				Extend(idx + 1);
				((double[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = value;
				((Boolean[]) plotSlots[idx >> 8])[idx & (slotSize - 1)] = true;
			}
			else
			{
				buffer[idx & (slotSize - 1)] = value;
				plot[idx & (slotSize - 1)] = true;
			}
		}

		/// <summary>
		/// Writes a debug print.  Note: Only the <B>[0]</B> series value is printed here.
		/// </summary>
		public override string ToString()
		{
			// Prints the stored current value without triggering an update.
			int idx = indicator._BarsArray[0].CurrentBar;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite) Extend(idx + 1);
			return ((maximumBarsLookBack == MaximumBarsLookBack.Infinite ? ((double[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] : buffer[idx & (slotSize - 1)])).ToString();
		}
		#endregion

		#region Indexers

		/// <summary>
		/// Gets/sets the double value at the specified index
		/// </summary>
		public double this[int barsAgo]
		{
			get
			{
				if (maximumBarsLookBack == MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
					throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}", slotSize - 1, barsAgo));

				// Displacement is not applied here, though ContainsValue applies it.
				int idx = indicator._BarsArray[0].CurrentBar - barsAgo;
				if (maximumBarsLookBack == MaximumBarsLookBack.Infinite) Extend(idx + 1);
				// Only bars not yet processed trigger Update.
				if (idx > indicator.LastBarProcessed)
					indicator.Update(idx);

				if (maximumBarsLookBack != MaximumBarsLookBack.Infinite)
					return buffer[idx & (slotSize - 1)];
				else
					return ((double[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)];
			}
			// Must flag the bar just as Set(barsAgo, value) does.
			set
			{
				if (maximumBarsLookBack == MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
					throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}", slotSize - 1, barsAgo));

				int idx = indicator._BarsArray[0].CurrentBar - barsAgo;
				if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
				{
					Extend(idx + 1);
					((double[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = value;
					((Boolean[]) plotSlots[idx >> 8])[idx & (slotSize - 1)] = true;
				}
				else
				{
					buffer[idx & (slotSize - 1)] = value;
					plot[idx & (slotSize - 1)] = true;
				}
			}
		}
	#endregion
	}
}

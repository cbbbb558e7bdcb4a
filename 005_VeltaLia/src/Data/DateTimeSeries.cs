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
	/// A dataseries that holds DateTime values
	/// </summary>
	public class DateTimeSeries : IDisposable
	{
		#region Private Values
		/// <summary>
		/// Each slot holds 256 bars, so a bar index maps to slot idx &gt;&gt; 8 and position idx
		/// &amp; 255; both rely on this staying a power of two equal to 1 &lt;&lt; 8.
		/// </summary>
		private const int						slotSize		= 256;
		/// <summary>
		/// Used only with Infinite lookback: a list of DateTime[256] slots that grows as higher bar
		/// indexes are touched and is never trimmed.
		/// </summary>
		private ArrayList				bufferSlots		= null;
		/// <summary>
		/// Used only with the 256-bar lookback: a ring buffer where bar idx and bar idx + 256 share
		/// a position, so older bars are overwritten.
		/// </summary>
		private DateTime[]				buffer				= null;
		private IndicatorBase		indicator			= null;
		private MaximumBarsLookBack	maximumBarsLookBack	= MaximumBarsLookBack.TwoHundredFiftySix;
		/// <summary>
		/// Parallel to bufferSlots; one flag per bar marks whether a value was set there. Extend
		/// always adds to both lists together, so they keep the same length.
		/// </summary>
		private ArrayList				plotSlots			= null;
		private bool[]					plot				= null;
		#endregion

		/// <summary>
		/// Checks if the series has a value for the specified number of bars ago
		/// </summary>
		/// <param name="barsAgo">The number of bars ago</param>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		/// <returns>True if a value exists, otherwise false</returns>
		public bool ContainsValue(int barsAgo)
		{
			// Only the 256-bar mode bounds barsAgo, because further back the ring position holds a
			// newer bar. Negative barsAgo is not rejected here.
			if (maximumBarsLookBack== MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
				throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}",  slotSize - 1, barsAgo));
			
			// Displacement moves the read back further; for example CurrentBar 300, barsAgo 2 and
			// Displacement 3 give idx 295.
			int idx = indicator._BarsArray[0].CurrentBar - barsAgo - indicator.Displacement;
			// Grow storage before any update or read so slot idx >> 8 exists. A negative idx makes
			// Extend do nothing and then fails on the slot lookup.
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite) Extend(idx + 1);
			// Reading a bar the indicator has not processed yet makes it compute up to that bar
			// first, so the flag reflects the finished calculation.
			if (idx > indicator.LastBarProcessed) indicator.Update(idx);
		
			// In ring mode, for example idx 300 reads position 44, which is shared with bar 44.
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
			// This is the bar count of the primary bars series, not the number of values set;
			// unset bars count too.
			get { return indicator._BarsArray[0].CurrentBar + 1; }
		}
		#region Constructors
		/// <summary>
		/// Initializes the object with a maximumBarsLookBack value of 256 bars
		/// </summary>
		/// <param name="indicator"></param>
		/// <remarks>
		/// Increasing maximumBarsLookBack will cause slightly more system resources to be used.  When using an indicator as input into another indicator, set the
		/// maximumBarsLookBack on the secondary indicator to match the value of the inner indicator
		/// </remarks>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public DateTimeSeries(IndicatorBase indicator) : this(indicator, indicator.MaximumBarsLookBack) {}
		/// <summary>
		/// Initializes the DateTimeSeries object with maximumBarsLookBack set to the value of a MaximumBarsLookBack enum property
		/// </summary>
		/// <param name="indicator">The indicator associated with the series</param>
		/// <param name="maximumBarsLookBack">The maximumBarsLookBack value to use</param>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public DateTimeSeries(IndicatorBase indicator, MaximumBarsLookBack maximumBarsLookBack)
		{
			// we need to keep a copy to get access to running bar number
			this.indicator = indicator;
			// The mode is fixed at construction, because only one of the two storage layouts is
			// allocated.
			this.maximumBarsLookBack = maximumBarsLookBack;
			
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				bufferSlots = new ArrayList();
				plotSlots = new ArrayList();
			}
			else
			{
				buffer = new DateTime[slotSize];
				plot = new bool[slotSize];
			}

			// The series registers itself with its indicator's dataSeries list. With a null
			// indicator it is not registered, and every accessor that dereferences indicator will
			// fail.
			if (this.indicator != null)
				this.indicator.dataSeries.Add(this);
		}
		/// <summary>
		/// Initializes the DateTimeSeries object with a maximumBarsLookBack value of 256 bars
		/// </summary>
		/// <param name="column"></param>
		/// <remarks>
		/// Increasing maximumBarsLookBack will cause slightly more system resources to be used.  When using an indicator as input into another indicator, set the
		/// maximumBarsLookBack on the secondary indicator to match the value of the inner indicator
		/// </remarks>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public DateTimeSeries(ColumnBase column) : this(column.LeadIndicator, column.LeadIndicator.MaximumBarsLookBack) {}
		/// <summary>
		/// Initializes the DateTimeSeries object
		/// </summary>
		/// <param name="column">The column the DateTimeSeries applies to</param>
		/// <param name="maximumBarsLookBack">The maximumBarsLookBack value to use</param>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public DateTimeSeries(ColumnBase column, MaximumBarsLookBack maximumBarsLookBack) : this(column.LeadIndicator, maximumBarsLookBack) {}
		/// <summary>
		/// Initializes the DateTimeSeries object with a maximumBarsLookBack value of 256 bars
		/// </summary>
		/// <param name="strategy"></param>
		/// <remarks>
		/// Increasing maximumBarsLookBack will cause slightly more system resources to be used.  When using an indicator as input into another indicator, set the
		/// maximumBarsLookBack on the secondary indicator to match the value of the inner indicator
		/// </remarks>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public DateTimeSeries(StrategyBase strategy) : this(strategy.LeadIndicator, strategy.LeadIndicator.MaximumBarsLookBack) {}
		/// <summary>
		/// Initializes the DateTimeSeries object
		/// </summary>
		/// <param name="strategy">The strategy the DateTimeSeries applies to</param>
		/// <param name="maximumBarsLookBack">The maximumBarsLookBack value to use</param>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public DateTimeSeries(StrategyBase strategy, MaximumBarsLookBack maximumBarsLookBack) : this(strategy.LeadIndicator, maximumBarsLookBack) {}
		#endregion
		#region Methods

		/// <summary>
		/// Cleans up objects before they are reclaimed by the garbage collector
		/// </summary>
		public void Dispose()
		{
			// After Dispose every accessor throws NullReferenceException; the series is not
			// removed from the indicator's dataSeries list here.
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
			// Adds whole 256-bar slots until max bars fit; for example max 513 needs 3 slots. Each
			// new slot starts at default values with all flags false.
			while (max > bufferSlots.Count * slotSize)
			{
				bufferSlots.Add(new DateTime[slotSize]);
				plotSlots.Add(new Boolean[slotSize]);
			}
		}

		/// <summary>
		/// Gets the value at the specified bar index
		/// </summary>
		/// <param name="index">The bar index corresponding to the series user index</param>
		/// <remarks>
		/// Unlike the BuiltFrom data access this method takes the actual bar index as specified by the user and thus
		/// does not take the displacement into account
		/// </remarks>
		/// <returns>A DateTime value</returns>
		public DateTime Get(int index)
		{
			// index is an absolute bar number; only Displacement is subtracted, not CurrentBar.
			int idx = index - indicator.Displacement;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite) Extend(idx + 1);
			// Same lazy update as the indexer: bars past LastBarProcessed are computed before the
			// read.
			if (idx > indicator.LastBarProcessed) indicator.Update(idx);
			
			if (maximumBarsLookBack != MaximumBarsLookBack.Infinite)
				return buffer[idx & (slotSize - 1)];
			else
				return ((DateTime[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)];
		}

		/// <summary>
		/// the Indicator associated with this series
		/// </summary>
		public IndicatorBase Indicator
		{
			get { return indicator; }
		}

		/// <summary>
		/// Checks if the series has been plotted
		/// </summary>
		/// <param name="barIdx">The user specified bar index to check</param>
		/// <remarks>Will be true if a value has set at the previous barIdx</remarks>
		/// <returns>True if a value was set at the specified bar index, otherwise false</returns>
		public bool IsValidPlot(int barIdx)
		{
			// Same lookup as ContainsValue, but it takes an absolute bar index instead of barsAgo.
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

			// Unlike ContainsValue, Reset, Set and the indexer do not apply Displacement, so
			// writes go to the current bar itself.
			int idx = indicator._BarsArray[0].CurrentBar - barsAgo;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				// Storage is grown even for a reset so the slot exists before it is written.
				Extend(idx + 1);
				((DateTime[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = DateTime.Now;
				((Boolean[]) plotSlots[idx >> 8])[idx & (slotSize - 1)] = false;
			}
			else
			{
				// The cleared value is the current wall-clock time, not a fixed default; the
				// cleared flag is what marks the bar as unset.
				buffer[idx & (slotSize - 1)] = DateTime.Now;
				plot[idx & (slotSize - 1)] = false;
			}
		}

		/// <summary>
		/// Sets the value at the current bar index
		/// </summary>
		/// <param name="value"></param>
		public void Set(DateTime value)
		{
			// Set(value) writes at CurrentBar without bounds checks and without triggering an
			// indicator update.
			int idx = indicator._BarsArray[0].CurrentBar;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				Extend(idx + 1);
				((DateTime[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = value;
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
		public void Set(int barsAgo, DateTime value)
		{
			if ( maximumBarsLookBack== MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
				throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}",  slotSize - 1, barsAgo));

			int idx = indicator._BarsArray[0].CurrentBar - barsAgo;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				Extend(idx + 1);
				((DateTime[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = value;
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
			// Prints the stored value at the current bar as it is, without triggering an indicator
			// update, so it may show a stale or default value.
			int idx = indicator._BarsArray[0].CurrentBar;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite) Extend(idx + 1);
			return ((maximumBarsLookBack == MaximumBarsLookBack.Infinite ? ((DateTime[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] : buffer[idx & (slotSize - 1)])).ToString();
		}
		#endregion

		#region Indexers

		/// <summary>
		/// Gets/sets the DateTime value at the specified index
		/// </summary>
		public DateTime this[int barsAgo]
		{
			get
			{
				if (maximumBarsLookBack == MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
					throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}", slotSize - 1, barsAgo));

				// No Displacement here, unlike ContainsValue, so this[0] and ContainsValue(0) can
				// refer to different bars.
				int idx = indicator._BarsArray[0].CurrentBar - barsAgo;
				if (maximumBarsLookBack == MaximumBarsLookBack.Infinite) Extend(idx + 1);
				// Update is called only for bars past LastBarProcessed; earlier bars are read as
				// stored.
				if (idx > indicator.LastBarProcessed)
				indicator.Update(idx);

				if (maximumBarsLookBack != MaximumBarsLookBack.Infinite)
					return buffer[idx & (slotSize - 1)];
				else
					return ((DateTime[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)];
			}
			// The setter marks the bar as set exactly as Set(barsAgo, value) does; keep the two in
			// step.
			set
			{
				if (maximumBarsLookBack == MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
					throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}", slotSize - 1, barsAgo));

				int idx = indicator._BarsArray[0].CurrentBar - barsAgo;
				if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
				{
					Extend(idx + 1);
					((DateTime[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = value;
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

#region Using declarations
using System;
using System.Collections;
using VeltaLia.Indicator;
using VeltaLia.MarketAnalyzer;
using VeltaLia.Strategy;
using VeltaLia.Cbi;
#endregion

// This namespace holds series values classes
namespace VeltaLia.Data
{
	/// <summary>
	/// A dataseries that holds long values
	/// </summary>
	public class LongSeries : IDisposable
	{
		#region Private Values
		/// <summary>
		/// Must remain 256 for the &gt;&gt; 8 and &amp; 255 slot math.
		/// </summary>
		private const int						slotSize		= 256;
		/// <summary>
		/// Infinite mode only: long[256] slots added on demand, never removed.
		/// </summary>
		private ArrayList				bufferSlots		= null;
		/// <summary>
		/// 256-bar mode only: a ring buffer indexed by idx &amp; 255.
		/// </summary>
		private long[]					buffer				= null;
		private IndicatorBase		indicator			= null;
		private MaximumBarsLookBack	maximumBarsLookBack	= MaximumBarsLookBack.TwoHundredFiftySix;
		/// <summary>
		/// Per-bar set flags, always the same length as bufferSlots.
		/// </summary>
		private ArrayList				plotSlots			= null;
		private bool[]					plot				= null;
		#endregion

		/// <summary>
		/// Checks if the series has a value for the specified number of bars ago
		/// </summary>
		/// <param name="barsAgo">The number of bars ago</param>
		/// <returns>True if a value exists, otherwise false</returns>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public bool ContainsValue(int barsAgo)
		{
			// Only ring mode limits barsAgo; negative values are not checked.
			if (maximumBarsLookBack== MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
				throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}",  slotSize - 1, barsAgo));
			
			// For example CurrentBar 300, barsAgo 2 and Displacement 3 give idx 295.
			int idx = indicator._BarsArray[0].CurrentBar - barsAgo - indicator.Displacement;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite) Extend(idx + 1);
			// Forces computation up to idx before reading the flag.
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
			// Bars on the primary series plus one, whether set or not.
			get { return indicator._BarsArray[0].CurrentBar + 1; }
		}

		/// <summary>
		/// Cleans up objects before they are reclaimed by the garbage collector
		/// </summary>
		public void Dispose()
		{
			// Every accessor fails afterwards because indicator is null.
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
			// For example max 600 needs 3 slots, which cover 768 bars.
			while (max > bufferSlots.Count * slotSize)
			{
				bufferSlots.Add(new long[slotSize]);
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
		/// <returns>A long value</returns>
		public long Get(int index)
		{
			// Only Displacement is subtracted from the absolute index.
			int idx = index - indicator.Displacement;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite) Extend(idx + 1);
			// Bars past LastBarProcessed are computed before the read.
			if (idx > indicator.LastBarProcessed) indicator.Update(idx);
			
			if (maximumBarsLookBack != MaximumBarsLookBack.Infinite)
				return buffer[idx & (slotSize - 1)];
			else
				return ((long[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)];
		}

		/// <summary>
		/// The indicator associated with this LongSeries object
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
			// Absolute-index form of ContainsValue.
			int idx = barIdx - indicator.Displacement;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite) Extend(idx + 1);
			if (idx > indicator.LastBarProcessed) indicator.Update(idx);
		
			if (maximumBarsLookBack != MaximumBarsLookBack.Infinite)
				return plot[idx & (slotSize - 1)];
			else
				return ((bool[]) plotSlots[idx >> 8])[idx & (slotSize - 1)];
		}
		#region Constructors
		/// <summary>
		/// Initializes the LongSeries object with a maximumBarsLookBack value of 256 bars
		/// </summary>
		/// <param name="indicator"></param>
		/// <remarks>
		/// Increasing maximumBarsLookBack will cause slightly more system resources to be used.  When using an indicator as input into another indicator, set the
		/// maximumBarsLookBack on the secondary indicator to match the value of the inner indicator
		/// </remarks>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public LongSeries(IndicatorBase indicator) : this(indicator, indicator.MaximumBarsLookBack) {}
		/// <summary>
		/// Initializes the LongSeries object with maximumBarsLookBack set to the value of a MaximumBarsLookBack enum property
		/// </summary>
		/// <param name="indicator">The indicator associated with the series</param>
		/// <param name="maximumBarsLookBack">The maximumBarsLookBack value to use</param>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public LongSeries(IndicatorBase indicator, MaximumBarsLookBack maximumBarsLookBack)
		{
			// we need to keep a copy to get access to running bar number
			this.indicator = indicator;
			// Fixed at construction; the other layout stays null.
			this.maximumBarsLookBack = maximumBarsLookBack;
			
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				bufferSlots = new ArrayList();
				plotSlots = new ArrayList();
			}
			else
			{
				buffer = new long[slotSize];
				plot = new bool[slotSize];
			}

			// A null indicator is not registered, but the accessors will still dereference it.
			if (this.indicator != null)
				this.indicator.dataSeries.Add(this);
		}
		/// <summary>
		/// Initializes the LongSeries object with a maximumBarsLookBack value of 256 bars
		/// </summary>
		/// <param name="column"></param>
		/// <remarks>
		/// Increasing maximumBarsLookBack will cause slightly more system resources to be used.  When using an indicator as input into another 
		/// indicator , set the maximumBarsLookBack on the secondary indicator to match the value of the inner indicator
		/// </remarks>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public LongSeries(ColumnBase column) : this(column.LeadIndicator, column.LeadIndicator.MaximumBarsLookBack) {}
		/// <summary>
		/// Initializes the LongSeries object
		/// </summary>
		/// <param name="column">The column the LongSeries applies to</param>
		/// <param name="maximumBarsLookBack">The maximumBarsLookBack value to use</param>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public LongSeries(ColumnBase column, MaximumBarsLookBack maximumBarsLookBack) : this(column.LeadIndicator, maximumBarsLookBack) {}
		/// <summary>
		/// Initializes the LongSeries object with a maximumBarsLookBack value of 256 bars
		/// </summary>
		/// <param name="strategy"></param>
		/// <remarks>
		/// Increasing maximumBarsLookBack will cause slightly more system resources to be used.  When using an indicator as input into another indicator, set the
		/// maximumBarsLookBack on the secondary indicator to match the value of the inner indicator
		/// </remarks>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public LongSeries(StrategyBase strategy) : this(strategy.LeadIndicator, strategy.LeadIndicator.MaximumBarsLookBack) {}
		/// <summary>
		/// Initializes the LongSeries object
		/// </summary>
		/// <param name="strategy">The strategy the LongSeries applies to</param>
		/// <param name="maximumBarsLookBack">The maximumBarsLookBack value to use</param>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public LongSeries(StrategyBase strategy, MaximumBarsLookBack maximumBarsLookBack) : this(strategy.LeadIndicator, maximumBarsLookBack) {}
		#endregion
		#region Methods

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

			// No Displacement on writes.
			int idx = indicator._BarsArray[0].CurrentBar - barsAgo;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				Extend(idx + 1);
				((long[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = 0;
				((Boolean[]) plotSlots[idx >> 8])[idx & (slotSize - 1)] = false;
			}
			else
			{
				// Stores 0 and clears the flag, so a reset bar reads as unset.
				buffer[idx & (slotSize - 1)] = 0;
				plot[idx & (slotSize - 1)] = false;
			}
		}

		/// <summary>
		/// Sets the value at the current bar index
		/// </summary>
		/// <param name="value"></param>
		public void Set(long value)
		{
			// Writes the current bar without an update or a range check.
			int idx = indicator._BarsArray[0].CurrentBar;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				Extend(idx + 1);
				((long[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = value;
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
		public void Set(int barsAgo, long value)
		{
			if ( maximumBarsLookBack== MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
				throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}",  slotSize - 1, barsAgo));

			// In ring mode the position wraps every 256 bars.
			int idx = indicator._BarsArray[0].CurrentBar - barsAgo;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				Extend(idx + 1);
				((long[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = value;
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
			// Prints without triggering an update.
			int idx = indicator._BarsArray[0].CurrentBar;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite) Extend(idx + 1);
			return ((maximumBarsLookBack == MaximumBarsLookBack.Infinite ? ((long[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] : buffer[idx & (slotSize - 1)])).ToString();
		}
		#endregion

		#region Indexers

		/// <summary>
		/// Gets/sets the long value at the specified index
		/// </summary>
		public long this[int barsAgo]
		{
			get
			{
				if (maximumBarsLookBack == MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
					throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}", slotSize - 1, barsAgo));

				// Displacement is not applied, unlike ContainsValue.
				int idx = indicator._BarsArray[0].CurrentBar - barsAgo;
				if (maximumBarsLookBack == MaximumBarsLookBack.Infinite) Extend(idx + 1);
				// Only unprocessed bars trigger Update.
				if (idx > indicator.LastBarProcessed)
					indicator.Update(idx);

				if (maximumBarsLookBack != MaximumBarsLookBack.Infinite)
					return buffer[idx & (slotSize - 1)];
				else
					return ((long[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)];
			}
			set
			{
				if (maximumBarsLookBack == MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
					throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}", slotSize - 1, barsAgo));

				// Must set the flag just as Set(barsAgo, value) does.
				int idx = indicator._BarsArray[0].CurrentBar - barsAgo;
				if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
				{
					Extend(idx + 1);
					((long[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = value;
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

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
	/// A dataseries that holds float values
	/// </summary>
	public class FloatSeries : IDisposable
	{
		#region Private Values
		/// <summary>
		/// Power-of-two slot size: slot = idx &gt;&gt; 8 and position = idx &amp; 255 depend on it
		/// being 256.
		/// </summary>
		private const int						slotSize		= 256;
		/// <summary>
		/// Infinite mode only: a growing list of float[256] slots, never trimmed.
		/// </summary>
		private ArrayList				bufferSlots		= null;
		/// <summary>
		/// 256-bar mode only: a ring buffer, so bar idx overwrites bar idx - 256.
		/// </summary>
		private float[]					buffer				= null;
		private IndicatorBase		indicator			= null;
		private MaximumBarsLookBack	maximumBarsLookBack	= MaximumBarsLookBack.TwoHundredFiftySix;
		/// <summary>
		/// One flag per bar marking whether it was set; always grown together with bufferSlots.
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
				bufferSlots.Add(new float[slotSize]);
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
		public FloatSeries(IndicatorBase indicator) : this(indicator, indicator.MaximumBarsLookBack) {}
		/// <summary>
		/// Initializes the object with maximumBarsLookBack set to the value of a MaximumBarsLookBack enum property
		/// </summary>
		/// <param name="indicator">The indicator associated with the object</param>
		/// <param name="maximumBarsLookBack">The lookback value to use</param>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public FloatSeries(IndicatorBase indicator, MaximumBarsLookBack maximumBarsLookBack)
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
				buffer = new float[slotSize];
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
		public FloatSeries(ColumnBase column) : this(column.LeadIndicator, column.LeadIndicator.MaximumBarsLookBack) {}
		/// <summary>
		/// Initializes the object
		/// </summary>
		/// <param name="column">The column associated with the object</param>
		/// <param name="maximumBarsLookBack">The lookback value to use</param>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public FloatSeries(ColumnBase column, MaximumBarsLookBack maximumBarsLookBack) : this(column.LeadIndicator, maximumBarsLookBack) {}
		/// <summary>
		/// Initializes the object with a maximumBarsLookBack value of 256 bars
		/// </summary>
		/// <param name="strategy"></param>
		/// <remarks>
		/// Increasing maximumBarsLookBack will cause slightly more system resources to be used.  When using an indicator as input into another indicator , set the
		/// maximumBarsLookBack on the secondary indicator to match the value of the inner indicator
		/// </remarks>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public FloatSeries(StrategyBase strategy) : this(strategy.LeadIndicator, strategy.LeadIndicator.MaximumBarsLookBack) {}
		/// <summary>
		/// Initializes the object with maximumBarsLookBack set to the value of a MaximumBarsLookBack enum property
		/// </summary>
		/// <param name="strategy">The strategy associated with the object</param>
		/// <param name="maximumBarsLookBack">The lookback value to use</param>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public FloatSeries(StrategyBase strategy, MaximumBarsLookBack maximumBarsLookBack) : this(strategy.LeadIndicator, maximumBarsLookBack) {}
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
		/// <returns>A float value</returns>
		public float Get(int index)
		{
			// The absolute bar index is shifted by Displacement only.
			int idx = index - indicator.Displacement;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite) Extend(idx + 1);
			// Bars past LastBarProcessed are computed before the read.
			if (idx > indicator.LastBarProcessed) indicator.Update(idx);
			
			if (maximumBarsLookBack != MaximumBarsLookBack.Infinite)
				return buffer[idx & (slotSize - 1)];
			else
				return ((float[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)];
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
				((float[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = 0;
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
		public void Set(float value)
		{
			// Writes the current bar with no range check and no indicator update.
			int idx = indicator._BarsArray[0].CurrentBar;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				Extend(idx + 1);
				((float[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = value;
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
		public void Set(int barsAgo, float value)
		{
			if ( maximumBarsLookBack== MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
				throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}",  slotSize - 1, barsAgo));

			// In ring mode idx & 255 wraps; for example idx 260 writes position 4.
			int idx = indicator._BarsArray[0].CurrentBar - barsAgo;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				Extend(idx + 1);
				((float[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = value;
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
			return ((maximumBarsLookBack == MaximumBarsLookBack.Infinite ? ((float[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] : buffer[idx & (slotSize - 1)])).ToString();
		}
		#endregion

		#region Indexers

		/// <summary>
		/// Gets/sets the float value at the specified index
		/// </summary>
		public float this[int barsAgo]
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
					return ((float[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)];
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
					((float[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = value;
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

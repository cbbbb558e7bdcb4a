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
	/// A dataseries that holds int values
	/// </summary>
	public class IntSeries : IDisposable
	{
		#region Private Values
		/// <summary>
		/// Must stay 256 to match the &gt;&gt; 8 and &amp; 255 indexing used throughout.
		/// </summary>
		private const int						slotSize		= 256;
		/// <summary>
		/// Infinite mode only: a growing list of int[256] slots.
		/// </summary>
		private ArrayList				bufferSlots		= null;
		/// <summary>
		/// 256-bar mode only: a ring buffer, so bars 256 apart share a position.
		/// </summary>
		private int[]						buffer				= null;
		private IndicatorBase		indicator			= null;
		private MaximumBarsLookBack	maximumBarsLookBack	= MaximumBarsLookBack.TwoHundredFiftySix;
		/// <summary>
		/// Set flags per bar, always grown together with bufferSlots.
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
			// Bounds are checked only in ring mode; negative barsAgo is not rejected.
			if (maximumBarsLookBack== MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
				throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}",  slotSize - 1, barsAgo));
			
			// For example CurrentBar 10, barsAgo 0 and Displacement 2 give idx 8.
			int idx = indicator._BarsArray[0].CurrentBar - barsAgo - indicator.Displacement;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite) Extend(idx + 1);
			// Computes the indicator up to idx before the flag is read.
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
			// This is the bar count of the primary bars, not the number of values set.
			get { return indicator._BarsArray[0].CurrentBar + 1; }
		}
		/// <summary>
		/// Cleans up objects before they are reclaimed by the garbage collector
		/// </summary>
		public void Dispose()
		{
			// Accessors throw after this; the series stays in the indicator's dataSeries list.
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
			// For example max 256 fits one slot, and 257 adds a second.
			while (max > bufferSlots.Count * slotSize)
			{
				bufferSlots.Add(new int[slotSize]);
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
		/// <returns>A int value</returns>
		public int Get(int index)
		{
			// Absolute bar index minus Displacement.
			int idx = index - indicator.Displacement;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite) Extend(idx + 1);
			// Lazily brings the indicator up to idx.
			if (idx > indicator.LastBarProcessed) indicator.Update(idx);
			
			if (maximumBarsLookBack != MaximumBarsLookBack.Infinite)
				return buffer[idx & (slotSize - 1)];
			else
				return ((int[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)];
		}

		/// <summary>
		/// the Indicator associated with this series
		/// </summary>
		public IndicatorBase Indicator
		{
			get { return indicator; }
		}
		#region Constructors
		/// <summary>
		/// Initializes the IntSeries object with a maximumBarsLookBack value of 256 bars
		/// </summary>
		/// <param name="indicator"></param>
		/// <remarks>
		/// Increasing maximumBarsLookBack will cause slightly more system resources to be used.  When using an indicator as input into another indicator, set the
		/// maximumBarsLookBack on the secondary indicator to match the value of the inner indicator
		/// </remarks>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public IntSeries(IndicatorBase indicator) : this(indicator, indicator.MaximumBarsLookBack) {}
		/// <summary>
		/// Initializes the IntSeries object with maximumBarsLookBack set to the value of a MaximumBarsLookBack enum property
		/// </summary>
		/// <param name="indicator">The indicator associated with the series</param>
		/// <param name="maximumBarsLookBack">The maximumBarsLookBack value to use</param>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public IntSeries(IndicatorBase indicator, MaximumBarsLookBack maximumBarsLookBack)
		{
			// we need to keep a copy to get access to running bar number
			this.indicator = indicator;
			// Fixed for the lifetime of the series; only one storage layout exists.
			this.maximumBarsLookBack = maximumBarsLookBack;
			
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				bufferSlots = new ArrayList();
				plotSlots = new ArrayList();
			}
			else
			{
				buffer = new int[slotSize];
				plot = new bool[slotSize];
			}

			// Registration is skipped when there is no indicator, though accessors still require
			// one.
			if (this.indicator != null)
				this.indicator.dataSeries.Add(this);
		}
		/// <summary>
		/// Initializes the IntSeries object with a maximumBarsLookBack value of 256 bars
		/// </summary>
		/// <param name="column"></param>
		/// <remarks>
		/// Increasing maximumBarsLookBack will cause slightly more system resources to be used.  When using an indicator as input into another indicator, set the
		/// maximumBarsLookBack on the secondary indicator to match the value of the inner indicator
		/// </remarks>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public IntSeries(ColumnBase column) : this(column.LeadIndicator, column.LeadIndicator.MaximumBarsLookBack) {}
		/// <summary>
		/// Initializes the IntSeries object
		/// </summary>
		/// <param name="column">The column the IntSeries applies to</param>
		/// <param name="maximumBarsLookBack">The maximumBarsLookBack value to use</param>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public IntSeries(ColumnBase column, MaximumBarsLookBack maximumBarsLookBack) : this(column.LeadIndicator, maximumBarsLookBack) {}
		/// <summary>
		/// Initializes the IntSeries object with a maximumBarsLookBack value of 256 bars
		/// </summary>
		/// <param name="strategy"></param>
		/// <remarks>
		/// Increasing maximumBarsLookBack will cause slightly more system resources to be used.  When using an indicator as input into another indicator, set the
		/// maximumBarsLookBack on the secondary indicator to match the value of the inner indicator
		/// </remarks>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public IntSeries(StrategyBase strategy) : this(strategy.LeadIndicator, strategy.LeadIndicator.MaximumBarsLookBack) {}
		/// <summary>
		/// Initializes the IntSeries object
		/// </summary>
		/// <param name="strategy">The strategy the IntSeries applies to</param>
		/// <param name="maximumBarsLookBack">The maximumBarsLookBack value to use</param>
		/// <seealso cref="VeltaLia.Cbi.MaximumBarsLookBack"/>
		public IntSeries(StrategyBase strategy, MaximumBarsLookBack maximumBarsLookBack) : this(strategy.LeadIndicator, maximumBarsLookBack) {}
		#endregion
		#region Methods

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

			// Writes skip Displacement.
			int idx = indicator._BarsArray[0].CurrentBar - barsAgo;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				Extend(idx + 1);
				((int[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = 0;
				((Boolean[]) plotSlots[idx >> 8])[idx & (slotSize - 1)] = false;
			}
			else
			{
				// 0 with a cleared flag; the flag tells a reset bar apart from a real 0.
				buffer[idx & (slotSize - 1)] = 0;
				plot[idx & (slotSize - 1)] = false;
			}
		}

		/// <summary>
		/// Sets the value at the current bar index
		/// </summary>
		/// <param name="value"></param>
		public void Set(int value)
		{
			// No bounds check and no update; writes at CurrentBar.
			int idx = indicator._BarsArray[0].CurrentBar;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				Extend(idx + 1);
				((int[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = value;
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
		public void Set(int barsAgo, int value)
		{
			if ( maximumBarsLookBack== MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
				throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}",  slotSize - 1, barsAgo));

			int idx = indicator._BarsArray[0].CurrentBar - barsAgo;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
			{
				Extend(idx + 1);
				((int[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = value;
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
			// Reads the stored value without triggering an update.
			int idx = indicator._BarsArray[0].CurrentBar;
			if (maximumBarsLookBack == MaximumBarsLookBack.Infinite) Extend(idx + 1);
			return ((maximumBarsLookBack == MaximumBarsLookBack.Infinite ? ((int[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] : buffer[idx & (slotSize - 1)])).ToString();
		}
		#endregion

		#region Indexers

		/// <summary>
		/// Gets/sets the int value at the specified index
		/// </summary>
		public int this[int barsAgo]
		{
			get
			{
				if (maximumBarsLookBack == MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
					throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}", slotSize - 1, barsAgo));

				// No Displacement here, unlike ContainsValue.
				int idx = indicator._BarsArray[0].CurrentBar - barsAgo;
				if (maximumBarsLookBack == MaximumBarsLookBack.Infinite) Extend(idx + 1);
				if (idx > indicator.LastBarProcessed)
					indicator.Update(idx);

				if (maximumBarsLookBack != MaximumBarsLookBack.Infinite)
					return buffer[idx & (slotSize - 1)];
				else
					return ((int[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)];
			}
			set
			{
				if (maximumBarsLookBack == MaximumBarsLookBack.TwoHundredFiftySix && barsAgo >= slotSize)
					throw new ArgumentException(string.Format("barsAgo needed to be between 0 and {0} but was {1}", slotSize - 1, barsAgo));

				// In ring mode this overwrites whatever bar shared the position 256 bars earlier.
				int idx = indicator._BarsArray[0].CurrentBar - barsAgo;
				if (maximumBarsLookBack == MaximumBarsLookBack.Infinite)
				{
					Extend(idx + 1);
					((int[]) bufferSlots[idx >> 8])[idx & (slotSize - 1)] = value;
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

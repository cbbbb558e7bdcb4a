#region Using declarations
using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Gui.Design;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Represents a class which can be used to optimize the parameters of a given strategy.
	/// </summary>
	public abstract class OptimizationMethod : ICloneable, IDisposable
	{
		private StrategyBase	activeStrategy;
		private bool[]			activeThreads;
		private ArrayList		barsCache			= new ArrayList();
		private bool			done;
		internal bool			hadException;
		private ParameterCollection	parameters			= new ParameterCollection();
		private bool			randomWalk;
		private StrategyCollection	strategies			= new StrategyCollection();
		private object[]		syncThreads			= new object[0];
		
		/// <summary>
		/// Creates a copy of this OptimizationMethod.
		/// </summary>
		/// <returns>A copy of this OptimizationMethod.</returns>
		public abstract object Clone();

		/// <summary>
		/// Gets the number of iterations that the optimizer must perform.
		/// </summary>
		public abstract int Iterations { get; }
		
		/// <summary>
		/// This method is called when a strategy is optimized.
		/// </summary>
		public abstract void Optimize();
		
		/// <summary>
		/// Releases resources held by the OptimizationMethod.
		/// </summary>
		public virtual void Dispose()
		{
			// Iterates a copy so that a Dispose which changes the collection does not break the
			// loop; a failing strategy is flagged and logged, and the rest are still disposed.
			foreach (StrategyBase strat in Strategies.Clone() as StrategyCollection)
			{
				try
				{
					strat.Dispose();
				}
				catch (Exception ex)
				{
					strat.hadException = true;
					strat.LogAndPrint("Error on calling 'Dispose' method for strategy '" + strat.GetType().Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy);
				}
			} 
			
			// Bars loaded for other period values during data-series optimization are owned here
			// and released once the strategies are gone.
			foreach (Bars bars in barsCache)
			{
				if (bars != null)
					bars.Dispose();
			}
			barsCache.Clear();
		}

		/// <summary>
		/// Gets called before <b>Optimize</b> is called.  Information about the strategy 
		/// that is being optimized is available in <b>Strategy</b>.  Use this method
		/// to perform optimizer initialization; that is common to all Optimize calls.
		/// </summary>
		public virtual void Initialize()
		{
		}

		/// <summary>
		/// Keeps strategy.strategiesByPerformance sorted by PerformanceValue, highest first, and
		/// capped at KeepBestResults. A run whose Parameters equal an existing entry is dropped, so
		/// the same results are never disposed twice.
		/// </summary>
		private void InsertStrategyByPerformance(StrategyBase strategy, StrategyBase toInsert)
		{
			lock (strategy.strategiesByPerformance)
			{
				// don't add it if it's already present to prevent multiple strat disposals.
				// check on parameters object to make sure that they are actual duplicates with
				// same parameters, but are a different instance
				int j;
				for (j = 0; j < strategy.strategiesByPerformance.Count; j++)
				{
					if( toInsert.Parameters.Equals((strategy.strategiesByPerformance[j] as StrategyBase).Parameters) )
						return;
				}
			
				bool inserted = false;
				
				//find out where we need to place it
				int i;
				
				// Stops at the first entry that is not strictly better, so a tie goes ahead of
				// older equal scores. Example: scores 9, 5, 3 and a new 5 gives 9, 5(new), 5, 3.
				for (i = 0; i < strategy.strategiesByPerformance.Count; i++)
					if (!((strategy.strategiesByPerformance[i] as StrategyBase).PerformanceValue > toInsert.PerformanceValue))
						break;

				//place stc 
				if (i <= strategy.strategiesByPerformance.Count - 1)
				{
					strategy.strategiesByPerformance.Insert(i, toInsert);
					inserted = true;
				}
				
				if (!inserted)
					strategy.strategiesByPerformance.Add(toInsert);
				
				// Only one entry is removed per insert, which holds the cap because each call adds
				// at most one.
				if (strategy.strategiesByPerformance.Count > strategy.KeepBestResults)
					strategy.strategiesByPerformance.RemoveAt(strategy.strategiesByPerformance.Count - 1);

				// always dispose the second entry to keep one optimized strat up front
				if (strategy.strategiesByPerformance.Count > 1)
				{
					// Entry 1 is disposed on every insert so that only the top run keeps its
					// resources; a failure is flagged on the strategy and logged instead of
					// thrown.
					try
					{
						(strategy.strategiesByPerformance[1] as StrategyBase).Dispose();
					}
					catch (Exception ex)
					{
						strategy.hadException = true;
						strategy.LogAndPrint("Error on calling 'Dispose' method for strategy '" + strategy.strategiesByPerformance[1].GetType().Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy);
					}
					// the strategy in 'strategiesByPerformance[0]' is kept for the user, so don't dispose that
					if (toInsert != activeStrategy.strategiesByPerformance[0] as StrategyBase)
					{
						// The inserted run is disposed unless it became the new leader of the
						// active strategy's list, which stays intact for the user.
						try
						{
							toInsert.Dispose();
						}
						catch (Exception ex)
						{
							activeStrategy.hadException = true;
							activeStrategy.LogAndPrint("Error on calling 'Dispose' method for strategy '" + activeStrategy.GetType().Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether iterations may run on multiple threads.
		/// </summary>
		public virtual bool MultiThreadSupport
		{
			// Parallel runs need a strategy that allows them and more than one enabled processor;
			// with one processor everything runs on the calling thread.
			get {return Strategy != null && Strategy.MultiThreadSupport && Cbi.Globals.ProcessorsEnabled > 1;}
		}
		
		/// <summary>
		/// Gets or sets the list of parameters to optimize in a strategy.
		/// </summary>
		public ParameterCollection Parameters
		{
			get { return parameters; }
			set { parameters = value; }
		}
	
		/// <summary>
		/// Gets a value indicating whether random walk optimization is used.
		/// </summary>
		public virtual bool RandomWalk
		{
			get { return randomWalk; }        
		}
		
		/// <summary>
		/// Called by framework to invoke optimization.  This method sets
		/// up each strategy for optimization and calls <b>Optimize</b>.
		/// </summary>
		public void Run()
		{
			// With no strategies there is nothing to set up or optimize.
			if (Strategies.Count == 0)
				return;
			
			foreach (StrategyBase strategy in Strategies)
			{
				if (Gui.Globals.Progress.Aborted)
					return;						
				strategy.SetUp();

				// When the data series is optimized, the bars period becomes parameter 0, ahead of
				// the user parameters, and the strategy starts at the minimum period. Parameters
				// named "\t" are left out of the rebuilt list.
				if (strategies[0].OptimizeDataSeries)
				{
					ParameterCollection newParameters = new ParameterCollection();
					newParameters.Add(strategy.BarsPeriodParameter.Clone() as Parameter);
					foreach (Parameter parameter in Parameters)
					{
						if (parameter.Name == "\t")
							continue;
						newParameters.Add(parameter.Clone() as Parameter);
					}
					Parameters = newParameters;
					
					strategy.Parameters = Parameters.Clone() as ParameterCollection;
					strategy.BarsPeriodParameter.Value = strategy.BarsPeriodParameter.Min;
				}
			}

			foreach (StrategyBase strat in Strategies)
			{
				if (Gui.Globals.Progress.Aborted)
					break;						
						
				//call optimizer
				try
				{
					// Strategies without an optimizer get the type found under that full name in
					// the loaded assemblies.
					if (strat.OptimizationMethod == null)
					{	
						Type type = Cbi.Globals.Assemblies.GetType("VeltaLia.Strategy.DefaultOptimizationMethod");
						strat.OptimizationMethod = type.Assembly.CreateInstance(type.FullName) as OptimizationMethod;
					}
					
					activeStrategy = strat;
		
					done = false;
					activeStrategy.TimeElapsedOptimizer = new TimeSpan(0);
					
					// Optimize runs on a pool thread while this loop keeps pumping UI messages.
					// The loop ends only when WaitForIterationsCompleted sets done, so each
					// Optimize must call it.
					ThreadPool.QueueUserWorkItem(new WaitCallback(OptimizeInThread));
					// Let the thread run in the background, but stay responsive to UI
					while (!done)
					{
						Thread.Sleep(100);
						Application.DoEvents();
					}
					// Time from parallel runs is summed per thread, so it is divided by the
					// processor count. Example: 40 s of summed work on 4 processors shows as 10 s.
					activeStrategy.TimeElapsedOptimizer = new TimeSpan(activeStrategy.TimeElapsedOptimizer.Ticks / Cbi.Globals.ProcessorsEnabled);
				}
				catch (Exception ex)
				{
					strat.LogAndPrint("Failed to call method 'Optimize' for optimizer '" + GetType().Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy);
					return;
				}

				// An aggregated strategy runs all instruments in one pass, so its first entry
				// covers the whole set.
				if (strat.Aggregated)
					break;
			}
		}

		private void OptimizeInThread(object state)
		{
			Optimize();
		}
		
		/// <summary>
		/// Called by <b>Optimize</b> to execute an iteration.
		/// This method is not thread safe.
		/// </summary>
		/// <returns>A value representing the performance of the iteration.  The higher the value (determined by the OptimizationMethod), the better the performance during this iteration.</returns>
		public double RunIteration()
		{
			// Advances the progress bar once per iteration and pumps UI messages between runs.
			double val = RunIteration(Parameters);
			
			Gui.Globals.Progress.PerformStep();
			Application.DoEvents();
			return val;
		}
		
		/// <summary>
		/// Executes an iteration with the parameters.
		/// </summary>
		/// <param name="currentParameters">Parameters to use</param>
		/// <returns></returns>
		private double RunIteration(ParameterCollection currentParameters)
		{
			// After any failure every later iteration scores 0 without running.
			if (hadException == true)
				return 0;

			// in the case of barsperiod we coult reuse the strategy, but we can't because :
			// - the test period could've changed
			// - calling OnBarUpdate on a strategy with previous bars settings (and thus datapoints) could lead to strange results
			// - cloning the strategy, to preserve orderids, bars etc doesn't work anymore either, because parameters wouldn't be 
			// 		correctly copied back = wrong results and lots of maintainence / bug fixes
            
			double perfVal = 0;
			
			// Aggregated mode backtests every strategy with the same parameters and scores their
			// merged performance as one result.
			if (Strategies[0].Aggregated)
			{
				ArrayList	performances			= new ArrayList();
				StrategyBase aggregatedStrategy		= Strategies[0].Clone() as StrategyBase;
				ArrayList	tradesToAdd				= new ArrayList();
				foreach (StrategyBase strategy in Strategies)
				{
					if (Gui.Globals.Progress.Aborted)
						break;
					
					StrategyBase strat = RunIteration(strategy, currentParameters);
					
					if (strategy.hadException)
					{
						hadException = true;
						break;
					}

					if (strat != null)
						aggregatedStrategy.MergePerformance(strat);
					performances.Add(strat);
				}
				
				tradesToAdd.Sort(new SystemPerformance.CompareExitTime());
				foreach (Trade trade in tradesToAdd)
					aggregatedStrategy.Performance.Add(trade);
				
				try
				{
					perfVal = aggregatedStrategy.OptimizationType.GetPerformanceValue(aggregatedStrategy.Performance);
					aggregatedStrategy.OptimizationType.Strategy = null;
				}
				catch (Exception ex)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to call 'GetPerformanceValue' method for optimization type class '" + aggregatedStrategy.OptimizationType.GetType().Name + "': " + ex.Message, LogLevel.Error));
				}
				
				// ok, the other ones can be added now
				for (int i = 0; i < performances.Count; i++)
				{
					// Every aggregated run is stored with the shared score so the lists of all
					// instruments stay in step.
					if (i >= Strategies.Count)
						break;
					if (performances[i] == null)
						continue;
					(performances[i] as StrategyBase).PerformanceValue = perfVal;
					InsertStrategyByPerformance(Strategies[i], performances[i] as StrategyBase);
				}
			}
			else
			{
				StrategyBase strat = RunIteration(activeStrategy, currentParameters);
				
				if (activeStrategy.hadException)
					hadException = true;
				else if (strat != null)
					perfVal = strat.PerformanceValue;
				
				if (strat != null)
					InsertStrategyByPerformance(activeStrategy, strat);
			}
			return perfVal;
		}

		/// <summary>
		/// Called by <b>RunIteration</b>, but can also be called by a subclass that
		/// wants to perform multi-threaded optimization. This method is thread safe and is 
		/// recommended for multi-thread subclasses.
		/// </summary>
		/// <param name="iterationComplete"></param>
		/// <param name="state"></param>
		public void RunIteration(IterationComplete iterationComplete, object state)
		{
			// Parallel path: waits for a free slot, up to one per enabled processor, then queues
			// the run with its own copy of Parameters, because the caller keeps changing the
			// original for the next iteration.
			if (MultiThreadSupport)
			{
				lock (syncThreads)
				{
					int	threadIndex = -1;
					// The first call creates the slot table and takes slot 0 without searching.
					if (activeThreads == null)
					{
						activeThreads = new bool[Cbi.Globals.ProcessorsEnabled];
						for (int i = 0; i < activeThreads.Length; i++)
							activeThreads[i] = false;
						threadIndex = 0;
					}
					else
					{
						// Monitor.Wait releases syncThreads until RunIterationInThread frees a
						// slot and pulses, then the search starts again.
						while (threadIndex < 0)
						{
							//Find the next available thread
							for (int i = 0; i < activeThreads.Length; i++)
							{
								if (!activeThreads[i])
								{
									threadIndex = i;
									break;
								}
								else if(i == activeThreads.Length - 1)
								{
									// not found
									Monitor.Wait(syncThreads);
									break;
								}
							}
						}
					}
					
					activeThreads[threadIndex] = true;
					ThreadPool.QueueUserWorkItem(new WaitCallback(RunIterationInThread), new object[] {threadIndex, Parameters.Clone(), iterationComplete, state});
				}
			}
			else
			{
				// Serial path: the run finishes before the callback is invoked.
				double val = RunIteration();
				if (iterationComplete != null)
					iterationComplete(state, val);
			}
			
		}
		
		/// <summary>
		/// Copies the parameter values onto the strategy, then backtests a clone on a bars array
		/// chosen for this run and returns that clone. Returns null if the strategy has already
		/// failed or setting parameters fails. The clone is disposed before it is returned, so only
		/// its results are valid.
		/// </summary>
		private StrategyBase RunIteration(StrategyBase strategy, ParameterCollection currentParameters)
		{
			if (strategy.hadException == true)
				return null;
			
			StrategyBase clonedStrategy = null;
			
			// The lock makes setting the parameters and cloning one step, so parallel runs do not
			// mix each other's values. Values are matched by index, so currentParameters must be
			// in the same order as strategy.Parameters.
			lock(strategy)
			{
				strategy.SetInput(null);
				
				try
				{
					// Set the parameters for the strategy
					for (int i = 0; i < currentParameters.Count; i++)
					{
						strategy.Parameters[i].ValueSerializable = currentParameters[i].ValueSerializable;
						//only simple types (see ExpressionsEditor.cs for additional types)
						if (
							currentParameters[i].ParameterType == typeof(int) || 
							currentParameters[i].ParameterType == typeof(double)
							)
							strategy.Parameters[i].SetPropertyValue(strategy);									
					}
				}
				catch (Exception ex)
				{
					strategy.LogAndPrint("Error in setting strategy parameters: " + ex.Message, LogLevel.Alert, LogCategory.Strategy);
					strategy.hadException = true;
					return null;
				}

				clonedStrategy = strategy.Clone() as StrategyBase;
				if (clonedStrategy == null)
					return null;
			}
			
			// account pointer might have changed
			clonedStrategy.Account = strategy.Account;
			
			if (strategy.OptimizeDataSeries)
				clonedStrategy.BarsPeriodParameter.Value = (int)currentParameters[0].Value;
		
			// store barsarray for new period
            Bars betaBars = null;
			// A period differing from the loaded bars needs bars for that period. They come from
			// barsCache or are loaded and cached; the cache is shared, so it is locked.
			if (strategy.OptimizeDataSeries && strategy.BarsArray[0].Period.Value !=  (int)clonedStrategy.BarsPeriodParameter.Value)
			{
                lock (barsCache)
                {
                    ArrayList newBarsCache = new ArrayList();
                    foreach (Bars cacheBars in barsCache)
                    {
                        if (cacheBars.Instrument.FullName == strategy.Instrument.FullName)
                        {
                            if (cacheBars.Period.Value == (int)currentParameters[0].Value)
                                betaBars = cacheBars;
                            // most of the time, these wouldn't fit into memory, so just load them on request
                            else if (!RandomWalk && !MultiThreadSupport)
                                newBarsCache.Add(cacheBars);
                        }
                        else
                            if (!strategy.Aggregated)
                            newBarsCache.Add(cacheBars);
                    }
					// Listed bars are removed and disposed. When bars are loaded on request, the
					// other periods of this instrument are kept.
					foreach (Bars cacheBars in newBarsCache)
					{
						barsCache.Remove(cacheBars);
						cacheBars.Dispose();
					}
                    
                    if (betaBars == null)
                    {
                        betaBars = Bars.GetBars(strategy.Instrument, new Period(strategy.BarsPeriod.Id, (int)currentParameters[0].Value, strategy.BarsPeriod.MarketDataType), strategy.BackTestFrom, strategy.BackTestTo, strategy.GetSession(strategy.Instrument), Bars.SplitAdjust, Bars.DividendAdjust);
                        barsCache.Add(betaBars);
                    }
                }
            }
            
			// Create a new BarsArray for the period it is using
			Bars[] newBarsArray = new Bars[strategy.BarsArray.Length];
			for (int i = 0; i < newBarsArray.Length; i++)
			{
				// With several threads each run gets its own copy of the bars; otherwise the
				// shared bars are used directly.
				Bars bars = i == 0 && betaBars != null ? betaBars : strategy.BarsArray[i];

				if (MultiThreadSupport)
				{
					newBarsArray[i] = new Bars(bars.Instrument, bars.Period, bars.From, bars.To, bars.Session, bars.SplitAdjusted, bars.DividendAdjusted, true);
					bars.CopyTo(newBarsArray[i]);
				}
				else
					newBarsArray[i] = bars;
			}

			clonedStrategy.SetBarsPeriodInstrument(newBarsArray[0].Period, newBarsArray[0].Instrument);
			clonedStrategy.SetInput(newBarsArray);

			DateTime time = DateTime.Now;
			clonedStrategy.RunBackTest();
			
			// Elapsed times from all threads add up on the active strategy, so the sum is divided
			// by the processor count in Run.
			lock (activeStrategy)
			    activeStrategy.TimeElapsedOptimizer += DateTime.Now.Subtract(time);
	
			// A failure of the clone is carried to the source strategy, which then stops further
			// iterations.
			strategy.hadException = strategy.hadException || clonedStrategy.hadException;
			try
			{
				clonedStrategy.Dispose();
			}
			catch (Exception ex)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for strategy '" + clonedStrategy.GetType().Name + "': " + ex.Message, LogLevel.Error, LogCategory.Strategy));
			}
			
			if (MultiThreadSupport)
			{
				// release the per-thread copies of the bars
				for (int i = 0; i < newBarsArray.Length; i++)
				{
					newBarsArray[i].Dispose();	
				}
			}
			
			return clonedStrategy;
		}
		
		/// <summary>
		/// state holds the slot index, the copied parameters, the callback and its state.
		/// Exceptions are swallowed so the slot is always freed and pulsed; otherwise waiting
		/// callers could block for good.
		/// </summary>
		private void RunIterationInThread(object state)
		{
			double val = 0;
			
			try
			{
				val = RunIteration(((object[])state)[1] as ParameterCollection);
				
				if (((object[])state)[2] != null)
					((IterationComplete)((object[])state)[2])(((object[])state)[3], val);
			}
			catch {}
			
			lock (syncThreads)
			{
				activeThreads[(int)((object[])state)[0]] = false;
				Monitor.Pulse(syncThreads);
			}

			Gui.Globals.Progress.PerformStep();
			Application.DoEvents();
		}
		
		/// <summary>
		/// Gets the strategy which is being optimized.
		/// </summary>
		public StrategyBase Strategy
		{
			get
			{
				if (Strategies.Count <= 0)
					return null;
				return Strategies[0];
			}
		}
		
		/// <summary>
		///  Returns all the strategies used in optimization.
		/// </summary>
		public StrategyCollection Strategies
		{
			get { return strategies; }
		}
		
		/// <summary>
		/// Gets a value indicating whether the user has decided
		/// to stop the back test.
		/// </summary>
		public bool UserAbort
		{
			get
			{
				return Gui.Globals.Progress.Aborted || Gui.Globals.ApplicationExiting;
			}
		}
		
		/// <summary>
		/// Gets called by optimizer after all iterations have been done to wait for the threads to complete.
		/// </summary>
		public void WaitForIterationsCompleted(bool done)
		{
			// Serial runs have nothing to wait for; setting done ends the wait loop in Run.
			if (!MultiThreadSupport)
			{
				this.done = done;
				return;
			}
			
			lock (syncThreads)
			{
				// Wait until no thread is active
				if (activeThreads != null)
				{
					// Waits until every slot is free, waking on each pulse from a finished run.
					do
					{
						int threadIndex = -1;
						for (int i = 0; i < activeThreads.Length; i++)
						{
							if (activeThreads[i])
							{
								threadIndex = i;
								break;
							}
						}
						
						if (threadIndex < 0)
							break;
							
						Monitor.Wait(syncThreads);

					} while (true);
				}
			}
			this.done = done;
		}
		
		/// <summary>
		/// Represents a method that is called when an iteration for optimization has
		/// completed.
		/// </summary>
		public delegate void IterationComplete(object state, double performanceValue);
	}
}

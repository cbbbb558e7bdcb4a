/*
 * Saves a strategy's data once its orders, executions and child strategy data are persisted, and
 * requeues the job otherwise. Run skips strategies in after-reset mode or replaced by a newer
 * generation, then tries to lock Strategies, Orders and Executions without waiting. If all three
 * locks are taken and everything it depends on is persisted, it makes sure each object is tracked
 * and saves the data with its references. A busy lock or unsaved dependency puts the job on a
 * shared list, which one static one-second timer hands back to Globals.NewJob.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Timers;
using Wilson.ORMapper;
using VeltaLia.Cbi;
using VeltaLia.Strategy;

namespace VeltaLia.Db
{
	internal class StrategyUpdateJob : IJob
	{
		private StrategyBase strategy			= null;
		/// <summary>
		/// Shared by all jobs, guarded by locking the list itself and emptied by timer_Elapsed.
		/// </summary>
		private static ArrayList reschedule		= new ArrayList();
		private static System.Timers.Timer timer;
		
		public StrategyBase Strategy
		{
			get { return strategy; }
		}
		
		public StrategyUpdateJob(StrategyBase strategy)
		{
			lock (typeof(StrategyUpdateJob))
			{
				if (timer == null)
				{
					// Created only by the first constructor call; AutoReset false makes it fire
					// once per Start.
					timer			= new System.Timers.Timer(1000);
					timer.AutoReset	= false;
					timer.Elapsed  += new ElapsedEventHandler(timer_Elapsed);
				}
			}
			
			this.strategy	= strategy;
		}

		#region IJob>>>
		public void Run(Transaction transaction)
		{
			// dont persist strategyData in after sim reset mode
			if (strategy.afterSimAccountReset == true)
				return;
			
			if (strategy.newGeneration != null && strategy.newGeneration != strategy)	// strategy is old, dont solve jobs
				return;
			
			// Set to false when anything the data depends on is unsaved, which sends the job to
			// the reschedule list.
			bool ok			= true;
			
			// don't persist before strategy is finished and all tracking is possible
			if (Monitor.TryEnter(strategy.Strategies))
			{
				// When the second or third lock is busy, the locks already held are released and
				// control falls to the reschedule step.
				if (!Monitor.TryEnter(strategy.Orders))
					Monitor.Exit(strategy.Strategies);
				else if (!Monitor.TryEnter(strategy.Executions))
				{
					Monitor.Exit(strategy.Strategies);
					Monitor.Exit(strategy.Orders);				
				}
				else
				{
					try
					{
						foreach (Order order in strategy.Orders)
						{
							if (order.persisted == false)
								ok		= false;
							
							if (Globals.Engine.IsTracked(order) == false)
							{
								Trace.WriteLine("Db.Globals.StrategyUpdateJob1: WARNING: " + order);
								Globals.Engine.StartTracking(order, InitialState.Changed);	// persisted same order id and fail
							}
						}
							
						foreach (Execution execution in strategy.Executions)
						{
							// Executions named Virtual Entry Execution need not be persisted
							// first.
							if (execution.persisted == false && execution.Name != "Virtual Entry Execution")
								ok		= false;
							
							if (Globals.Engine.IsTracked(execution) == false)
							{
								Trace.WriteLine("Db.Globals.StrategyUpdateJob2: WARNING: " + execution);
								Globals.Engine.StartTracking(execution, InitialState.Changed);	// persisted same id and fail
							}
						}
        							
						foreach (StrategyBase strat in strategy.Strategies)
						{
							if (strat.StrategyData.persisted == false)
									ok		= false;
						}
						
						if (ok == true)
						{
							lock (strategy.StrategyData)
							{
								if (Globals.Engine.IsTracked(strategy.StrategyData) == false)
								{
									// Quotes are doubled to embed the id in a SQL literal, so ab'c
									// becomes ab''c.
									string id	= ("" + strategy.StrategyData.Id).Replace("'", "''");
									// count(*) comes back as a long on MySql, so it is converted rather than unboxed.
									int c		= Convert.ToInt32(transaction.GetDataSet("select count(*) from nt_strategy where id = '" + id + "'").Tables[0].Rows[0][0]);
									// A count above zero means the row exists, so it is tracked as
									// changed for an update; zero means it is tracked as new for
									// an insert.
									Globals.Engine.StartTracking(strategy.StrategyData, (c>0) ? InitialState.Changed : InitialState.New);
								}
							}
							
							foreach (Instrument instrument in strategy.StrategyData.Instruments)
							{
								if (Globals.Engine.IsTracked(instrument) == false)
								{
									Trace.WriteLine("Db.Globals.StrategyUpdateJob3: WARNING: " + instrument);
									Globals.Engine.StartTracking(instrument, InitialState.Unchanged);	// persisted same id and fail
								}
							}
							
							// Fallback if the data is still untracked after the step above.
							if (Globals.Engine.IsTracked(strategy.StrategyData) == false)
							{
								Trace.WriteLine("Db.Globals.StrategyUpdateJob4: WARNING: " + strategy.Id);
								Globals.Engine.StartTracking(strategy.StrategyData, InitialState.Unchanged);	// persisted same id and fail
							}
							
							// References depth also saves the instruments and other objects the
							// strategy data refers to.
							transaction.PersistChanges(strategy.StrategyData, PersistDepth.References);
							
							// Returning skips the reschedule step; the finally block still
							// releases all three locks.
							return;
						}
					}
					finally
					{
						// Each release is wrapped separately so one failing exit cannot stop the
						// others.
						try
						{
							Monitor.Exit(strategy.Strategies);
						}
						catch {}
						
						try
						{
							Monitor.Exit(strategy.Executions);
						}
						catch {}
						
						try
						{
							Monitor.Exit(strategy.Orders);
						}
						catch {}							
					}
				}
			}
			
			// Stopping before adding and starting afterward restarts the one-second delay, so jobs
			// failing in a burst are resubmitted together one second after the last.
			lock (reschedule)
			{
				timer.Stop();
				reschedule.Add(this);
				timer.Start();
			}
		}
		#endregion
		
		/// <summary>
		/// The list is copied and cleared under its lock, and the jobs are resubmitted outside it,
		/// so new failures can queue meanwhile.
		/// </summary>
		private static void timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			ArrayList clone = null;
			lock (reschedule)
			{
				if (reschedule.Count > 0)
				{
					clone = (ArrayList) reschedule.Clone();
					reschedule.Clear();
				}
			}
			
			if (clone != null)
			{
				foreach (IJob job in clone)
					Globals.NewJob(job);
			}
		}
	}	
}

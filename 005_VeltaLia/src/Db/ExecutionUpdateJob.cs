/*
 * Saves changes to an existing execution within a transaction. An execution not yet marked
 * persisted is first registered with the mapper engine as changed; if the save fails because the
 * object is untracked, it is registered and saved once more.
 */
using System;
using System.Diagnostics;
using Wilson.ORMapper;
using VeltaLia.Cbi;

namespace VeltaLia.Db
{
	internal class ExecutionUpdateJob : IJob
	{
		private Execution	execution;
		
		public Execution Execution
		{
			get { return execution; }
		}
		
		public ExecutionUpdateJob(Execution execution)
		{
			this.execution		= execution;
		}

		#region IJob>>>
		public void Run(Transaction transaction)
		{
			if (execution.persisted == false)
				Globals.Engine.StartTracking(execution, InitialState.Changed);
			
			try
			{
				transaction.PersistChanges(execution);
			}
			catch (Exception ex)
			{
				// Only the untracked-object message, matched ignoring case, gets the single retry;
				// every other exception propagates.
				if (ex.Message.IndexOf("entity object not being tracked", 0, StringComparison.CurrentCultureIgnoreCase) < 0)
					throw ex;
				
				Trace.WriteLine("WARNING: ExecutionUpdateJob.Run: execution not being tracked, retrying update " + execution);
					
				Globals.Engine.StartTracking(execution, InitialState.Changed);
				transaction.PersistChanges(execution);
			}
		}
		#endregion
	}	
}

/*
 * Inserts an execution: Run registers it with the mapper engine as new, so persisting it in the
 * transaction writes a new row.
 */
using Wilson.ORMapper;
using VeltaLia.Cbi;

namespace VeltaLia.Db
{
	internal class ExecutionInsertJob : IJob
	{
		private Execution	execution;
		
		public Execution Execution
		{
			get { return execution; }
		}
		
		public ExecutionInsertJob(Execution execution)
		{
			this.execution		= execution;
		}

		#region IJob>>>
		public void Run(Transaction transaction)
		{
			Globals.Engine.StartTracking(execution, InitialState.New);
			transaction.PersistChanges(execution);
		}
		#endregion
	}	
}

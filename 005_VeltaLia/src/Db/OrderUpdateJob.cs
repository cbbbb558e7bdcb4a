/*
 * Saves an order with its status event in one transaction. The event is tracked as new at
 * construction; Run re-tracks an untracked order as changed.
 */
using System.Collections;
using System.Diagnostics;
using Wilson.ORMapper;
using VeltaLia.Cbi;

namespace VeltaLia.Db
{
	internal class OrderUpdateJob : IJob
	{
		internal ArrayList	objects	= new ArrayList();
	
		public OrderUpdateJob(OrderStatusEventArgs e)
		{
			Globals.Engine.StartTracking(e, InitialState.New);
			objects.Add(e.Order);
			objects.Add(e);
		}

		#region IJob>>>
		public void Run(Transaction transaction)
		{
			if (Globals.Engine.IsTracked(objects[0]) == false)
			{
				Trace.WriteLine("Db.Globals.OrderUpdateJob: WARNING: " + objects[0]);
				Globals.Engine.StartTracking(objects[0], InitialState.Changed);	// persisted same order id and fail
			}
			
			// Saving under the history lock keeps that history from changing during the save.
			lock (((Order)objects[0]).History)
			{
				transaction.PersistChanges(objects);
			}
		}
		#endregion
	}	
}

using System;
using System.Collections;
using System.Diagnostics;
using System.Xml.Serialization;

namespace VeltaLia.Cbi
{
	/// <summary>
	/// A collection of Execution objects
	/// </summary>
	public class ExecutionCollection : NTCollection
	{
		private PositionCollection	positions;
		private bool				positionsEnabled = true;
		private bool				setEntryExit;
		private Hashtable			byOrderId = new Hashtable();		
		
		public void Add(Execution execution)
		{
			lock (this)
			{
				// The execution is appended before positions are updated, so the rebuild loop
				// below already includes it.
				List.Add(execution);
			
				if (PositionsEnabled)
				{
					// If positions were discarded by Clear, Remove or disabling, they are rebuilt
					// from the full list. Adding only the new execution would lose earlier fills.
					if (positions == null)
					{
						positions = new PositionCollection();
			
						foreach (Execution executionItem in List)
							AddNow(executionItem);
					}
					else
						AddNow(execution);
				}
			}
		}
		
		private void AddNow(Execution execution)
		{
			lock (positions)
			{
				Position position = null;
				// Positions are matched by instrument only, so executions from different accounts
				// on the same instrument share one position.
				foreach (Position p in positions)
				{
					if (execution.Instrument.IsEqual(p.Instrument))
					{
						position = p;
						break;
					}
				}
		
				if (position == null)				
					positions.Add(position = new Position(execution.Account, execution.Instrument, MarketPosition.Flat, 0, execution.Instrument.MasterInstrument.Currency, 0));
				
				if (IsTraceEnabled && Globals.TraceSwitch.Order)
					Trace.WriteLine(string.Format("({0}) Cbi.ExecutionCollection.AddNow.Before: {1} useFifo4AvgPrice={2}", 
						execution.Account == null || execution.Account.Connection == null ? "unknown" : execution.Account.Connection.Name,
						position.ToString(), Position.UseFifo4AvgPrice));
						
				position.AddExecution(execution, null, SetEntryExit);
				
				if (IsTraceEnabled && Globals.TraceSwitch.Order)
					Trace.WriteLine("(" + (execution.Account == null || execution.Account.Connection == null ? "unknown" : execution.Account.Connection.Name) + ") Cbi.ExecutionCollection.AddNow.After: " + position.ToString());
				// A position that nets to zero is dropped, so the collection only ever holds open
				// positions.
				if (position.Quantity == 0)
					positions.Remove(position);
			}
		}

		/// <summary>
		/// Calculates the commission of an execution breaking any multiple fills up by their respective quantities
		/// and calculating each one with the custom commission delegate set.
		/// </summary>
		internal void	CalculateCommission(Execution execution)
		{
			ArrayList executions = null;

			// Get the collection of execution that are related (i.e. all from a single order broken down into multiple fills
			lock (byOrderId)
			{
				// The first fill of an order creates its group. Every later fill with the same
				// OrderId joins it, so a null OrderId would make Hashtable.Add throw.
				if ((executions = (ArrayList)byOrderId[execution.OrderId]) == null)
					byOrderId.Add(execution.OrderId, (executions = new ArrayList()));
			}
			
			// Calculate the commission for each execution's 'slices' using custom calculator delegate
			Provider provider		= execution.CommissionProvider;
			double totalCommission	= 0;
			
			// Each fill's commission is recomputed from scratch on every call, so tiered rates see
			// each slice again as new fills arrive.
			lock (executions)
			{
				// add any related executions that are not yet in the executions collection
				if (!executions.Contains(execution))
					executions.Add(execution);

				// allows for complex commission calculations based on 'slices' of fills used to make up 1 order
				foreach (Execution exec in executions)
					totalCommission += exec.Commission =
					(exec.Instrument.MasterInstrument.Commission[provider].UseGlobals) ?
					Globals.Commission[exec.Instrument.MasterInstrument.InstrumentType][provider].CommissionItems.GetCommission(exec.Quantity) :
					exec.Instrument.MasterInstrument.Commission[provider].CommissionItems.GetCommission(exec.Quantity);
			
				// In case calculated commission is below min
				double totalMinCommission =
					(execution.Instrument.MasterInstrument.Commission[provider].UseGlobals) ?
					Globals.Commission[execution.Instrument.MasterInstrument.InstrumentType][provider].Min :
					execution.Instrument.MasterInstrument.Commission[provider].Min;
				// Any shortfall up to the minimum is charged entirely to the first fill of the
				// order. For example, with slices totalling 1.5 and a minimum of 5, the first fill
				// gets an extra 3.5.
				if (totalMinCommission > totalCommission)
					((Execution)executions[0]).Commission += totalMinCommission - totalCommission;
			}
		}
		
		public void Clear()
		{
			base.Clear();
			// Setting this to null forces the next Add or Positions access to rebuild from
			// scratch. The byOrderId groups are kept.
			positions = null;
		}

		/// <summary>
		/// Returns true if the specific object is in the collection
		/// </summary>
		public bool Contains(Execution value)
		{
			return List.Contains(value);
		}
		/// <summary>
		/// Allows for the copying of the collection
		/// </summary>
		public new void CopyTo(Execution[] array, int index)
		{
			List.CopyTo(array, index);
		}

		/// <summary>
		/// Gets the item in the collection at a specific index
		/// </summary>
		public new Execution this[int index]
		{
			get{return (Execution)List[index];}
		}
		
		/// <summary>
		/// Returns an execution object that has a matching id to the argument
		/// </summary>
		public void Sort(IComparer comparer)
		{
			lock (this)
				InnerList.Sort(comparer);
		}

		public Execution FindByExecId(string execId)
		{
			lock (this)
			{
				foreach (Execution execution in List)
					if (execution.ExecutionId == execId)
						return execution;
			}
			return null;
		}
		
		/// <summary>
		/// Returns an execution object that has a matching token to the argument
		/// </summary>
		public Execution FindByToken(string token)
		{
			lock (this)
			{
				foreach (Execution execution in List)
					if (execution.Token == token)
						return execution;
			}
			return null;
		}
	
		/// <summary>
		/// Returns the index value of the item in the collection
		/// </summary>
		public int IndexOf(Execution value)
		{
  			return List.IndexOf(value);
		}

		/// <summary>
		/// Inserts the value into the collection at the specified index.
		/// </summary>
		/// <param name="index">The position to insert the value</param>
		/// <param name="value">The value to insert</param>
		public void Insert(int index, object value)
		{
			List.Insert(index, value);
		}

		/// <summary>
		/// Gets a positions collection representing all positions that were built from the executions of this collection
		/// </summary>
		public PositionCollection Positions
		{
			get
			{
				// When tracking is disabled, positions are rebuilt on every call and not cached
				// afterwards.
				if (!PositionsEnabled)
					positions = null;

				// needs to be regenerated if new executions are received
				if (positions == null)
				{
					positions = new PositionCollection();
					foreach (Execution execution in List)
						AddNow(execution);
				}
				// The local copy is returned so the field can be cleared without losing the
				// result.
				PositionCollection copy = positions;
				
				if (!PositionsEnabled)
					positions = null;
				return copy;
			}
		}

		public bool IsTraceEnabled { get; set; }

		/// <summary>
		/// Gets or sets whether postions live in memory.  If false, positions will not be tracked and each access to Positions will result in a full recalc.
		/// </summary>
		public bool PositionsEnabled
		{
			get
			{
				return positionsEnabled;
			}
			set
			{
				positionsEnabled = value;
				if (!positionsEnabled)
					positions = null;
			}
		}
		
		public void Remove(Execution execution)
		{
			ArrayList executions = null;
			
			// Clean up execution related collections
			lock (byOrderId)
			{
				// The fill leaves its order group here, but commissions already assigned to the
				// remaining fills are not recalculated.
				if ((executions = (ArrayList)byOrderId[execution.OrderId]) != null)
				{
					lock (executions)
					{
						if (executions.Contains(execution))
							executions.Remove(execution);
					}
				}
			}

			// And remove from this regular collection	
			lock (this)
			{
				List.Remove(execution);
				// Positions cannot be unwound fill by fill, so they are discarded and rebuilt on
				// the next access.
				positions = null;
			}
		}
		
		internal bool SetEntryExit
		{
			get { return setEntryExit; }
			set { setEntryExit = value; }
		}
	}
}

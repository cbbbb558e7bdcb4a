#region Using declarations
using System;
using System.Collections;
using VeltaLia.Strategy;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Strategies of an account, or the runs of an optimization.
	/// </summary>
	public class StrategyCollection : NTCollection
	{
		public void Add(StrategyBase strategy)
		{
			List.Add(strategy);
		}

		public bool Contains(StrategyBase strategy)
		{
			return List.Contains(strategy);
		}

		public StrategyBase FindById(string id)
		{
			lock (this)
				foreach (StrategyBase strategy in List)
					if (strategy.Id == id)
						return strategy;
			return null;
		}

		/// <summary>
		/// The strategies that own the order, and those among their own strategies (an ATM
		/// strategy's auto trail) that do.
		/// </summary>
		public StrategyCollection FindByOrder(Order order)
		{
			StrategyCollection found = new StrategyCollection();
			lock (this)
				foreach (StrategyBase strategy in List)
				{
					if (strategy.Orders.Contains(order))
						found.Add(strategy);
					foreach (StrategyBase child in strategy.Strategies.FindByOrder(order))
						found.Add(child);
				}
			return found;
		}

		public int IndexOf(StrategyBase strategy)
		{
			return List.IndexOf(strategy);
		}

		public void Remove(StrategyBase strategy)
		{
			List.Remove(strategy);
		}

		public StrategyBase this[int index]
		{
			get { return (StrategyBase) List[index]; }
		}
	}
}

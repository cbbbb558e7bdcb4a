using System;
using System.Diagnostics.CodeAnalysis;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction
{
	///<summary>
	///Sorting comparer implementation for the <see cref="ITransactionLeg"/> objects.
	///</summary>
	public sealed class TransactionLegByLegNumberSort : SortBase<ITransactionLeg>
	{
		/// <summary>
		/// One shared instance; the constructor is private, so callers use Instance.
		/// </summary>
		private static readonly ISort<ITransactionLeg> _instance = new TransactionLegByLegNumberSort();

		private TransactionLegByLegNumberSort()
			: base(true)
		{
		}

		/// <summary/>
		public static ISort<ITransactionLeg> Instance
		{
			get { return _instance; }
		}

		/// <summary>
		/// Compares the specified transaction leg.
		/// </summary>
		/// <param name="lhs">The left hand side.</param>
		/// <param name="rhs">The right hand side.</param>
		/// <returns>Integer that indicates whether lhs is less (&lt; 0), equal (= 0), or greater (&gt; 0) than rhs.</returns>
		public override int Compare(ITransactionLeg lhs, ITransactionLeg rhs)
		{
			// Legs are ordered by number only, and the result is not passed through ApplyOrdering.
			// Two legs with the same number compare equal.
			return lhs.LegNumber.CompareTo(rhs.LegNumber);
		}
	}
}

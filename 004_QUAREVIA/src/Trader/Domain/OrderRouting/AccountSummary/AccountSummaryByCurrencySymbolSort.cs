using System;
using System.Diagnostics.CodeAnalysis;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;

namespace QUAREVIA.Trader.Domain.OrderRouting.AccountSummary
{
	///<summary>
	///Sorting comparer implementation for the <see cref="IAccountSummary"/> objects.
	///</summary>
	[SuppressMessage("ReSharper", "StringCompareIsCultureSpecific.1"),
	SuppressMessage("Microsoft.Globalization", "CA1309:UseOrdinalStringComparison", MessageId = "System.String.Compare(System.String,System.String)")]
	public sealed class AccountSummaryByCurrencySymbolSort : SortBase<IAccountSummary>
	{
		/// <summary>
		/// One shared instance; the constructor is private, so callers use Instance rather than
		/// creating their own.
		/// </summary>
		private static readonly ISort<IAccountSummary> _instance = new AccountSummaryByCurrencySymbolSort();

		private AccountSummaryByCurrencySymbolSort()
			: base(true)
		{
		}

		/// <summary/>
		public static ISort<IAccountSummary> Instance
		{
			get { return _instance; }
		}

		/// <summary>
		/// Compares the specified account summaries.
		/// </summary>
		/// <param name="lhs">The left hand side.</param>
		/// <param name="rhs">The right hand side.</param>
		/// <returns>Integer that indicates whether lhs is less (&lt; 0), equal (= 0), or greater (&gt; 0) than rhs.</returns>
		[SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.String.Compare(System.String,System.String,System.Boolean)")]
		public override int Compare(IAccountSummary lhs, IAccountSummary rhs)
		{
			// Ordinal comparison, so the order does not change with the current culture. The
			// result is not passed through ApplyOrdering, so the ascending flag given to the base
			// has no effect here.
			return String.CompareOrdinal(lhs.CurrencySymbol, rhs.CurrencySymbol);
		}
	}
}

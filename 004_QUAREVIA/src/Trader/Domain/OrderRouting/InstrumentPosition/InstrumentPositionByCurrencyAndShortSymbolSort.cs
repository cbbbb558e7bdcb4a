using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Position;

namespace QUAREVIA.Trader.Domain.OrderRouting.InstrumentPosition
{
	[Serializable]
	///<summary>
	///Sorting comparer implementation for the <see cref="InstrumentPosition"/> objects.
	///</summary>
	[SuppressMessage("ReSharper", "StringCompareIsCultureSpecific.1"),
	 SuppressMessage("Microsoft.Globalization", "CA1309:UseOrdinalStringComparison", MessageId = "System.String.Compare(System.String,System.String)")]
	public sealed class InstrumentPositionByCurrencyAndShortSymbolSort : SortBase<IRealtimeInstrumentPosition>, ISortChangeable<IRealtimeInstrumentPosition>, IComparer<IRealtimeInstrumentPosition>
	{
		/// <summary/>
		public InstrumentPositionByCurrencyAndShortSymbolSort()
			: this(true)
		{
		}

		/// <summary/>
		public InstrumentPositionByCurrencyAndShortSymbolSort(bool isAscending)
			: base(isAscending)
		{
		}

		/// <summary>
		/// Compares the specified instrument position.
		/// </summary>
		/// <param name="lhs">The left hand side.</param>
		/// <param name="rhs">The right hand side.</param>
		/// <returns>Integer that indicates whether lhs is less (&lt; 0), equal (= 0), or greater (&gt; 0) than rhs.</returns>
		[SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.String.Compare(System.String,System.String,System.Boolean)"),
		SuppressMessage("Microsoft.Globalization", "CA1309:UseOrdinalStringComparison", MessageId = "System.String.Compare(System.String,System.String)")]
		public override int Compare(IRealtimeInstrumentPosition lhs, IRealtimeInstrumentPosition rhs)
		{
			// Currency is the primary key and the symbol only breaks ties. Both use ordinal
			// comparison, so the order does not depend on culture.
			int result = String.CompareOrdinal(lhs.Position.Currency, rhs.Position.Currency);
			// ApplyOrdering is applied to the combined result, so a descending sort reverses both
			// the currency order and the symbol order.
			return ApplyOrdering(result == 0 ? String.CompareOrdinal(getSymbol(lhs), getSymbol(rhs)) : result);
		}

		/// <summary>
		/// Gets a copy of this sort, with the specified order.
		/// </summary>
		/// <param name="isAscending">if set to <c>true</c> [is ascending].</param>
		/// <returns>
		/// The copy of this sort with the specified order.
		/// </returns>
		public ISortChangeable<IRealtimeInstrumentPosition> GetBySortOrder(bool isAscending)
		{
			// A new instance is returned, so the sort order of this one is never changed.
			return new InstrumentPositionByCurrencyAndShortSymbolSort(isAscending);
		}

		/// <summary>
		/// The instrument's NameForSorting is used when it exists and is not empty. Otherwise the
		/// position's ShortSymbol is used, so positions without an instrument still sort by symbol.
		/// </summary>
		private static string getSymbol(IRealtimeInstrumentPosition realtimeInstrumentPosition)
		{
			IInstrumentPosition position = realtimeInstrumentPosition.Position;
			return position.Instrument != null && !String.IsNullOrEmpty(position.Instrument.NameForSorting) ?
				position.Instrument.NameForSorting :
				position.ShortSymbol;
		}
	}
}

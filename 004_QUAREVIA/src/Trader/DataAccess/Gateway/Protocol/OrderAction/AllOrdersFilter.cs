/*
 * Holds one immutable selection of orders for an account: parked or not, side, an optional symbol,
 * which orders, and whether only the current day counts. The shorter constructors all chain into
 * the six-argument one. They default side and which to All, symbol to null and current-day-only to
 * false.
 */
using System;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
    public class AllOrdersFilter
    {
        public readonly int AccountID;

        public readonly AllOrderFilterSide Side = AllOrderFilterSide.All;

        public readonly AllOrderFilterWhich Which = AllOrderFilterWhich.All;

        public readonly bool Parked;
        /// <summary>
        /// Null means no symbol is sent, because CancelAllOrdersMessage sets sym only when this is
        /// non-null.
        /// </summary>
        public readonly string Symbol;
        public readonly bool CurrentDayOnly = false;

        public AllOrdersFilter(int accountID, bool parked)
            : this(accountID, parked, AllOrderFilterSide.All, null, AllOrderFilterWhich.All)
        {
        }

        public AllOrdersFilter(int accountID, bool parked, AllOrderFilterSide side, string symbol)
            : this(accountID, parked, side, symbol, AllOrderFilterWhich.All)
        {
        }

        public AllOrdersFilter(int accountID, bool parked, AllOrderFilterSide side, string symbol,
                               AllOrderFilterWhich which)
            : this(accountID, parked, side, symbol, which, false)
        {
        }

        public AllOrdersFilter(int accountID, bool parked, AllOrderFilterSide side, string symbol,
                               AllOrderFilterWhich which, bool currentDayOnly)
        {
            // Zero and negative account ids are rejected with ArgumentException before any field
            // is set.
            if (accountID <= 0)
            {
                throw new ArgumentException("AllOrdersFilter",
                                            "AccountId must be a positive value, is " + accountID);
            }

            AccountID = accountID;
            Parked = parked;
            Side = side;
            Symbol = symbol;
            Which = which;
            CurrentDayOnly = currentDayOnly;
        }
    }
}

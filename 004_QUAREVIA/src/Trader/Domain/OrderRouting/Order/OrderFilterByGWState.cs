/*
 * Defines filters that decide which orders are kept. OrderFilterBase stores one value per filter,
 * fixed at construction, and bases equality on the exact runtime type plus that value, so two
 * filters of one kind with equal values compare equal. Each sealed subclass tests an IOrder in
 * Matches. Those that also implement IQueryFilter copy their condition into a
 * CurrentDayOrderQueryMessage through Apply, so the condition is applied both to the gateway
 * request and to orders checked locally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using QUAREVIA.Trader.Domain.OrderRouting.Queries;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using GatewayOrderState = QUAREVIA.Trader.DataAccess.Gateway.GatewayOrderState;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order
{
    /// <summary>
    /// Holds the single TFilter value a subclass filters on, readable only by subclasses through
    /// FilterValue.
    /// </summary>
    public abstract class OrderFilterBase<TFilter> : FilterBase<IOrder>
    {
        private readonly TFilter _filterValue;

        protected OrderFilterBase( TFilter filterValue )
        {
            _filterValue = filterValue;
        }

        /// <summary>
        /// Requiring identical runtime types means, for example, an OrderLegsFilter and an
        /// AllOrdersFilter never compare equal even though both hold true; values are compared with
        /// EqualityComparer&lt;TFilter&gt;.Default, which also handles null.
        /// </summary>
        public override bool Equals( object obj ) 
        {
            if( obj == null || GetType() != obj.GetType() ) {
                return false;
            }
            OrderFilterBase<TFilter> rhs = obj as OrderFilterBase<TFilter>;
            return rhs != null && EqualityComparer<TFilter>.Default.Equals( rhs.FilterValue, FilterValue );
        }

        protected TFilter FilterValue {
            [DebuggerStepThrough]
            get {
                return _filterValue;
            }
        }
    }

    /// <summary>
    /// Filters on a gateway order state, both locally and in the current-day order query.
    /// </summary>
    public sealed class GatewayCurrentDayOrderStateFilter : OrderFilterBase< GatewayOrderState >, 
                                                            IQueryFilter< CurrentDayOrderQueryMessage >
    {
        public GatewayCurrentDayOrderStateFilter( GatewayOrderState gatewayState ) : base( gatewayState ) {
        }

        #region FilterBase< IOrder > Members

        /// <summary>
        /// Local matching passes the exact gateway state to OrderStateUtilities, while the query
        /// carries only FINAL or NOT_FINAL.
        /// </summary>
        public override bool Matches( IOrder orderBiz ) {
            return OrderStateUtilities.OrderMatchesFilter( FilterValue, orderBiz );
        }

        #endregion

        #region IQueryFilter< CurrentDayOrderQueryMessage > Members

        public void Apply( CurrentDayOrderQueryMessage query ) {
            query.State = convertOrderFilterToGWFormat( FilterValue );
        }

        /// <summary>
        /// Collapses detailed states into the two-valued query filter: Filled, Cancelled, Exception
        /// and Final become FINAL; Parked, NotFinal and any state not listed become NOT_FINAL, so
        /// the query condition is coarser than Matches.
        /// </summary>
        private static GatewayOrderStatusSimpleFilter convertOrderFilterToGWFormat( GatewayOrderState gatewayOrderState ) {
            switch( gatewayOrderState ) {
                case GatewayOrderState.Final:
                case GatewayOrderState.Filled:
                case GatewayOrderState.Exception:
                case GatewayOrderState.Cancelled:
                    return GatewayOrderStatusSimpleFilter.FINAL;

                case GatewayOrderState.NotFinal:
                case GatewayOrderState.Parked:
                default:
                    return GatewayOrderStatusSimpleFilter.NOT_FINAL;
            }
        }
        #endregion

    }

    /// <summary>
    ///  Filter can be use that eliminates the orders which represents sub orders.
    /// </summary>
    public sealed class OrderLegsFilter : OrderFilterBase< Boolean >
    {
        /// <summary>
        /// The stored true takes no part in matching; it only makes all instances equal through the
        /// base Equals.
        /// </summary>
        public OrderLegsFilter()
            : base( true )
        {
        }

        /// <summary>
        /// Keeps an order only if it is not a leg of a synthetic order.
        /// </summary>
        public override bool Matches( IOrder orderBiz) {
            // Eliminates SubOrder.
            return !orderBiz.IsLegOfSyntheticOrder;
        }
    }

    /// <summary>
    /// Filters an <c>IOrder</c> by its side.
    /// </summary>
    public sealed class OrderSideFilter : OrderFilterBase< OrderSide > {
        public OrderSideFilter( OrderSide orderSide )
            : base( orderSide ) {
        }

        /// <summary>
        /// Exposes the side this filter was built with.
        /// </summary>
        public OrderSide OrderSide {
            [DebuggerStepThrough]
            get {
                return FilterValue;
            }
        }

        #region FilterBase< IOrder > Members

        public override bool Matches( IOrder orderBiz ) {
            return orderBiz.Side == FilterValue;
        }

        #endregion
    }

    public sealed class OrderStateFilter : OrderFilterBase< OrderState > {
        public OrderStateFilter( OrderState orderState )
            : base( orderState ) {
        }

        #region FilterBase< IOrder > Members

        /// <summary>
        /// Compares the client-side OrderState exactly, unlike GatewayCurrentDayOrderStateFilter,
        /// which works on gateway states.
        /// </summary>
        public override bool Matches( IOrder orderBiz ) {
            return orderBiz.State == FilterValue;
        }

        #endregion
    }

    public sealed class AccountIdOrderFilter : OrderFilterBase< int >, IQueryFilter< CurrentDayOrderQueryMessage > {

        public AccountIdOrderFilter( int accountId )
            : base( accountId ) {
            // Zero is accepted; only negative account IDs are rejected.
            if( accountId < 0 ) {
                throw new ArgumentException( "invalid account ID", "accountId" );
            }
        }

        #region FilterBase< IOrder > Members

        public override bool Matches( IOrder orderBiz ) {
            return orderBiz.AccountId == FilterValue;
        }

        #endregion

        #region IQueryFilter< CurrentDayOrderQueryMessage > Members

        /// <summary>
        /// Narrows the gateway query to this account, the same condition Matches checks locally.
        /// </summary>
        public void Apply( CurrentDayOrderQueryMessage query ) {
            query.SetAccountIdFilter( FilterValue);
        }

        #endregion

        public int AccountId {
            get {
                return FilterValue;
            }
        }
    }

    public sealed class SymbolOrderFilter : OrderFilterBase< string > {

        public SymbolOrderFilter( string symbol )
            : base( symbol ) {
            // An empty symbol is rejected as well as null, both with ArgumentNullException.
            if( string.IsNullOrEmpty( symbol ) ) {
                throw new ArgumentNullException( "symbol", "Cannot create a filter with a null symbol." );
            }
        }

        #region FilterBase< IOrder > Members

        public override bool Matches( IOrder orderBiz ) {
            // Ordinal comparison, so case matters: "abc" does not match "ABC".
            return String.Equals( orderBiz.Symbol, FilterValue, StringComparison.Ordinal );
        }

        #endregion
    }

    public sealed class AllOrdersFilter : OrderFilterBase< Boolean > {

        public AllOrdersFilter()
            : base( true ) {
        }

        #region FilterBase< IOrder > Members

        /// <summary>
        /// Ignores the stored value and needs only the same runtime type, so all instances are
        /// interchangeable.
        /// </summary>
        public override bool Equals( Object obj ) {
            return obj != null && obj.GetType() == GetType();
        }

        public override bool Matches( IOrder bizBase ) {
            // Accepts every order.
            return true;
        }

        #endregion
    }

    public sealed class OrdersCanBeCanceledFilter : OrderFilterBase< Boolean > {

        public OrdersCanBeCanceledFilter()
            : base( true ) {}

        #region FilterBase< IOrder > Members

        /// <summary>
        /// As in AllOrdersFilter, any two instances compare equal.
        /// </summary>
        public override bool Equals( Object obj ) {
            return obj != null && obj.GetType() == GetType();
        }

        public override bool Matches( IOrder orderBiz ) {
            // Keeps only orders whose CanBeCancelled is true.
            return orderBiz.CanBeCancelled;
        }
        #endregion
    }

    public sealed class OrdersForAllAccountsFilter : OrderFilterBase< Boolean >, IQueryFilter< CurrentDayOrderQueryMessage > 
    {
        public OrdersForAllAccountsFilter() : base( true ) {
        }

        #region FilterBase< IOrder > Members

        /// <summary>
        /// Unlike the other value-less filters, equality is by reference, so two separate instances
        /// never compare equal.
        /// </summary>
        public override bool Equals( Object obj ) {
            return ReferenceEquals( this, obj );
        }

        /// <summary>
        /// Every order passes locally; the account restriction is lifted only in the gateway query
        /// through Apply.
        /// </summary>
        public override bool Matches( IOrder orderBiz ) {
            return true;
        }
        #endregion

        #region IQueryFilter<CurrentDayOrderQueryMessage> Members

        /// <summary>
        /// Asks the gateway query for orders of all accounts rather than one.
        /// </summary>
        public void Apply( CurrentDayOrderQueryMessage query ) {
            query.SetAllAccountsFilter();
        }

        #endregion
    }
}

/*
 * Builds interface doubles from a single answer function using RealProxy, plus a few ready-made
 * ones: an account, a future, a subscription manager and an order manager. Each call on a proxy
 * reaches the answer function as the method name and its arguments, and whatever the function
 * returns becomes the call's result. Property reads arrive as get_ names and event subscriptions
 * as add_ and remove_ names, which is how the doubles below recognise them. Trade builds fills on
 * SYMBOL with ids taken from a static counter.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.Instruments.TimeManager;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using QUAREVIA.Trader.Domain.OrderRouting.Order;
using QUAREVIA.Trader.Domain.OrderRouting.Order.NotificationPreferences;
using QUAREVIA.Trader.Domain.OrderRouting.Queries;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Tests.Domain
{
    /// <summary>
    /// What the position, matching and order tests need around the code under test: an account, a
    /// resolved instrument and a subscription manager that resolves at once. Interface members
    /// the tests do not reach throw.
    /// </summary>
    internal static class DomainTestDoubles
    {
        public const string SYMBOL = "F.US.EPZ24";

        /// <summary>
        /// Proxies the interface T and returns whatever _answer gives for each call's method name
        /// and arguments.
        /// </summary>
        private sealed class Stand<T> : RealProxy
        {
            private readonly Func<string, object[], object> _answer;

            public Stand(Func<string, object[], object> answer) : base(typeof(T))
            {
                _answer = answer;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage) msg;
                var result = _answer(call.MethodName, call.Args);
                // Wraps the answer as the call's return value with no out arguments.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        internal static T create<T>(Func<string, object[], object> answer)
        {
            return (T) new Stand<T>(answer).GetTransparentProxy();
        }

        /// <summary>
        /// Returns object so it can sit in the conditional chains below; it always throws
        /// NotSupportedException with the member's name.
        /// </summary>
        private static object notUsed(string name)
        {
            throw new NotSupportedException(name);
        }

        public static IAccount Account(int accountId)
        {
            return create<IAccount>((name, args) =>
                name == "get_AccountId" ? accountId
                : name == "get_LastStatementDate" ? (object) DateTime.MinValue
                : notUsed(name));
        }

        /// <summary>
        /// A future whose price multiplier is tick value over tick size.
        /// </summary>
        public static IInstrument Instrument(decimal tickSize, decimal tickValue)
        {
            var metadata = new InstrumentMetadata(1, 1, 1, SYMBOL, "EP", "E-mini", ScaledPrice.CreateScaledPriceSafe(tickSize),
                ScaledPrice.CreateScaledPriceSafe(tickValue), "USD", HighLowRule.BidHighAskLowButNotFirst, InstrumentType.Future,
                false, false, 2, DisplayScale.TenMinusTwo, true, 1, 1);
            // For example, a tick size of 0.25 and a tick value of 12.5 give a price multiplier of
            // 50; event subscriptions are accepted and dropped.
            return create<IInstrument>((name, args) =>
                name == "get_PriceMultiplier" ? tickValue / tickSize
                : name == "GetMetadata" ? metadata
                : name == "get_FullNameInGatewayFormat" ? SYMBOL
                : name == "get_Currency" ? "USD"
                : name.StartsWith("add_") || name.StartsWith("remove_") ? null
                : notUsed(name));
        }

        /// <summary>
        /// Resolves every request at once to the given instrument.
        /// </summary>
        public static ISubscriptionManager SubscriptionManager(IInstrument instrument)
        {
            return create<ISubscriptionManager>((name, args) =>
            {
                // Invokes the callback in args[1] on the caller's thread with the symbol from
                // args[0], so the resolution has finished before the request call returns.
                if (name != "ProcessInstrumentResolutionRequest")
                    return notUsed(name);
                ((Action<InstrumentResolutionResponseEventArgs>) args[1])(new InstrumentResolutionResponseEventArgs(instrument, (string) args[0]));
                return null;
            });
        }

        /// <summary>
        /// A started order manager whose gateway session takes every message it sends; reject
        /// raises the session's RejectMessage event.
        /// </summary>
        public static OrderManagerImpl OrderManager(out Action<RejectMessage> reject)
        {
            // Set when the manager adds a handler to the session's RejectMessage event; reject
            // forwards to the handler most recently added.
            Action<RejectMessage> rejectHandler = null;
            var session = create<IGatewaySession>((name, args) =>
            {
                if (name == "add_RejectMessage")
                    rejectHandler = (Action<RejectMessage>) args[0];
                return null;
            });
            // Answers null to every call on the query, notification, time and logger doubles.
            Func<string, object[], object> takeAll = (name, args) => null;
            var manager = new OrderManagerImpl(session, create<IQueryManager>(takeAll), create<IOrderNotificationMonitor>(takeAll),
                create<ITimeManager>(takeAll), create<ILogger>(takeAll));
            manager.Start();
            reject = message => rejectHandler(message);
            return manager;
        }

        /// <summary>
        /// Static, so trade ids keep counting across every test in the process, giving T1, X1, O1
        /// and then T2, X2, O2.
        /// </summary>
        private static int _tradeCounter;

        /// <summary>
        /// A fill of the account on SYMBOL: positive quantity buys, negative sells.
        /// </summary>
        public static ITrade Trade(int accountId, int quantity, decimal price, DateTime when, TradeType type)
        {
            int id = ++_tradeCounter;
            // For example, a quantity of 3 gives a bought quantity of 3 and a sold quantity of 0,
            // -2 gives 0 and 2, and 0 gives 0 on both sides.
            var data = new TradeData(when, SYMBOL, quantity > 0 ? quantity : 0, quantity < 0 ? -quantity : 0, price, accountId,
                "T" + id, "X" + id, "O" + id, type, "USD", price.ToString(), 1, string.Empty, string.Empty, when.Date);
            return new TradeImpl(data, new OrderRoutingSettingsStub());
        }
    }
}

/*
 * Declares the application's performance counters as static descriptors and makes sure the Windows
 * performance category holding them exists. Each CounterDescriptor adds its creation data to the
 * shared _allCounters collection while the static fields initialize, so by the time the static
 * constructor runs the collection lists every declared counter in declaration order. If counters
 * are enabled in configuration, an existing category is kept when it already has all those names;
 * otherwise it is deleted and created anew. Get later opens a writable PerformanceCounter by name,
 * or returns a do-nothing wrapper when counters are disabled.
 */
using System.Diagnostics;
using System.Linq;
using QUAREVIA.Trader.Core.Config;

namespace QUAREVIA.Trader.Core.Performance
{
    /// <summary>
    /// A container for general performance counters in the application.  Contains the names, helps,
    /// and type of counters.  The counters are created when the MTT starts up unless all of them
    /// already exist in the performance category.
    /// </summary>
    public static class Counters
    {
        #region Constants

        private const string CATEGORY_NAME = "QUAREVIA.Trader";
        
        #endregion

        public sealed class CounterDescriptor
        {
            public readonly string Name;
            public readonly string Help;
            public readonly PerformanceCounterType Type;

            internal CounterDescriptor(string name, PerformanceCounterType counterType, string help)
            {
                Name = name;
                Help = help;
                Type = counterType;

               // This runs during static field initialization of Counters, so _allCounters must
               // stay declared above every descriptor field. Static initializers run in textual
               // order, and a descriptor declared first would find the collection still null.
               _allCounters.Add(new CounterCreationData(Name, Help, Type));
            }

            public CounterWrapper Get()
            {
                // When counters are disabled the static constructor never creates the category, so
                // no PerformanceCounter is opened and the shared do-nothing wrapper is returned.
                if (!Configuration.EnablePerformanceCounters)
                {
                    return _empty;
                }

                // Each call opens a new writable instance because readOnly is false. The name must
                // match a counter registered in the category.
                return new CounterWrapper(new PerformanceCounter(CATEGORY_NAME, Name, false));
            }

            /// <summary>
            /// Shared by every descriptor, because a wrapper around null holds no state and ignores
            /// all updates.
            /// </summary>
            private static readonly CounterWrapper _empty = new CounterWrapper(null);
        }

        #region Private fields
        private static readonly CounterCreationDataCollection _allCounters = new CounterCreationDataCollection();
        #endregion

        #region Counters
        
        public static readonly CounterDescriptor TotalInstruments = new CounterDescriptor(
            "Total Instruments",
            PerformanceCounterType.NumberOfItems32,
            "The number of instruments that the Instrument Manager is tracking.");

        public static readonly CounterDescriptor GWInboundPerSec = new CounterDescriptor
                (
                "Gateway Inbound Per Sec",
                PerformanceCounterType.RateOfCountsPerSecond32,
                "The number of messages received from Gateway per second."
                );

        public static readonly CounterDescriptor GWOutboundPerSec = new CounterDescriptor
                (
                "Gateway Outbound Per Sec",
                PerformanceCounterType.RateOfCountsPerSecond32,
                "The number of messages sent to Gateway per second."
                );

        public static readonly CounterDescriptor DataBridgeUpdatesPerSec = new CounterDescriptor
                (
                "DataBridge Updates Per Sec",
                PerformanceCounterType.RateOfCountsPerSecond32,
                "The number of DataBridge Updates events that occurred in the last second."
                );

        public static readonly CounterDescriptor MillisecondsFromPlaceToFillForMarket = new CounterDescriptor
            (
                "Time from place to fill",
                PerformanceCounterType.NumberOfItems32,
                "The time in milliseconds from placing a market order until Gateway confirms the fill.  Not an average, just the time for the the last filled order."
            );

        public static readonly CounterDescriptor MillisecondsFromPlaceToInOrderBook = new CounterDescriptor
            (
                "Time from place to InBook",
                PerformanceCounterType.NumberOfItems32,
                "The time in milliseconds from placing an order until Gateway responds it is in the book.  Not an average, just the time for the the order that was accepted into the Order Book."
            );

        public static readonly CounterDescriptor ApiCurrentNumberOfRequests = new CounterDescriptor
            (
                "API.Current # of requests",
                PerformanceCounterType.NumberOfItems32,
                "Amount of 'current' requests in processing."
            );

        public static readonly CounterDescriptor ApiCurrentResponseRate = new CounterDescriptor
            (
                "API.Current Response/sec",
                PerformanceCounterType.RateOfCountsPerSecond32,
                "The number of current response sent by second."
            );
        
        public static readonly CounterDescriptor ApiCurrentResponseLoad = new CounterDescriptor
            (
                "API.Current Response Load",
                PerformanceCounterType.RateOfCountsPerSecond32,
                "The amount of changed properties and quotes sent as response for second."
            );

        /// <summary>
        /// An AverageCount64 counter needs its AverageBase counter right after it in the creation
        /// collection. That holds because the base is declared next and descriptors register in
        /// declaration order.
        /// </summary>
        public static readonly CounterDescriptor ServerTimeDelay = new CounterDescriptor
            (
                "Quotes delay - server, ms",
                PerformanceCounterType.AverageCount64,
                "For Trade quotes measure average delay in ms (difference between server time stamp and local time, at the moment quote is applied to InstrumentState)"
            );

        public static readonly CounterDescriptor ServerTimeDelayBase = new CounterDescriptor
            (
                "Server Time Delay Base",
                PerformanceCounterType.AverageBase,
                "Base measure for previous counter."
            );
        #endregion
        
        #region Static Ctor
        /// <summary>
        /// Runs after all static field initializers, so every descriptor has already added itself
        /// to _allCounters.
        /// </summary>
        static Counters()
        {
            if (Configuration.EnablePerformanceCounters)
            {
                initializeCategory();
            }
        }
        #endregion

        #region Private Methods
        private static void initializeCategory()
        {
            if (PerformanceCounterCategory.Exists(CATEGORY_NAME))
            {
                var category = new PerformanceCounterCategory(CATEGORY_NAME);
                var existingCounters = category.GetCounters().Select(counter => counter.CounterName).ToList();
                var allCounters = _allCounters.OfType<CounterCreationData>().Select(counter => counter.CounterName);
                // Intersect drops duplicates and ignores extra counters already in the category,
                // so the test passes only when every declared name is present. For example, adding
                // a new descriptor leaves the count one short and forces a rebuild.
                if (allCounters.Intersect(existingCounters).Count() == _allCounters.Count)
                { // If we have all our counters then great!
                    return; // All the counters have been setup.
                }
                // We don't have all our counters then we need a fresh start.
                PerformanceCounterCategory.Delete(CATEGORY_NAME);
            }
            // The whole counter set is registered in one call, since an existing category cannot
            // gain counters one by one. This is why a partial category is deleted first.
            PerformanceCounterCategory.Create(CATEGORY_NAME, "Custom performance timers for QUAREVIATrader application",
                                              PerformanceCounterCategoryType.Unknown, _allCounters);
        }
        #endregion
    }
}

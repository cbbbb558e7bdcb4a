/*
 * A closed set of named hub kinds that behaves like a string. It converts implicitly to its Name,
 * and a name converts back through a registry filled in the static constructor. The constructor is
 * private, so the instances created there are the only ones; converting an unregistered name
 * throws KeyNotFoundException.
 */
using System.Collections.Generic;

namespace Modal.API.Commands
{
    public class VHubType
    {
        static VHubType()
        {
            Identity = new VHubType("Identity");
            CommittedFlow = new VHubType("CommittedFlow");
            ProjectedFlow = new VHubType("ProjectedFlow");
            CommittedValuation = new VHubType("CommittedValuation");
            ProjectedValuation = new VHubType("ProjectedValuation");
            Order = new VHubType("Order");
            StockQuote = new VHubType("StockQuote");
            TradeTick = new VHubType("TradeTick");
            Partners = new VHubType("Partners");
            OfferBook = new VHubType("OfferBook");
            // Items must exist before AddItems runs. A duplicate name would make Dictionary.Add
            // throw ArgumentException and fail type initialization.
            Items = new Dictionary<string, VHubType>();
            AddItems(Identity, CommittedFlow, ProjectedFlow, CommittedValuation, ProjectedValuation, Order, StockQuote, OfferBook, TradeTick, Partners);
        }


        public static VHubType Identity;
        public static VHubType CommittedFlow;
        public static VHubType ProjectedFlow;
        public static VHubType CommittedValuation;
        public static VHubType ProjectedValuation;
        public static VHubType Order;
        public static VHubType StockQuote;
        public static VHubType TradeTick;
        public static VHubType Partners;
        public static VHubType OfferBook;

        private static Dictionary<string, VHubType> Items { get; }

        private static void AddItems(params VHubType[] types)
        {
            foreach (var type in types)
            {
                Items.Add(type.Name, type);
            }
        }

        private VHubType(string type)
        {
            Name = type;
        }

        public string Name { get; }

        public override string ToString() => Name;
        /// <summary>
        /// A null instance throws NullReferenceException here.
        /// </summary>
        public static implicit operator string(VHubType type) => type.Name;
        /// <summary>
        /// Looks the name up in the registry. An unknown name throws KeyNotFoundException, and a
        /// null name throws ArgumentNullException.
        /// </summary>
        public static implicit operator VHubType(string type) => Items[type];
    }
}

/*
 * Immutable value type holding a set of order execution-instruction flags, combined with | and
 * compared by value. Conversion both to and from the gateway's EXECINST elements goes through one
 * table that pairs each flag with its type string. Adding an instruction therefore takes a Flags
 * member, a table entry and a public static instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>
    /// The execution instructions of an order as flags; the gateway carries each flag as an EXECINST
    /// element of the placed order.
    /// </summary>
    [Serializable]
    public struct OrderModifier : IEquatable<OrderModifier>
    {
        /// <summary>
        /// Each member is its own bit, so any combination fits in one value; e.g.
        /// AllOrNone|Trailing is 9. GetHashCode and ToString expose these bits directly.
        /// </summary>
        [Flags]
        private enum Flags
        {
            None = 0,
            AllOrNone = 1,
            Iceberg = 2,
            QuantityTriggered = 4,
            Trailing = 8,
            Funari = 16,
            MarketIfTouched = 32
        }

        /// <summary>
        /// The one table used in both directions between flags and EXECINST type strings. Its order
        /// sets the order of the produced elements, e.g. Trailing|AllOrNone gives [AON, TRAIL]. A
        /// flag with no entry here would never reach the wire.
        /// </summary>
        private static readonly KeyValuePair<Flags, string>[] _instructionTypes =
        {
            new KeyValuePair<Flags, string>(Flags.AllOrNone, "AON"),
            new KeyValuePair<Flags, string>(Flags.Iceberg, "ICBRG"),
            new KeyValuePair<Flags, string>(Flags.QuantityTriggered, "QT"),
            new KeyValuePair<Flags, string>(Flags.Trailing, "TRAIL"),
            new KeyValuePair<Flags, string>(Flags.Funari, "FUNARI"),
            new KeyValuePair<Flags, string>(Flags.MarketIfTouched, "MIT")
        };

        public static readonly OrderModifier None = new OrderModifier(Flags.None);
        public static readonly OrderModifier AllOrNone = new OrderModifier(Flags.AllOrNone);
        public static readonly OrderModifier Iceberg = new OrderModifier(Flags.Iceberg);
        public static readonly OrderModifier QuantityTriggered = new OrderModifier(Flags.QuantityTriggered);
        public static readonly OrderModifier Trailing = new OrderModifier(Flags.Trailing);
        public static readonly OrderModifier Funari = new OrderModifier(Flags.Funari);
        public static readonly OrderModifier MarketIfTouched = new OrderModifier(Flags.MarketIfTouched);

        /// <summary>
        /// default(OrderModifier) holds 0 and so equals None.
        /// </summary>
        private readonly Flags _flags;

        private OrderModifier(Flags flags)
        {
            _flags = flags;
        }

        public bool HasAllOrNoneFlag { get { return (_flags & Flags.AllOrNone) != 0; } }
        public bool HasIcebergOrderFlag { get { return (_flags & Flags.Iceberg) != 0; } }
        public bool HasQuantityTriggeredFlag { get { return (_flags & Flags.QuantityTriggered) != 0; } }
        public bool HasTrailingPriceFlag { get { return (_flags & Flags.Trailing) != 0; } }
        public bool HasFunariOrderFlag { get { return (_flags & Flags.Funari) != 0; } }
        public bool HasMarketIfTouchOrderFlag { get { return (_flags & Flags.MarketIfTouched) != 0; } }

        /// <summary>The EXECINST elements that carry these flags; null when there are none.</summary>
        public GatewayExecutionInstructionsList ExecutionInstructionsAttribute()
        {
            // A lambda inside a struct method cannot capture this, so the field is copied to a
            // local first.
            var flags = _flags;
            var types = _instructionTypes.Where(p => (flags & p.Key) != 0).Select(p => p.Value).ToList();
            // No flags give null rather than an empty list.
            return types.Count == 0 ? null : new GatewayExecutionInstructionsList(types);
        }

        /// <summary>The flags that EXECINST elements carry; unknown instructions are ignored.</summary>
        public static OrderModifier FromExecutionInstructions(IEnumerable<GatewayExecutionInstructions> instructions)
        {
            var flags = Flags.None;
            if (instructions != null)
            {
                foreach (var instruction in instructions)
                {
                    foreach (var pair in _instructionTypes)
                    {
                        // Type strings must match exactly, case included; null entries and unknown
                        // types add nothing, and repeats OR in harmlessly. E.g. [MIT, XYZ, AON]
                        // gives AllOrNone|MarketIfTouched.
                        if (instruction != null && instruction.Type == pair.Value)
                            flags |= pair.Key;
                    }
                }
            }
            return new OrderModifier(flags);
        }

        /// <summary>
        /// Union of both flag sets, e.g. Iceberg | Trailing carries both flags.
        /// </summary>
        public static OrderModifier operator |(OrderModifier left, OrderModifier right)
        {
            return new OrderModifier(left._flags | right._flags);
        }

        public static bool operator ==(OrderModifier left, OrderModifier right)
        {
            // Value equality on the bits alone, consistent with Equals and GetHashCode.
            return left._flags == right._flags;
        }

        public static bool operator !=(OrderModifier left, OrderModifier right)
        {
            return left._flags != right._flags;
        }

        public bool Equals(OrderModifier other)
        {
            return _flags == other._flags;
        }

        public override bool Equals(object obj)
        {
            return obj is OrderModifier && Equals((OrderModifier)obj);
        }

        public override int GetHashCode()
        {
            // The hash is the bit pattern itself, e.g. 10 for Iceberg|Trailing.
            return (int)_flags;
        }

        public override string ToString()
        {
            // Flags enum text, e.g. "AllOrNone, Iceberg" for 3 and "None" for 0.
            return _flags.ToString();
        }
    }
}

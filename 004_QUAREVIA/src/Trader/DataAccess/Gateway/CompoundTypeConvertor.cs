/*
 * Maps the client-side CompoundOrderType onto two other enumerations: CompoundItemType and
 * GatewayCompoundOrderType. Each method is a static switch over the same four kinds: Batch,
 * OrderCancelsOrder, OrderPlacesOrder and Spread. Any other value, such as an integer cast to the
 * enum, throws QUAREVIAException instead of returning a default. GetPCOTypeCotype and
 * GetMODCORDERTypeCotype return the same result for every input.
 */
using QUAREVIA.Trader.Core.Exceptions;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    /// <summary>Convertor between CompoundOrderType, GatewayCompoundOrderType and CompoundItemType</summary>
    public abstract class CompoundTypeConvertor
    {
        /// <summary>Gets CompoundItemType for CompoundOrderType</summary>
        public static CompoundItemType GetCompoundItemType(CompoundOrderType value)
        {
            // Example: Spread yields SpreadCompound, and OrderCancelsOrder yields OCOCompound.
            switch (value)
            {
                case CompoundOrderType.Batch:
                    return CompoundItemType.BatchCompound;
                case CompoundOrderType.OrderCancelsOrder:
                    return CompoundItemType.OCOCompound;
                case CompoundOrderType.OrderPlacesOrder:
                    return CompoundItemType.OPOCompound;
                case CompoundOrderType.Spread:
                    return CompoundItemType.SpreadCompound;
                default:
                    // Throwing here keeps an unknown kind from being sent as some arbitrary item
                    // type.
                    throw new QUAREVIAException("Unknown type of the compound order");
            }
        }

        /// <summary>Gets GatewayCompoundOrderType for CompoundOrderType</summary>
        public static GatewayCompoundOrderType GetPCOTypeCotype(CompoundOrderType value)
        {
            // Batch maps to BatchCompound; the two order-linking kinds keep their names.
            switch (value)
            {
                case CompoundOrderType.OrderCancelsOrder:
                    return GatewayCompoundOrderType.OrderCancelsOrder;
                case CompoundOrderType.OrderPlacesOrder:
                    return GatewayCompoundOrderType.OrderPlacesOrder;
                case CompoundOrderType.Batch:
                    return GatewayCompoundOrderType.BatchCompound;
                case CompoundOrderType.Spread:
                    return GatewayCompoundOrderType.SpreadCompound;
                default:
                    throw new QUAREVIAException("Unknown type of the compound order");
            }
        }

        /// <summary>Gets GatewayCompoundOrderType for CompoundOrderType</summary>
        public static GatewayCompoundOrderType GetMODCORDERTypeCotype(CompoundOrderType value)
        {
            // The case order differs from GetCompoundItemType, but the value-to-result pairs match
            // GetPCOTypeCotype exactly.
            switch (value)
            {
                case CompoundOrderType.OrderCancelsOrder:
                    return GatewayCompoundOrderType.OrderCancelsOrder;
                case CompoundOrderType.OrderPlacesOrder:
                    return GatewayCompoundOrderType.OrderPlacesOrder;
                case CompoundOrderType.Batch:
                    return GatewayCompoundOrderType.BatchCompound;
                case CompoundOrderType.Spread:
                    return GatewayCompoundOrderType.SpreadCompound;
                default:
                    throw new QUAREVIAException("Unknown type of the compound order");
            }
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
    /// <summary>
    /// This class contains all data that represent a compound order that is really going to be submitted to the QUAREVIA
    /// Gateway.
    /// </summary>
    public class GatewayCompoundOrder
    {
        #region Public Members

        /// <summary>
        /// Type of compound order.
        /// </summary>
        public readonly CompoundOrderType CompoundType;

        /// <summary>
        /// Compound order GUID.
        /// </summary>
        public readonly Guid CompoundOrderGuid;

        /// <summary>
        /// Compound order ID.
        /// </summary>
        public readonly GatewayId CompoundOrderid;

        /// <summary>
        /// Defines whether orders at inner levels (if they exist) should be placed immediately after all of their child
        /// orders are partially filled.
        /// </summary>
        public readonly bool ExecuteOnpartialFill;

        /// <summary>
        /// Gets collection where items are stored by their slot number within a compound order.
        /// </summary>
        public IDictionary OrdersByPosition
        {
            // The returned collection is the live sorted list, so callers see it ordered by slot
            // number and any change they make alters this order.
            get { return _itemsCollection; }
        }

        /// <summary>
        /// Creates new instance of Gateway compound order structure from Google Protocol Buffers structure.
        /// </summary>
        /// <param name="pco">Initialized Protocol Buffers structure</param>
        public GatewayCompoundOrder(
            GatewayPlaceCompoundOrder pco
            )
        {
            //
            // Check arguments and convert them to internal ones
            //
            GatewayUtilities.CheckPCOStructure(pco);
            // Structure checks run before any field is converted, so a malformed message fails
            // here rather than partway through the conversion.
            CompoundType = GatewayUtilities.ConvertOrderCompoundTypeFromGWFormat(pco.CompoundOrderType);
            CompoundOrderGuid = new Guid(pco.PlaceCompoundOrderGuid);
            CompoundOrderid = pco.CompoundOrderId;
            ExecuteOnpartialFill = pco.ExecuteOnPartialFill.ToBoolean();

            //
            // Create collection where items will be stored by their slot number within a compound order
            //
            foreach (CORDERType cord in pco.CompoundOrders)
            {
                GatewayUtilities.CheckCORDERStructure(cord);
                int pos = GatewayUtilities.ConvertIntFromGWFormat(cord.pos);
                // Slot numbers must be unique within one compound order; a duplicate rejects the
                // whole message instead of replacing the earlier item.
                if (_itemsCollection.ContainsKey(pos))
                {
                    throw new ArgumentException("Compound order structure contains CORDERs with the same positions", "pco");
                }

                // An inner compound order is wrapped recursively, so a nested tree becomes a tree
                // of these objects, each sorted by its own slots.
                if (cord.Item is GatewayPlaceCompoundOrder)
                {
                    //
                    // Inner compound order
                    //
                    _itemsCollection.Add(pos, new GatewayCompoundOrder((GatewayPlaceCompoundOrder) cord.Item));
                }

                // This chain is separate from the inner compound check above; an item matching
                // none of these types is skipped and its slot stays empty.
                if (cord.Item is GatewayPlaceOrder)
                {
                    _itemsCollection.Add(
                        pos, new GatewayGuid(GatewayGuidType.Order, new Guid(((GatewayPlaceOrder) cord.Item).PlaceOrderGuid))
                        );
                }
                else if (cord.Item is UWOType)
                {
                    //
                    // This is unified work order
                    //
                    _itemsCollection.Add(pos, new GatewayGuid(GatewayGuidType.Order, new Guid(((UWOType) cord.Item).poguid)));
                }
                else if (cord.Item is UWCOType)
                {
                    //
                    // This is unified work compound order
                    //
                    _itemsCollection.Add(
                        pos, new GatewayGuid(GatewayGuidType.CompoundOrder, new Guid(((UWCOType) cord.Item).pcoguid))
                        );
                }
                else if (cord.Item is GatewayCompoundOrderGuid)
                {
                    // This item is recorded as an order GUID even though its type name refers to a
                    // compound order.
                    _itemsCollection.Add(
                        pos,
                        new GatewayGuid(GatewayGuidType.Order, new Guid(((GatewayCompoundOrderGuid) cord.Item).PlaceOrderGuid))
                        );
                }
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// SortedList keeps keys in ascending order, so enumerating the items follows slot
        /// positions.
        /// </summary>
        private readonly SortedList _itemsCollection = new SortedList();

        #endregion
    }
}

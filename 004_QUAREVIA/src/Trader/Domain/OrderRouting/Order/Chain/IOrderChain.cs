using System;
using System.Collections;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.Chain
{
    /// <summary>
    /// Interface which describes chain of orders as tree.
    /// </summary>
    /// <remarks>
    /// Bracket orders, OCO orders, scale orders,
    /// algos - all these order types require more than one order in order to be placed.
    /// There are 2 ways to query and display compound order state: individually, or as an aggregate. You need chain in order to do the latter.
    /// </remarks>
    public interface IOrderChain
    {
        /// <summary>
        /// Gets the GUID for this chain item.
        /// </summary>
        /// <value>The GUID from client.</value>
        Guid GuidFromClient { get; }

        /// <summary>
        /// Gets the compound id from gateway for bracket or OCO order chain
        /// </summary>
        /// <value>The Compound id from gateway for bracket or OCO order chain</value>
        GatewayId CompoundIdFromGW { get; }

        /// <summary>
        /// Gets whether order chain item is root or not.
        /// </summary>
        /// <value><c>true</c> if this instance is root; otherwise, <c>false</c>.</value>
        bool IsRoot { get; }

        /// <summary>
        /// Gets whether chain item can be root or not.
        /// </summary>
        /// <value><c>true</c> if this instance can be root; otherwise, <c>false</c>.</value>
        bool CanBeRoot { get; }

        /// <summary>
        /// Gets the type of the order chain compound item.
        /// </summary>
        /// <value>The type of the compound order.</value>
        CompoundItemType Type { get; }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>The state.</value>
        CompoundItemState State { get; }

        /// <summary>
        /// Gets the root order chain item.
        /// </summary>
        /// <value>The root.</value>
        /// <remarks>
        /// Should always return IOrderChainItem, but could cause null exceptions if model is mailformed
        /// </remarks>
        IOrderChain Root { get; }

        /// <summary>
        /// Gets or sets the parent order chain item.
        /// </summary>
        /// <value>The parent.</value>
        /// <remarks>
        /// Should never return <c>null</c>
        /// </remarks>
        /// <exception cref="ArgumentNullException">Throw if value is <c>null</c></exception>
        IOrderChain Parent { get; set; }

        /// <summary>
        /// Gets or sets the order chain's item position relatively to parent's children collection.
        /// </summary>
        /// <value>The position.</value>
        int Position { get; set; }

        /// <summary>
        /// Gets read-only childs collections.
        /// </summary>
        /// <value>The batch collection.</value>
        IEnumerable ChildCollection {get;}

        /// <summary>
        /// Gets all orders.
        /// </summary>
        /// <returns>all orders of chand</returns>
        IEnumerable<IOrder> GetAllOrdersList();

        /// <summary>
        ///     Adds the order chain item to the collection.
        /// </summary>
        /// <param name="value">The child to add to the collection</param>
        /// <remarks>
        /// In case of hierarchy violation parent will be replaced with new one
        /// </remarks>
        void AddOrReplace(IOrderChain value);

        /// <summary>
        /// Removes the child if any.
        /// </summary>
        /// <param name="items">The chain items for remove.</param>
        void RemoveChilds(IOrderChain[] items);

        /// <summary>
        /// Destroys this item.
        /// </summary>
        void DestroyItem();
    }
}

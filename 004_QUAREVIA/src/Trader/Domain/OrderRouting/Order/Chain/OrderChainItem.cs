/*
 * Leaf node of an order chain that wraps exactly one order. It can never be a root and holds no
 * children, so the child-editing calls throw, and it gets Root by asking its parent. The owning
 * chain sets Parent and Position, and DestroyItem later unlinks the item from both the parent and
 * the order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.Chain
{
	public sealed class OrderChainItem : IOrderChain
	{
		#region Private Members

		/// <summary>
		/// int.MinValue marks an item with no place in a chain; DestroyItem sets it back to this
		/// value.
		/// </summary>
		private int _position = int.MinValue;
		private IOrder _order;
		private IOrderChain _parent;
		private CompoundItemState _state;

		#endregion

		#region Constructors

		public OrderChainItem(IOrder order, bool isChainAccepted)
		{
			if (order == null)
			{
				throw new ArgumentNullException("order");
			}

			_order = order;
			// A new item starts as InClient unless the chain it joins is already accepted;
			// SetAccepted moves it to Accepted later.
			_state = isChainAccepted ? CompoundItemState.Accepted : CompoundItemState.InClient;
		}

		#endregion

		#region Public Properties

		public Guid GuidFromClient
		{
			get { return _order.GuidFromClient; }
		}

		public GatewayId CompoundIdFromGW
		{
			get { return _order.GetMostRecentIdFromGateway(); }
		}

		public bool IsRoot
		{
			get { return false; }
		}

		public bool CanBeRoot
		{
			get { return false; }
		}

		public CompoundItemType Type
		{
			get { return CompoundItemType.Order; }
		}

		public CompoundItemState State
		{
			get { return _state; }
		}


		public IOrderChain Root
		{
			// Parent must be set first, because on a detached or destroyed item this dereferences
			// null.
			get { return _parent.Root; }
		}

		public IOrderChain Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		public int Position
		{
			get { return _position; }
			set { _position = value; }
		}

		#endregion

		#region Public Methods

		public IEnumerable<IOrder> GetAllOrdersList()
		{
			yield return _order;
		}

		public void AddOrReplace(IOrderChain value)
		{
			throw new InvalidOperationException();
		}

		public IEnumerable ChildCollection
		{
			get { return new object[0]; }
		}

		public void RemoveChilds(IOrderChain[] items)
		{
			throw new InvalidOperationException();
		}

		public void DestroyItem()
		{
			Position = int.MinValue;
			_parent = null;
			// The order's back-reference is cleared before the order is dropped. Afterwards,
			// members that read the order, such as GuidFromClient, fail.
			_order.OrderChain = null;
			_order = null;
		}

		public void SetAccepted()
		{
			_state = CompoundItemState.Accepted;
		}

		#endregion
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.DataAccess.Gateway;

namespace QUAREVIA.Trader.Domain.OrderRouting.Order.Chain
{
	/// <summary>
	/// Inner node of an order chain: a compound order (OCO, OPO, batch, spread, bracket) whose
	/// children are orders or other compounds, each at its position.
	/// </summary>
	public sealed class CompoundChain : IOrderChain
	{
		#region Private Members

		private readonly Guid _guidFromClient;
		private readonly CompoundItemType _type;
		private readonly Hashtable _childsByGuid = new Hashtable();
		private GatewayId _compoundIdFromGW;
		private CompoundItemState _state;
		private IOrderChain _parent;
		private int _position;

		#endregion

		#region Constructors

		/// <summary>
		/// A compound built by the client, not yet known to the gateway.
		/// </summary>
		public CompoundChain(Guid guidFromClient, CompoundItemType type)
		{
			_guidFromClient = guidFromClient;
			_type = type;
			_compoundIdFromGW = GatewayId.Empty;
			_state = CompoundItemState.InClientOnly;
		}

		/// <summary>
		/// A compound reported by the gateway under its id.
		/// </summary>
		public CompoundChain(CompoundItemType type, GatewayId compoundIdFromGW, Guid guidFromClient)
			: this(guidFromClient, type)
		{
			SetCompoundId(compoundIdFromGW);
		}

		#endregion

		#region Public Properties

		public Guid GuidFromClient
		{
			get { return _guidFromClient; }
		}

		public GatewayId CompoundIdFromGW
		{
			get { return _compoundIdFromGW; }
		}

		public bool IsRoot
		{
			get { return _parent == null; }
		}

		public bool CanBeRoot
		{
			get { return true; }
		}

		public CompoundItemType Type
		{
			get { return _type; }
		}

		public CompoundItemState State
		{
			get { return _state; }
		}

		public IOrderChain Root
		{
			get { return _parent == null ? this : _parent.Root; }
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

		/// <summary>
		/// The children keyed by their GUID from client.
		/// </summary>
		public IDictionary ChildsByGuid
		{
			get { return _childsByGuid; }
		}

		/// <summary>
		/// The children in the order of their positions.
		/// </summary>
		public IEnumerable ChildCollection
		{
			get { return getChildren(); }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The gateway confirmed the compound under this id.
		/// </summary>
		public void SetCompoundId(GatewayId compoundIdFromGW)
		{
			_compoundIdFromGW = compoundIdFromGW;
			_state = CompoundItemState.Accepted;
		}

		public IEnumerable<IOrder> GetAllOrdersList()
		{
			return getChildren().SelectMany(child => child.GetAllOrdersList()).ToList();
		}

		public void AddOrReplace(IOrderChain value)
		{
			if (value == null)
				throw new ArgumentNullException("value");

			// An item moved here from another parent leaves that parent first.
			if (value.Parent != null && !ReferenceEquals(value.Parent, this))
				value.Parent.RemoveChilds(new[] { value });

			value.Parent = this;
			_childsByGuid[value.GuidFromClient] = value;
		}

		public void RemoveChilds(IOrderChain[] items)
		{
			foreach (var item in items)
			{
				if (ReferenceEquals(_childsByGuid[item.GuidFromClient], item))
					_childsByGuid.Remove(item.GuidFromClient);
			}
		}

		public void DestroyItem()
		{
			foreach (var child in getChildren())
				child.DestroyItem();

			_childsByGuid.Clear();
			_parent = null;
			_position = int.MinValue;
		}

		#endregion

		private List<IOrderChain> getChildren()
		{
			return _childsByGuid.Values.Cast<IOrderChain>().OrderBy(child => child.Position).ToList();
		}
	}
}

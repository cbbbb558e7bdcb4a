using VeltaLia.Cbi;

namespace VeltaLia.Adapter
{
	/// <summary>
	/// Adapter-side order operations; distinct from VeltaLia.Cbi.IOrder, which exposes order state.
	/// </summary>
	public interface IOrder
	{
		void Cancel(Order order);

		void Remap(Order oldOrder, Order newOrder);

		void Submit(Order order);
	}
}

/*
 * Adapter capability to change an existing order, apart from IOrder's submit, cancel and remap.
 */
using VeltaLia.Cbi;

namespace VeltaLia.Adapter
{
	public interface IOrderChange
	{
		void Change(Order order);
	}
}

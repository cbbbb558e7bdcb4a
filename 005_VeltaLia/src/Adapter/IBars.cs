/*
 * Adapter capability that takes a Bars object as a data request.
 */
using VeltaLia.Data;

namespace VeltaLia.Adapter
{
	public interface IBars
	{
		void Request(Bars bars);
	}
}

/*
 * Adapter variant that also returns its contracts as an untyped ArrayList.
 */
using System.Collections;

namespace VeltaLia.Adapter
{
	public interface IPatsAdapter : IAdapter
	{
		ArrayList GetContracts();
	}
}

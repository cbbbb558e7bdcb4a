/*
 * Insert, update and remove operations, hidden from COM clients.
 */
using System.Runtime.InteropServices;

namespace VeltaLia.Cbi
{
	[ComVisible(false)]
	public enum Operation
	{
		Insert,
		Update,
		Remove
	}
}

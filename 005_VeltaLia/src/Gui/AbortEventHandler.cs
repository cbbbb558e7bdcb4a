/*
 * Delegate for abort events carrying plain EventArgs; IProgress declares its Abort event with this
 * type.
 */
using System;

namespace VeltaLia.Gui
{
	public delegate void AbortEventHandler(object sender, EventArgs e);
}

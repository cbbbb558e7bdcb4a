/*
 * Declares the delegate for output events, with compiler warning 1591 for missing XML comments
 * turned off.
 */
#pragma warning disable 1591

namespace VeltaLia.Code
{
	#region OutputEventHandler

	public delegate void OutputEventHandler(object sender, OutputEventArgs e);

	#endregion
}

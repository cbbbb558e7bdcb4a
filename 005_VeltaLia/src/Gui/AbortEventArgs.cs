using System;

namespace VeltaLia.Gui
{
	/// <summary>
	/// Arguments of the progress dialog's abort: a handler sets Aborted when the work was stopped.
	/// </summary>
	public class AbortEventArgs : EventArgs
	{
		private bool aborted;

		public AbortEventArgs(bool aborted)
		{
			this.aborted = aborted;
		}

		public bool Aborted
		{
			get { return aborted; }
			set { aborted = value; }
		}
	}
}

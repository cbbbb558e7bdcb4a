/*
 * Holds a string, which ToString returns, alongside an ArrayList that each instance creates empty.
 */
using System.Collections;
using VeltaLia.Cbi;

namespace VeltaLia.Data
{
	internal class ListBoxItem
	{
		public string	ntInstrumentName;
		public System.Collections.ArrayList	msInstrumentNames	= new System.Collections.ArrayList();

		/// <summary>
		/// Returns NewsTools ListBoxItem ToString() method.
		/// </summary>
		public override string ToString()
		{
			// Returns null until ntInstrumentName is assigned.
			return this.ntInstrumentName;
		}
	}
}

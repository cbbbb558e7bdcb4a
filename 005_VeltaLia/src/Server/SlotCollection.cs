/*
 * Gives slot-typed access over the untyped list held by the base collection, so callers read and
 * search slots without casting.
 */
using System;
using System.Collections;
using VeltaLia.Cbi;

namespace VeltaLia.Server
{
	/// <summary>
	/// Collection of slots
	/// </summary>
	public class SlotCollection : VeltaLia.Cbi.NTCollection
	{
		/// <summary>
		/// Internal, so only code in the same assembly can add slots, while outside callers can
		/// still read, search and remove.
		/// </summary>
		internal	void			Add(Slot slot)			{ List.Add(slot); }
		public		Slot			this[int index]			{ get { return (Slot)List[index]; } }
		public		bool			Contains(Slot value)	{ return ((IList)this).Contains(value); }
		public		void			CopyTo(Slot[] array, int index) { ((ICollection)this).CopyTo(array, index); }
		public		int				IndexOf(Slot value)		{ return ((IList)this).IndexOf(value); }
		public		void			Remove(Slot value)		{ ((IList)this).Remove(value); }
	}
}

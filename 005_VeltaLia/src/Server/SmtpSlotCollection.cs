/*
 * Typed wrapper over the inherited List that stores SmtpSlot objects. Add is internal, so slots
 * are registered only from within the assembly, and SmtpSlot.Close locks this collection while it
 * removes itself.
 */
using System;
using VeltaLia.Cbi;

namespace VeltaLia.Server
{
	/// <summary>
	/// Contains a collection of elements
	/// </summary>
	public class SmtpSlotCollection : NTCollection
	{
		internal void Add(SmtpSlot slot)
		{
			List.Add(slot);
		}	

		public SmtpSlot this[int index] 
		{
			get
			{
				return (SmtpSlot) List[index];
			}
		}

		public bool Contains(SmtpSlot value)
		{
			// If value is not of type SmtpSlot, this will return false.
			return (List.Contains(value));
		}

		public void CopyTo(SmtpSlot[] array, int index)
		{
			List.CopyTo(array, index);
		}	

		public int IndexOf(SmtpSlot value)
		{
			// If value is not of type SmtpSlot, this will return -1.
			return (List.IndexOf(value));
		}
		
		public void Remove(SmtpSlot value)
		{
			// If value is not of type SmtpSlot, this will do nothing.
			List.Remove(value);
		}
	}
}

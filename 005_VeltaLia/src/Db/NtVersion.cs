/*
 * Holds a version number and its update time, which starts as the local time at construction.
 */
using System;
using System.Timers;

namespace VeltaLia.Db
{
	internal class NtVersion
	{
		private DateTime	updated = DateTime.Now;
		private int			version;		
		
		public DateTime Updated
		{
			get { return updated; }
			set { updated = value; }
		}
		
		public int Version
		{
			get { return version; }
 			set { version = value; }
		}
	
	}	
}

/*
 * Holds one rollover of a master instrument, with its contract month, date and offset, as filled
 * by DataServer.LoadRollOverCollection.
 */
#region Using declarations
using System;
using System.Xml.Serialization;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Server
{
	internal class RollOverItem
	{
		public DateTime ContractMonth;
		public string MasterInstrument;
		public double Offset;
		public DateTime Date;
		
		public RollOverItem(string masterInstrument, DateTime contractMonth, DateTime date, double offset)
		{
			ContractMonth	= contractMonth;
			Date			= date;
			MasterInstrument= masterInstrument;
			Offset			= offset;
		}
	}
}

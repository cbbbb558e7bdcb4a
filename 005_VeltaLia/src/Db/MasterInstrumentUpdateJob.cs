/*
 * Saves master instruments as one batch. The table is keyed by Id, so a duplicate Id makes Add
 * throw; Run copies the values into a list and persists them together.
 */
using System.Collections;
using Wilson.ORMapper;
using VeltaLia.Cbi;

namespace VeltaLia.Db
{
	internal class MasterInstrumentUpdateJob : IJob
	{
		internal Hashtable	masterInstruments = new Hashtable();
	
		public MasterInstrumentUpdateJob(MasterInstrument masterInstrument)
		{
			masterInstruments.Add(masterInstrument.Id, masterInstrument);
		}

		#region IJob>>>
		public void Run(Transaction transaction)
		{
			ArrayList arList = new ArrayList();
			foreach (MasterInstrument masterInstrument in masterInstruments.Values)
					   arList.Add(masterInstrument);
			
			transaction.PersistChanges(arList);
		}
		#endregion
	}
}

/*
 * Carries futures rollover entries (master instrument, contract month, rollover date, offset)
 * between server and client, in a wire format whose fields depend on the protocol version. One
 * constructor copies the entries from the shared data-server collection and the other reads them
 * from bytes. Process merges received entries into each future's persisted rollovers, all inside
 * one transaction while holding the engine lock.
 */
using System;
using System.Collections;
using System.Diagnostics;
using VeltaLia.Cbi;
using VeltaLia.Data;

namespace VeltaLia.Server
{
	public class RollOverReply : Reply, INTSerializable
	{
		public override ClassId	ClassId
		{
			get { return ClassId.RollOverReply; }
		}

		internal void Process()
		{
			Wilson.ORMapper.Transaction tx;
			MasterInstrument mi;
			bool change;
			RollOver currentRollOverItem;

			lock(Db.Globals.Engine)
			{
				tx = Db.Globals.Engine.BeginTransaction();
				try
				{
					foreach (RollOverItem rollOverItem in rollOverCollection) // for each reply item
					{
						mi = MasterInstrument.GetObject(rollOverItem.MasterInstrument, InstrumentType.Future);

						if (mi!=null)
						{
							change = false;
							currentRollOverItem = null;

							lock (mi.RollOverCollection)
							{
								foreach (RollOver ro in mi.RollOverCollection) // see if persisted has it
								{
									// Months match by year and month only, so two days in the same
									// month count as the same contract.
									if (ro.ContractMonth.ToString("yyyyMM") == rollOverItem.ContractMonth.ToString("yyyyMM"))
									{
										currentRollOverItem = ro;
										break;
									}
								}
							}

							if (currentRollOverItem == null) // new rollover
							{
								lock (mi.RollOverCollection)
									mi.RollOverCollection.Add(new RollOver(rollOverItem.ContractMonth, rollOverItem.Date, rollOverItem.Offset));
								change = true;
							}

							else  // rollover already present, check to see if offset changed
							{
								// A NaN offset, as read from pre-version-2 data, or a different
								// rollover date leaves the stored entry untouched.
								if (!Double.IsNaN(rollOverItem.Offset) && rollOverItem.Date == currentRollOverItem.Date)
								{
									// A stored NaN is always replaced; otherwise any difference
									// above Double.Epsilon counts as a change.
									if (Double.IsNaN(currentRollOverItem.Offset) || Math.Abs(currentRollOverItem.Offset - rollOverItem.Offset) > Double.Epsilon) // dbl comparison
									{
										currentRollOverItem.Offset = rollOverItem.Offset;
										change = true;
									}
								}
							}

							if (change) // persist any changes
							{
								// An untracked instrument is logged and tracked as Updated so
								// PersistChanges writes it.
								if (!Db.Globals.Engine.IsTracked(mi))
								{
									Trace.WriteLine("Server.RollOverReply.Process: WARNING: " + mi.Name);
									Db.Globals.Engine.StartTracking(mi, Wilson.ORMapper.InitialState.Updated);
								}

								// A persist failure is ignored, so later items are still handled
								// and the commit still runs.
								try {tx.PersistChanges(mi);}
								catch {}
					
							}
						}
					}
					
					tx.Commit();
				}
				finally
				{
					if (tx != null)
						((IDisposable)tx).Dispose();
				}
			}
		}

		public ArrayList RollOversCollection
		{ get { return rollOverCollection; } }

		private ArrayList	rollOverCollection = new ArrayList();
		
		public RollOverReply(Bytes bytes, int version)
			: base(bytes, version)
		{
			// A count prefix precedes the entries.
			for (int i = bytes.ReadInt32(); i > 0; --i)
			{
				string		first = bytes.ReadString();
				DateTime	defaultContractMonth = version >= 3 ? bytes.ReadDateTime() : DateTime.Now;
				DateTime rollOverDate = bytes.ReadDateTime();
				double offset = version >= 2 ? bytes.ReadDouble() : double.NaN;
				
				// Before version 3 no contract month is sent, so the rollover date is used as the
				// contract month and the DateTime.Now value is not kept.
				rollOverCollection.Add( new RollOverItem(first, version >= 3 ? defaultContractMonth : rollOverDate, rollOverDate, offset) );
			}
		}

		public RollOverReply(int version)
			: base(version, 0, ErrorCode.NoError, string.Empty)
		{
			// Copies item references while holding the shared collection's lock.
			lock (Cbi.Globals.DataServer.RollOverCollection)
				foreach (RollOverItem ro in Cbi.Globals.DataServer.RollOverCollection)
					rollOverCollection.Add(ro);
		}

		public override void Serialize(Bytes bytes, int version)
		{
			base.Serialize(bytes, version);
			
			// Writes the same layout the reading constructor expects.
			bytes.Write(rollOverCollection.Count);
			foreach (RollOverItem rollOverItem in rollOverCollection)
			{
				bytes.Write(rollOverItem.MasterInstrument);
				
				if (version>=3)
					bytes.Write(rollOverItem.ContractMonth);

				bytes.Write(rollOverItem.Date);

				if (version>=2)
					bytes.Write(rollOverItem.Offset);
			}
		}
	}
}

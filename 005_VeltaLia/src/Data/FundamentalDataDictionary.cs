/*
 * Holds one FundamentalData per instrument for a single Connection, keyed by the instrument's
 * ToString text. The indexer creates an entry on first lookup under a lock and passes the
 * dictionary's connection to each new FundamentalData. Because the class derives from
 * NTDictionary, each add or remove also raises InsertComplete or RemoveComplete through
 * Globals.SynchronizeInvoke.
 */
#region Using declarations
using VeltaLia.Cbi;
using System.Collections;
#endregion

namespace VeltaLia.Data
{
    #region FundamentalDataDictionary
    public class FundamentalDataDictionary : NTDictionary
    {
		#region Variables
        private Connection connection;
		#endregion
		
		#region Methods
        internal void Add(FundamentalData fundamentalData)
        {
            // Instruments whose ToString text is equal share one key, and adding a key that
            // already exists throws an ArgumentException from the underlying Hashtable.
            Dictionary.Add(fundamentalData.Instrument.ToString(), fundamentalData);
        }

        public FundamentalData this[VeltaLia.Cbi.Instrument instrument]
        {
            get
            {
                FundamentalData fundamentalData;
                // The lock makes the contains-then-add step run as one unit against other indexer
                // calls on this dictionary, so two callers get the same FundamentalData.
                lock (this)
                {
					// do we have the FundamentalData for this instrument ?
                    if (!Contains(instrument))
					{
                        Add(new FundamentalData(connection, instrument));
					}

                    fundamentalData = (FundamentalData)Dictionary[instrument.ToString()];
                }
                return fundamentalData;
            }
        }

        public override object Clone()
        {
            // Overridden because the constructor is internal and takes the connection, which the
            // base reflection-based clone cannot supply. The copy shares the same FundamentalData
            // objects.
            FundamentalDataDictionary fundamentalDataDictionary = new FundamentalDataDictionary(connection);

            foreach (object key in Dictionary.Keys)
                fundamentalDataDictionary.Dictionary.Add(key, Dictionary[key]);

            return fundamentalDataDictionary;
        }

        public bool Contains(VeltaLia.Cbi.Instrument instrument)
        {
            return Dictionary.Contains(instrument.ToString());
        }

        internal FundamentalDataDictionary(Connection connection)
        {
            this.connection = connection;
        }

        internal void Remove(FundamentalData fundamentalData)
        {
            // Removing an instrument that has no entry leaves the dictionary unchanged.
            Dictionary.Remove(fundamentalData.Instrument.ToString());
        }

        public ICollection Values
        {
            get { return Dictionary.Values; }
        }
		#endregion
    }
    #endregion
}

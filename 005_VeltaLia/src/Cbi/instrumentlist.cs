/*
 * Keeps named, persisted lists of instruments, each with an XML user-data document, and loads and
 * saves them through the Wilson ORMapper engine. A static cache keyed by list name is filled once
 * by GetObjects: it runs a query over all lists, and each materialized list adds itself to the
 * cache in OnMaterialized. OnCreating and OnUpdating turn UserData into the userDataImpl bytes
 * before the mapper stores them, and OnMaterialized parses those bytes back. OnCreated and
 * OnDeleted keep the cache in step with the database, and together with OnUpdated they raise the
 * static Inserted, Removed and Updated events. GetInstruments turns an instrument name or a
 * bracketed list name into a sorted list of full instrument names.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using Wilson.ORMapper;
using VeltaLia.Db;

namespace VeltaLia.Cbi
{
    /// <summary>
    /// A user-defined instrument list.
    /// </summary>
    /// <remarks>
    /// Not intended for use in user scripts.
    /// </remarks>
    public class InstrumentList : IObjectHelper, IObjectNotification
    {
        /// <summary>
        /// Defaults to a new GUID in "N" format (32 hex digits, no hyphens); the indexer setter
        /// replaces it when a stored list is loaded.
        /// </summary>
        private string id = Guid.NewGuid().ToString("N");
        private string name = "";
        /// <summary>
        /// Persisted form of userData: the UTF-16 bytes of its OuterXml. It stays empty until
        /// OnCreating or OnUpdating fills it, or the mapper sets it from the database.
        /// </summary>
        private byte[] userDataImpl = new byte[0];
        private XmlDocument userData = new XmlDocument();

        /// <summary>
        /// Assigned only through the indexer, so it stays null until the mapper sets it.
        /// </summary>
        private ObjectList instruments;

        public InstrumentList()
        {
            // Gives a new list a root element named after Globals.ProductName, so there is always
            // XML to serialize; loading stored user data later replaces this content.
            UserData.AppendChild(userData.CreateElement(Globals.ProductName));
        }

        public InstrumentList(string name) : this()
        {
            this.name = name;
        }

        internal static ArrayList GetInstruments(string instrumentOrInstrumentList)
        {
            ArrayList instruments = new ArrayList();
            // A leading '<' marks a list name. Substring drops the first and last characters, so
            // "<Default>" looks up "Default". A lone "<" is too short and is treated as an
            // instrument name.
            if (instrumentOrInstrumentList.Length > 1 && instrumentOrInstrumentList[0] == '<')
            {
                // GetObject returns null for an unknown list name, and the result is then empty.
                InstrumentList list = GetObject(instrumentOrInstrumentList.Substring(1, instrumentOrInstrumentList.Length - 2));
                if (list != null)
                    foreach (Instrument instrument in list.Instruments)
                        instruments.Add(instrument.FullName);
            }
            else
            {
                Instrument instrument = null;
                // Instrument names are upper-cased before lookup. If nothing matches, the result
                // is an empty list.
                try { instrument = Instrument.GetObject(instrumentOrInstrumentList.ToUpper()); }
                catch (ArgumentException) {}	// a name GetObject refuses is unknown
                if (instrument != null)
                    instruments.Add(instrument.FullName);
            }
            // Sorts the full-name strings with the default comparer, so callers get the same order
            // whether the names came from one instrument or from a list.
            instruments.Sort();
            return instruments;
        }

        /// <summary>
        /// Maps list name to InstrumentList and also serves as the lock for every cache access.
        /// cacheLoaded records that the one-time database load has run.
        /// </summary>
        internal static Hashtable cache = new Hashtable();
        internal static bool cacheLoaded = false;

        public static InstrumentList GetObject(string name)
        {
            InstrumentList result;
            lock (cache)
            {
                // Loads the instrument cache before the list cache, so lists are materialized only
                // after instruments are available.
                Instrument.GetObjects();
                GetObjects();
                result = (InstrumentList)cache[name];
            }
            return result;
        }

        public static ICollection GetObjects()
        {
            ICollection result;
            lock (cache)
            {
                if (!cacheLoaded)
                {
                    // The engine lock is taken inside the cache lock. Code that takes both locks
                    // must use this same order.
                    lock (VeltaLia.Db.Globals.Engine)
                    {
                        ObjectReader reader = VeltaLia.Db.Globals.Engine.GetObjectReader(new ObjectQuery(typeof(InstrumentList), "", ""));
                        // The loop body is empty on purpose: each Read materializes one list, and
                        // OnMaterialized puts that list into the cache.
                        while (reader.Read())
                            ;
                        reader.Close();
                        cacheLoaded = true;
                    }
                }
                // Returns the Hashtable's own Values view rather than a copy.
                result = cache.Values;
            }
            return result;
        }

        public string Id
        {
            get
            {
                return id;
            }
        }

        private static EventHandler inserted = null;

        public static event EventHandler Inserted
        {
            add
            {
                inserted += value;
            }

            remove
            {
                inserted -= value;
            }
        }

        public ObjectList Instruments
        {
            get
            {
                return instruments;
            }
        }

        private static EventHandler removed = null;

        /// <summary>Designates a function to be called after the list has been removed.</summary>
        /// <remarks>
        /// <para>
        /// <seealso cref="Updated"/>
        /// </para>
        /// <para>
        /// Not intended for use in user scripts.
        /// </para>
        /// </remarks>
        public static event EventHandler Removed
        {
            add
            {
                removed += value;
            }

            remove
            {
                removed -= value;
            }
        }

        private static EventHandler updated = null;

        /// <summary>Designates a function to be called after the list has been updated.</summary>
        /// <remarks>
        /// <para>
        /// <seealso cref="Removed"/>
        /// </para>
        /// <para>
        /// Not intended for use in user scripts.
        /// </para>
        /// </remarks>
        public static event EventHandler Updated
        {
            add
            {
                updated += value;
            }

            remove
            {
                updated -= value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public XmlDocument UserData
        {
            get
            {
                return userData;
            }
        }

        /// <summary>
        /// Gives the mapper access to fields by name; any name other than these four throws. The
        /// mapper sees userDataImpl, not UserData, so the database holds bytes.
        /// </summary>
        public object this[string memberName]
        {
            get
            {
                switch (memberName)
                {
                    case "Id": return id;
                    case "Instruments": return instruments;
                    case "Name": return name;
                    case "userDataImpl": return userDataImpl;
                }
                throw new System.Exception("Invalid Member");
            }

            set
            {
                switch (memberName)
                {
                    case "Id": id = (string)value; break;
                    case "Instruments": instruments = (ObjectList)value; break;
                    case "Name": name = (string)value; break;
                    case "userDataImpl": userDataImpl = (byte[])value; break;
                    default:
                        throw new System.Exception("Invalid Member");
                }
            }
        }

        public void OnCreated(Transaction transaction)
        {
            // Hashtable.Add throws if the name is already cached; in that case Inserted is not
            // raised.
            lock (cache)
                cache.Add(Name, this);
            if (inserted != null)
                inserted(this, new EventArgs());
        }

        public void OnCreating(Transaction transaction)
        {
            // Serializes before the insert so the stored bytes match the current XML.
            userDataImpl = new UnicodeEncoding().GetBytes(UserData.OuterXml);
        }

        public void OnDeleted(Transaction transaction)
        {
            lock (cache)
                cache.Remove(Name);
            if (removed != null)
                removed(this, new EventArgs());
        }

        public void OnDeleting(Transaction transaction)
        {
        }

        public void OnMaterialized(IDataRecord dataRecord)
        {
            // Under a CME or Eurex license, only the list named "Default" goes on. Other lists
            // return here, so they skip loading user data and are never cached. Default keeps only
            // instruments on Default, Cme or Globex exchanges (CME) or on Default or Eurex
            // (Eurex).
            if (License.IsCme || License.IsEurex)
            {
                if (Name != "Default")
                    return;
                // Matching instruments are collected first and removed afterwards, because
                // removing from Instruments inside the foreach would invalidate its enumerator.
                ArrayList remove = new ArrayList();
                foreach (Instrument instrument in Instruments)
                {
                    if ((License.IsCme && instrument.Exchange != Exchange.Default && instrument.Exchange != Exchange.Cme && instrument.Exchange != Exchange.Globex)
                        || (License.IsEurex && instrument.Exchange != Exchange.Default && instrument.Exchange != Exchange.Eurex))
                        remove.Add(instrument);
                }
                foreach (Instrument instrument in remove)
                    Instruments.Remove(instrument);
            }
            if (userDataImpl.Length > 0)
            {
                try
                {
                    // A parse failure is logged, and the list is still cached below.
                    UserData.Load(new XmlTextReader(new StringReader(new UnicodeEncoding().GetString(userDataImpl))));
                }
                catch (System.Exception e)
                {
                    LogEventArgs.ProcessEventArgs(new LogEventArgs(
                        "User list " + Id + ": unable to deserialize user data: " + e.Message, LogLevel.Error));
                }
            }
            else
            {
                // With no stored bytes, UserData keeps the root element created by the
                // constructor.
                LogEventArgs.ProcessEventArgs(new LogEventArgs(
                    "User list " + Id + ": no user data", LogLevel.Error));
            }
            lock (cache)
                if (!cache.Contains(Name))
                    cache.Add(Name, this);
        }

        public void OnPersistError(Transaction transaction, System.Exception exception)
        {
        }

        public void OnUpdated(Transaction transaction)
        {
            if (updated != null)
                updated(this, new EventArgs());
        }

        public void OnUpdating(Transaction transaction)
        {
            userDataImpl = new UnicodeEncoding().GetBytes(UserData.OuterXml);
        }

        /// <summary>
        /// Orders lists by Name using String.CompareTo, which is culture-sensitive.
        /// </summary>
        internal class Comparer : IComparer
        {
            public int Compare(object x, object y)
            {
                return ((InstrumentList)x).Name.CompareTo(((InstrumentList)y).Name);
            }
        }
    }

    /// <summary>
    /// Event data pairing an instrument with a generation number. The instrument is fixed at
    /// construction, but the generation can be changed afterwards.
    /// </summary>
    public class InstrumentNotifyEventArgs : EventArgs
    {
        private Instrument instrument;
        public Instrument Instrument
        {
            get
            {
                return instrument;
            }
        }

        private int generation;
        public int Generation
        {
            get
            {
                return generation;
            }

            set
            {
                generation = value;
            }
        }

        internal InstrumentNotifyEventArgs(Instrument instrument, int generation)
        {
            this.instrument = instrument;
            this.generation = generation;
        }
    }
}

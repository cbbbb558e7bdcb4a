/*
 * Keeps one market data stream and one market depth stream per instrument for a single connection.
 * Each stream is created the first time the indexer asks for it, and every later request gets that
 * same object back. Both classes key their inner dictionary by instrument.ToString(), so two
 * instrument objects with the same text share a single stream.
 */
#region Using declarations
using System.Collections;
using VeltaLia.Data;
#endregion

namespace VeltaLia.Cbi
{
	#region MarketDataDictionary
	/// <summary>
	/// A connection's market data streams by instrument; the indexer creates a stream on first
	/// use (the counterpart of Data.FundamentalDataDictionary).
	/// </summary>
	public class MarketDataDictionary : NTDictionary
	{
		private Connection connection;

		internal MarketDataDictionary(Connection connection)
		{
			this.connection = connection;
		}

		public MarketData this[Instrument instrument]
		{
			get
			{
				// Locks on the dictionary so that two threads asking for the same new instrument
				// cannot both add it, since Dictionary.Add would throw on the second one.
				lock (this)
				{
					if (!Contains(instrument))
						Dictionary.Add(instrument.ToString(), new MarketData(connection, instrument));
					return (MarketData) Dictionary[instrument.ToString()];
				}
			}
		}

		public override object Clone()
		{
			// This is a shallow copy: the clone holds the same stream objects and the same
			// connection, so a change to a stream shows through both dictionaries.
			MarketDataDictionary clone = new MarketDataDictionary(connection);
			foreach (object key in Dictionary.Keys)
				clone.Dictionary.Add(key, Dictionary[key]);
			return clone;
		}

		public bool Contains(Instrument instrument)
		{
			return Dictionary.Contains(instrument.ToString());
		}

		public ICollection Values
		{
			get { return Dictionary.Values; }
		}
	}
	#endregion

	#region MarketDepthDictionary
	/// <summary>
	/// A connection's market depth streams by instrument; the indexer creates a stream on first
	/// use.
	/// </summary>
	public class MarketDepthDictionary : NTDictionary
	{
		private Connection connection;

		internal MarketDepthDictionary(Connection connection)
		{
			this.connection = connection;
		}

		public MarketDepth this[Instrument instrument]
		{
			get
			{
				lock (this)
				{
					if (!Contains(instrument))
						Dictionary.Add(instrument.ToString(), new MarketDepth(connection, instrument));
					return (MarketDepth) Dictionary[instrument.ToString()];
				}
			}
		}

		public override object Clone()
		{
			MarketDepthDictionary clone = new MarketDepthDictionary(connection);
			foreach (object key in Dictionary.Keys)
				clone.Dictionary.Add(key, Dictionary[key]);
			return clone;
		}

		public bool Contains(Instrument instrument)
		{
			return Dictionary.Contains(instrument.ToString());
		}

		public ICollection Values
		{
			get { return Dictionary.Values; }
		}
	}
	#endregion
}

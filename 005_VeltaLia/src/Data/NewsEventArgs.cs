namespace VeltaLia.Data
{
	/// <summary>
	/// Contains event data for use with NewsEventHandler events.
	/// </summary>
	public class NewsEventArgs : System.EventArgs
	{
		/// <summary>
		/// Provide support for RSS news providers.
		/// </summary>
		public enum RssProvider	{ 
			/// <summary>
			/// Google RSS news provider.
			/// </summary>
			Google, 
			/// <summary> 
			/// Yahoo RSS news provider. 
			/// </summary>
			Yahoo, 
			/// <summary>ECONOMIC NEWS FOREX RSS news provider.
			/// </summary>
			EconomicNewsForex, 
			/// <summary>ECONOMIC NEWS RSS news provider. 
			/// </summary>
			EconomicNews, 
			/// <summary>DAILYFX RSS news provider.
			/// </summary>
			DailyFX, 
		}
		
		private delegate void ProcessEventArgsHandler(NewsEventArgs eventArgs);
		
		private static ProcessEventArgsHandler							eventArgsHandler				= new ProcessEventArgsHandler(ProcessEventArgsInThreadContext);
		private static NewsEventArgsCollection							news							= new NewsEventArgsCollection();

		private static System.Collections.SortedList					sortedNewsHeadlines				= new System.Collections.SortedList();
		private static	RssProvider[]									rssFeedOptions					= null;

		private string					text			= string.Empty;
		private string					url				= string.Empty;
		private string					headLine;
		private string					id;
		private NewsProvider			newsProvider;
		private System.DateTime			time;

		/// <summary>
		/// Initializes a new instance of the NewsEventArgs class.
		/// </summary>
		public NewsEventArgs(string id, NewsProvider newsProvider, System.DateTime time, string headLine, string newsText)
		{
			this.headLine		= headLine;
			this.id				= id;
			this.newsProvider	= newsProvider;
			this.text				= newsText;
			this.time				= time;
		}
	
		/// <summary>
		/// Gets the NewsEventArgs HeadLine property.
		/// </summary>
		public string HeadLine
		{ 
			get { return headLine; }
		}

		/// <summary>
		/// Gets the NewsEventArgs Id property.
		/// </summary>
		public string Id
		{
			get { return id; }
		}

		/// <summary>
		/// Gets the NewsEventArgs News property.
		/// </summary>
		public static NewsEventArgsCollection News
		{
			get { return news; }
		}

		/// <summary>
		/// Gets the NewsEventArgs NewsProvider property.
		/// </summary>
		public NewsProvider NewsProvider
		{
			get { return newsProvider; }
		}

		/// <summary>
		/// The timer is stopped while feeds are fetched so a slow run cannot overlap the next
		/// elapsed event. It is restarted only after the run, so each interval counts from when the
		/// last run ended.
		/// </summary>
		internal static void OnNewsTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			((System.Timers.Timer) sender).Stop();

			// Keeps at most 1000 stories by dropping the earliest added first. Remove also clears
			// the id index, so the list and the index stay in step.
			lock (News)
				while (News.Count > 1000)
					News.Remove(News[0]);

			ProcessRss();

			((System.Timers.Timer) sender).Start();
		}

		private void Process()
		{
			if (VeltaLia.Cbi.Globals.TraceSwitch.News)
				System.Diagnostics.Trace.WriteLine("Data.NewsEventArgs: " + this);

			if (News.newsEventHandler != null)
				News.newsEventHandler(this, this);
		}

		/// <summary>
		/// A listener's exception is traced and swallowed, so it never escapes into the invoking
		/// context.
		/// </summary>
		private static void ProcessEventArgsInThreadContext(NewsEventArgs eventArgs)
		{
			try
			{
				eventArgs.Process();
			}
			catch (System.Exception ex)
			{
				System.Diagnostics.Trace.WriteLine("Cbi.NewsEventArgs.ProcessEventArgsInThreadContext, exception caught: " +
					ex.Message);
			}
		}

		public static void ProcessEventArgs(NewsEventArgs eventArgs)
		{
			lock (News)
			{
				// Stories are unique by Id. The check and the add share one lock, so a duplicate
				// never reaches the Hashtable, which would throw on a repeated key.
				if (News.ById.Contains(eventArgs.Id))
					return;

				News.Add(eventArgs);
			}

			// Listeners are called asynchronously through the global SynchronizeInvoke, outside
			// the lock. Any failure to dispatch is ignored.
			try { VeltaLia.Cbi.Globals.SynchronizeInvoke.AsyncInvoke(eventArgsHandler, new object[] {eventArgs}); }
			catch { /* It's not an error that this object does not have its own SynchronizeInvoke object.
				Ignored on purpose. */ }
		}

		private static void ProcessFeed(string feedURL, NewsProvider provider, string instrument)
		{
			System.Xml.XmlDocument	doc = new System.Xml.XmlDocument();
			// With no resolver, the parser fetches no external DTDs or entities named by the feed.
			doc.XmlResolver = null;

			try
			{
				// Each feed host is a setting (Config.xml Servers/<host>), this machine by default.
				System.Uri uri								= new System.Uri(feedURL);
				System.Net.WebRequest request				= System.Net.WebRequest.Create("http://" + VeltaLia.Cbi.Globals.Server2Address(uri.Host) + uri.PathAndQuery);
				// A 10 second limit, so one unresponsive feed cannot stall the whole run for long.
				request.Timeout								= 10000;
				// The response is closed, else it keeps one of the host's two connections and later
				// requests time out.
				using (System.Net.HttpWebResponse response	= (System.Net.HttpWebResponse) request.GetResponse())
					doc.Load(response.GetResponseStream());
			}
			catch
			{
				// Any network or XML error skips this feed silently; the other feeds are still
				// read.
				return;
			}

			System.Xml.XmlNode		channel					= null;
			System.Xml.XmlNode		item					= null;
			System.Xml.XmlNode		rss						= null;

			// If several root nodes are named "rss", the last one wins. The same holds for
			// "channel" below.
			for (int i = 0; i < doc.ChildNodes.Count; i++)
				if (doc.ChildNodes[i].Name == "rss")
					rss = doc.ChildNodes[i];

			if (rss == null)
				return;

			for (int j = 0; j < rss.ChildNodes.Count; j++)
				if (rss.ChildNodes[j].Name == "channel")
					channel = rss.ChildNodes[j];

			if (channel == null)
				return;

			for (int i = 0; i < channel.ChildNodes.Count; i++)
			{
				if (channel.ChildNodes[i].Name != "item")
					continue;

				item = channel.ChildNodes[i];

				// Items missing any of these five elements are skipped, so the lookups below never
				// see null.
				if (item["guid"] == null || item["link"] == null || 
				    item["description"] == null || item["title"] == null || 
				    item["pubDate"] == null)
					continue;

				string headLine = instrument + " - ";

				string newsId		= item["guid"].InnerText;
				string newsURL		= item["link"].InnerText;
				System.DateTime newsTime	= System.DateTime.Now;
				string newsText		= item["description"].InnerText;

				// General feeds pass an empty instrument, so their headlines get no prefix.
				// Instrument feeds give "MSFT - " + title.
				if (instrument == string.Empty)
					headLine = string.Empty;

				headLine += item["title"].InnerText;

				// If the date cannot be parsed, "Etc/" is removed and parsing is tried again. If
				// that also fails, the fetch time is used.
				if (!System.DateTime.TryParse(item["pubDate"].InnerText, out newsTime))
					if (!System.DateTime.TryParse(item["pubDate"].InnerText.Replace("Etc/", string.Empty), out newsTime))
						newsTime = System.DateTime.Now;

				NewsEventArgs eventArgs = new NewsEventArgs(newsId, provider, newsTime, headLine, newsText);
				eventArgs.Url = newsURL;
				
				// The list is keyed by time and id, so stories are sorted oldest first and stories
				// published at the same time are all kept.
				string key = newsTime.Ticks.ToString("D19") + " " + newsId;
				if (!sortedNewsHeadlines.Contains(key))
				{
					try
					{
						sortedNewsHeadlines.Add(key, eventArgs);
					}
					catch
					{
						// trying to add duplicate key
					}
				}
			}
		}

		internal static void ProcessRss()
		{
			foreach (RssProvider provider in RssFeedOptions)
			{
				switch (provider)
				{
					case RssProvider.Yahoo:
					{
						if (VeltaLia.Cbi.InstrumentList.GetObject("RSS") == null)
							break;

						foreach (VeltaLia.Cbi.Instrument instrument in 
							VeltaLia.Cbi.InstrumentList.GetObject("RSS").Instruments)
							if (instrument.MasterInstrument.InstrumentType == VeltaLia.Cbi.InstrumentType.Stock)
								ProcessFeed("http://finance.yahoo.com/rss/headline?s=" + instrument.FullName, 
									NewsProvider.RssYahoo, 
									instrument.FullName);

						break;
					}
					case RssProvider.Google:
					{
						if (VeltaLia.Cbi.InstrumentList.GetObject("RSS") == null)
							break;

						foreach (VeltaLia.Cbi.Instrument instrument in 
							VeltaLia.Cbi.InstrumentList.GetObject("RSS").Instruments)
							if (instrument.MasterInstrument.InstrumentType == VeltaLia.Cbi.InstrumentType.Stock)
								ProcessFeed("http://finance.google.com/finance?morenews=10&rating=1&q=" + 
									instrument.FullName + "&output=rss", 
									NewsProvider.RssGoogle, 
									instrument.FullName);

						break;
					}
					case RssProvider.EconomicNewsForex:
					{
						ProcessFeed("http://www.economicnews.ca/cepnews/wire/rss/forex", 
							NewsProvider.RssEconomicNews, 
							string.Empty);
						break;
					}
					case RssProvider.EconomicNews:
					{
						ProcessFeed("http://www.economicnews.ca/cepnews/wire/rss/top_news", 
							NewsProvider.RssEconomicNews, 
							string.Empty);
						break;
					}
					case RssProvider.DailyFX:
					{
						ProcessFeed("http://feeds.dailyfx.com/dailyfxrss?format=xml", 
							NewsProvider.RssDailyFX, 
							string.Empty);

						break;
					}
				}
			}

			// The stories gathered by this run are delivered in time order, then let go, so a
			// story trimmed from News is not delivered again. ProcessEventArgs drops ids it
			// already holds.
			foreach (System.Collections.DictionaryEntry o in sortedNewsHeadlines)
				ProcessEventArgs((NewsEventArgs) o.Value);
			sortedNewsHeadlines.Clear();
		}

		/// <summary>
		/// The argument is ignored. The one-object signature suits callbacks that pass a state
		/// object.
		/// </summary>
		internal static void ProcessRssNow(object action)
		{
			ProcessRss();
		}

		/// <summary>
		/// Gets or sets the NewsEventArgs RssFeedOptions property.
		/// </summary>
		public static RssProvider[] RssFeedOptions
		{ 
			get 
			{
				// The lock makes the first load from the configuration happen once.
				lock (typeof(NewsEventArgs))
				{
					if (rssFeedOptions == null)
					{
						try
						{
							rssFeedOptions = 
								(RssProvider[]) (new VeltaLia.Cbi.ConfigDeserializer(
									new string[] {"Options", "Rss"},
									typeof(RssProvider[]))).Deserialize();
						}
						catch
						{
							// If loading fails, all providers are enabled and saved, so the next
							// load finds a stored value.
							rssFeedOptions = (RssProvider[]) System.Enum.GetValues(typeof(RssProvider));
							new VeltaLia.Cbi.ConfigSerializer(
								new string[] {"Options", "Rss"}, rssFeedOptions).Serialize();
						}
					}

					return rssFeedOptions; 
				}
			}
			// The setter only replaces the array in memory; nothing is written to the
			// configuration.
			set { rssFeedOptions = value; }
		}

		/// <summary>
		/// Gets or sets the NewsEventArgs Text property.
		/// </summary>
		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		/// <summary>
		/// Gets the NewsEventArgs Time property.
		/// </summary>
		public System.DateTime Time
		{
			get { return time; }
		}

		/// <summary>
		/// Returns a NewsEventArgs text string.
		/// </summary>
		public override string ToString()
		{
			return "NewsId='" + id + 
				"' NewsProvider=" + newsProvider + 
				" Time=" + time + 
				" HeadLine='" + headLine + 
				"' Text='" + text + 
				"' Url='" + Url + "'";
		}
		
		/// <summary>
		/// Gets or sets the NewsEventArgs Url property.
		/// </summary>
		public string Url
		{
			get { return url; }
			set { url = value; }
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Timers;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Tests.Adapters;
using Xunit;

namespace VeltaLia.Tests.Data
{
	public class NewsTests
	{
		/// <summary>
		/// An item posted to the RSS stand-in's feed of an instrument on the RSS instrument list
		/// arrives, through the program's news timer, in the news collection and its event.
		/// </summary>
		[Fact]
		public void RssItemsArriveThroughNewsTimer()
		{
			TestEnvironment.Start();
			int port = StandIn.FreePort();
			// Written before the StandIn starts and before any read, so the Yahoo server name
			// resolves to the local port.
			new ConfigSerializer(new string[] { "Servers", "finance.yahoo.com" }, "127.0.0.1:" + port).Serialize();
			NewsEventArgs.RssFeedOptions = new NewsEventArgs.RssProvider[] { NewsEventArgs.RssProvider.Yahoo };
			InstrumentList rss = InstrumentList.GetObject("RSS");
			Instrument msft = Instrument.GetObject("MSFT");
			// The check keeps MSFT from being added a second time when the list already holds it.
			if (!rss.Instruments.Contains(msft))
				rss.Instruments.Add(msft);

			NewsEventArgs received = null;
			// The expected headline is the symbol, " - ", then the posted title; other stories in
			// the shared collection are ignored.
			NewsEventHandler handler = (sender, e) => { if (e.HeadLine == "MSFT - Quarterly results") received = e; };
			NewsEventArgs.News.News += handler;
			Timer timer = new Timer(200);
			// CreateDelegate binds the private static handler, whose signature has to match
			// ElapsedEventHandler, so each 200 ms tick runs the program's own news read.
			timer.Elapsed += (ElapsedEventHandler) Delegate.CreateDelegate(typeof(ElapsedEventHandler), typeof(NewsEventArgs).GetMethod("OnNewsTimerElapsed", BindingFlags.Static | BindingFlags.NonPublic));
			using (new StandIn("RssFeeds", port, port.ToString()))
				try
				{
					NameValueCollection item = new NameValueCollection();
					item["title"]		= "Quarterly results";
					item["link"]		= "http://127.0.0.1/msft/results";
					item["description"]	= "Revenue up";
					item["pubDate"]		= "Fri, 11 Dec 2026 14:30:00 GMT";
					new WebClient().UploadValues("http://127.0.0.1:" + port + "/rss/headline?s=MSFT", item);

					timer.Start();
					// Waits up to 30 seconds, about 150 timer runs.
					Assert.True(TestEnvironment.WaitFor(() => received != null, 30000));
					Assert.Equal("Revenue up", received.Text);
					Assert.Equal("http://127.0.0.1/msft/results", received.Url);
					Assert.Equal(NewsProvider.RssYahoo, received.NewsProvider);
					Assert.Contains(received, NewsEventArgs.News.Cast<NewsEventArgs>());
				}
				finally
				{
					// Unsubscribing matters because News is static and would otherwise keep the
					// handler for later tests.
					timer.Dispose();
					NewsEventArgs.News.News -= handler;
				}
		}

		/// <summary>
		/// With Yahoo chosen while there is no RSS instrument list, the economic news feed chosen
		/// after it is still read and its story delivered.
		/// </summary>
		[Fact]
		public void FeedsAfterYahooAreReadWithoutAnRssList()
		{
			TestEnvironment.Start();
			int port = StandIn.FreePort();
			new ConfigSerializer(new string[] { "Servers", "www.economicnews.ca" }, "127.0.0.1:" + port).Serialize();
			NewsEventArgs.RssFeedOptions = new NewsEventArgs.RssProvider[] { NewsEventArgs.RssProvider.Yahoo, NewsEventArgs.RssProvider.EconomicNews };
			InstrumentList.GetObjects();
			// GetObjects runs first so that the private cache is filled; removing RSS then leaves
			// no RSS list, and the finally block puts it back.
			Hashtable lists = (Hashtable) typeof(InstrumentList).GetField("cache", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			object rss = lists["RSS"];
			lists.Remove("RSS");
			using (new StandIn("RssFeeds", port, port.ToString()))
				try
				{
					Gui.NewsTests.Post(port, "Rates on hold", "Mon, 14 Dec 2026 08:10:00 GMT");
					// ProcessRssNow takes one argument, passed as null.
					typeof(NewsEventArgs).GetMethod("ProcessRssNow", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { null });
					Assert.Contains(NewsEventArgs.News.Cast<NewsEventArgs>(), e => e.HeadLine == "Rates on hold");
				}
				finally
				{
					if (rss != null)
						lists["RSS"] = rss;
				}
		}

		/// <summary>
		/// A story that the news timer trimmed from the news (past 1000 stories) is not delivered
		/// again by the timer's runs, once its feed no longer serves it.
		/// </summary>
		[Fact]
		public void StoryTrimmedFromTheNewsIsNotDeliveredAgain()
		{
			TestEnvironment.Start();
			int port = StandIn.FreePort();
			new ConfigSerializer(new string[] { "Servers", "www.economicnews.ca" }, "127.0.0.1:" + port).Serialize();
			NewsEventArgs.RssFeedOptions = new NewsEventArgs.RssProvider[] { NewsEventArgs.RssProvider.EconomicNews };
			int delivered = 0;
			NewsEventHandler handler = (sender, e) => { if (e.HeadLine == "Bonds steady") delivered++; };
			NewsEventArgs.News.News += handler;
			List<NewsEventArgs> others = new List<NewsEventArgs>();
			try
			{
				// Disposing the StandIn after the first read means its feed no longer serves the
				// story.
				using (new StandIn("RssFeeds", port, port.ToString()))
				{
					Gui.NewsTests.Post(port, "Bonds steady", "Tue, 15 Dec 2026 08:20:00 GMT");
					typeof(NewsEventArgs).GetMethod("ProcessRssNow", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { null });
				}
				Assert.True(TestEnvironment.WaitFor(() => delivered == 1, 10000), "delivered");
				// A thousand further stories push News past 1000, so the timer's trim drops Bonds
				// steady.
				for (int i = 0; i < 1000; i++)
				{
					others.Add(new NewsEventArgs(Guid.NewGuid().ToString("N"), NewsProvider.RssEconomicNews, DateTime.Now, "Story " + i, string.Empty));
					NewsEventArgs.ProcessEventArgs(others[i]);
				}
				// This timer is never started; it is only the sender argument passed to the
				// handler.
				using (Timer timer = new Timer(3600000))
					typeof(NewsEventArgs).GetMethod("OnNewsTimerElapsed", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { timer, null });
				// The result is ignored: the three seconds only give a repeated delivery time to
				// happen before the count is checked.
				TestEnvironment.WaitFor(() => delivered > 1, 3000);
				Assert.Equal(1, delivered);
			}
			finally
			{
				NewsEventArgs.News.News -= handler;
				// The lock guards the shared collection while the thousand added stories are
				// removed.
				lock (NewsEventArgs.News)
					foreach (NewsEventArgs other in others)
						if (NewsEventArgs.News.Contains(other))
							NewsEventArgs.News.Remove(other);
			}
		}

		/// <summary>
		/// Two stories of the economic news feed published at the same time are both delivered.
		/// </summary>
		[Fact]
		public void StoriesPublishedAtTheSameTimeAreBothDelivered()
		{
			TestEnvironment.Start();
			int port = StandIn.FreePort();
			new ConfigSerializer(new string[] { "Servers", "www.economicnews.ca" }, "127.0.0.1:" + port).Serialize();
			NewsEventArgs.RssFeedOptions = new NewsEventArgs.RssProvider[] { NewsEventArgs.RssProvider.EconomicNews };
			using (new StandIn("RssFeeds", port, port.ToString()))
			{
				// Both stories carry the same pubDate, so a check keyed only on time would deliver
				// just one of them.
				Gui.NewsTests.Post(port, "Yen firms", "Wed, 16 Dec 2026 08:30:00 GMT");
				Gui.NewsTests.Post(port, "Euro eases", "Wed, 16 Dec 2026 08:30:00 GMT");
				typeof(NewsEventArgs).GetMethod("ProcessRssNow", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { null });
			}
			Assert.Contains(NewsEventArgs.News.Cast<NewsEventArgs>(), e => e.HeadLine == "Yen firms");
			Assert.Contains(NewsEventArgs.News.Cast<NewsEventArgs>(), e => e.HeadLine == "Euro eases");
		}
	}
}

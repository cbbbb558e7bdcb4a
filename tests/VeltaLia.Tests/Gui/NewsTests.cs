using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.News;
using VeltaLia.Tests.Adapters;
using Xunit;
using News = VeltaLia.Gui.News.News;

namespace VeltaLia.Tests.Gui
{
	public class NewsTests
	{
		internal static void Post(int port, string title, string pubDate)
		{
			NameValueCollection item = new NameValueCollection();
			item["title"]		= title;
			item["link"]		= "http://127.0.0.1/news/" + title.Replace(' ', '-');
			item["description"]	= title + ", the story";
			item["pubDate"]		= pubDate;
			new WebClient().UploadValues("http://127.0.0.1:" + port + "/cepnews/wire/rss/top_news", item);
		}

		/// <summary>
		/// The News window lists the items read from the economic news feed (the RSS stand-in,
		/// which Config.xml's Servers/www.economicnews.ca points at), those posted later too (each
		/// poll's connection freed), shows a clicked item's text, and a keyword filter chosen in
		/// its filter box hides the rows whose headline and story lack the keyword.
		/// </summary>
		[Fact]
		public void ListsRssItemsAndFiltersThemByKeyword()
		{
			Ui.Run(() =>
			{
				int port = StandIn.FreePort();
				new ConfigSerializer(new string[] { "Servers", "www.economicnews.ca" }, "127.0.0.1:" + port).Serialize();
				NewsEventArgs.RssFeedOptions = new NewsEventArgs.RssProvider[] { NewsEventArgs.RssProvider.EconomicNews };
				News form = new News();
				form.Show();
				using (new StandIn("RssFeeds", port, port.ToString()))
					try
					{
						Post(port, "Gold rallies on rate cut", "Sat, 12 Dec 2026 09:00:00 GMT");
						Post(port, "Oil slips as stocks build", "Sat, 12 Dec 2026 09:05:00 GMT");
						typeof(NewsEventArgs).GetMethod("ProcessRssNow", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { null });

						Hashtable rows = Ui.Field<Hashtable>(form, "rowInfo2News");
						Func<string, UltraGridRow> row = headLine => rows.Keys.Cast<UltraGridRow>().FirstOrDefault(r => ((NewsEventArgs) rows[r]).HeadLine == headLine);
						Assert.True(Ui.Until(() => row("Gold rallies on rate cut") != null && row("Oil slips as stocks build") != null, 10000), "items: " + rows.Count);
						Assert.Equal(NewsProvider.RssEconomicNews, ((NewsEventArgs) rows[row("Gold rallies on rate cut")]).NewsProvider);
						// items posted later come with the polls after (as the news timer polls),
						// beyond the host's two connections
						MethodInfo poll = typeof(NewsEventArgs).GetMethod("ProcessRssNow", BindingFlags.Static | BindingFlags.NonPublic);
						foreach (string later in new string[] { "Copper firms", "Wheat eases" })
						{
							Post(port, later, "Sat, 12 Dec 2026 " + (later.Length + 1) + ":00:00 GMT");
							Assert.True(Ui.Until(() => poll.Invoke(null, new object[] { null }) == null && row(later) != null, 15000), later);
						}
						UltraGrid headlines = Ui.Field<UltraGrid>(form, "grdHeadlines");
						headlines.ActiveRow = row("Wheat eases");
						typeof(News).GetMethod("OnHeadLinesClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { headlines, EventArgs.Empty });
						Assert.Equal("Wheat eases, the story", Ui.Field<RichTextBox>(form, "txtNews").Text);
						Ui.Capture("news");

						Filter gold = new Filter();
						gold.Name = gold.Keyword = "gold";
						ComboBox filters = Ui.Field<ComboBox>(form, "cbxFilters");
						filters.Items.Add(gold);
						filters.SelectedItem = gold;
						Assert.False(row("Gold rallies on rate cut").Hidden);
						Assert.True(row("Oil slips as stocks build").Hidden);

						filters.SelectedItem = filters.Items.Cast<Filter>().First(f => f.Name == "<ALL>");
						Assert.False(row("Oil slips as stocks build").Hidden);
					}
					finally { form.Close(); }
			});
		}
	}
}

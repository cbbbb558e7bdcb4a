// Stand-in for the RSS news feeds 005_VeltaLia reads (Data/NewsEventArgs.cs: Yahoo, Google,
// economic news, DailyFX), which can't be had here. Runs on 127.0.0.1 (default port 8780, or the
// first argument); the program reaches it through Config.xml Servers/<feed host>.
// GET <path>?<query> returns an RSS 2.0 document of the items posted to that same path and query;
// POST <path>?<query> with the form fields title, link, description (and optionally pubDate) adds
// an item to it and returns its guid.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using System.Globalization;
using System.Xml.Linq;

var port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 8780;
var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();

var feeds = new ConcurrentDictionary<string, List<XElement>>();
var nextId = 0;

app.MapPost("/{**path}", async (HttpContext context) =>
{
	var form = await context.Request.ReadFormAsync();
	if (string.IsNullOrEmpty(form["title"]) || string.IsNullOrEmpty(form["link"]))
		return Results.BadRequest("title and link are required");

	var guid = "item-" + port + "-" + Interlocked.Increment(ref nextId);
	var pubDate = string.IsNullOrEmpty(form["pubDate"]) ? DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture) : form["pubDate"].ToString();
	var item = new XElement("item",
		new XElement("title", form["title"].ToString()),
		new XElement("link", form["link"].ToString()),
		new XElement("description", form["description"].ToString()),
		new XElement("guid", guid),
		new XElement("pubDate", pubDate));
	var items = feeds.GetOrAdd(FeedKey(context), _ => new List<XElement>());
	lock (items)
		items.Add(item);
	return Results.Text(guid);
});

app.MapGet("/{**path}", (HttpContext context) =>
{
	var channel = new XElement("channel", new XElement("title", FeedKey(context)), new XElement("link", "http://127.0.0.1:" + port + FeedKey(context)), new XElement("description", "RSS feed stand-in"));
	if (feeds.TryGetValue(FeedKey(context), out var items))
		lock (items)
			channel.Add(items);
	return Results.Text(new XDocument(new XElement("rss", new XAttribute("version", "2.0"), channel)).ToString(), "application/rss+xml");
});

app.Run();

static string FeedKey(HttpContext context) => context.Request.Path.Value + context.Request.QueryString.Value;

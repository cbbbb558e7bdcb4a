// Stand-in for Collective2's signal API, which 005_VeltaLia's Data/Collective2Adapter.cs calls
// and which can't be had here. Runs on 127.0.0.1 (default port 8781, or the first argument); the
// program reaches it through Config.xml Servers/api.collective2.com.
// GET /cgi-perl/signal.mpl?cmd=signal&systemid=&pw=&action=&quant=&instrument=&symbol=&duration=&sequence=...
// takes a signal and answers with the XML the adapter reads (collective2/status, signalid,
// errortype); a sequence id already taken answers "SequenceID Repeated". GET /signals lists the
// signals taken, one a line.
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

var port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 8781;
var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();

var signals = new ConcurrentDictionary<string, string>();
var nextId = 0;
string[] required = { "systemid", "pw", "action", "quant", "instrument", "symbol", "duration", "sequence" };
string[] actions = { "BTO", "BTC", "STO", "STC", "SSHORT" };

app.MapGet("/cgi-perl/signal.mpl", (HttpRequest request) =>
{
	if (request.Query["cmd"] != "signal")
		return Reply("error", null, "Unknown command");
	foreach (var name in required)
		if (string.IsNullOrEmpty(request.Query[name]))
			return Reply("error", null, "Missing parameter: " + name);
	if (Array.IndexOf(actions, request.Query["action"].ToString()) < 0)
		return Reply("error", null, "Invalid action");
	if (!int.TryParse(request.Query["quant"], NumberStyles.Integer, CultureInfo.InvariantCulture, out var quantity) || quantity <= 0)
		return Reply("error", null, "Invalid quantity");

	var key = request.Query["systemid"] + "|" + request.Query["sequence"];
	var line = string.Join(";", required.Where(n => n != "pw").Select(n => n + "=" + request.Query[n]));
	if (!signals.TryAdd(key, line))
		return Reply("error", null, "SequenceID Repeated");
	return Reply("OK", Interlocked.Increment(ref nextId).ToString(CultureInfo.InvariantCulture), null);
});

app.MapGet("/signals", () => Results.Text(string.Join("\n", signals.Values)));

app.Run();

static IResult Reply(string status, string signalId, string errorType)
{
	var root = new XElement("collective2", new XElement("status", status));
	if (signalId != null)
		root.Add(new XElement("signalid", signalId));
	if (errorType != null)
		root.Add(new XElement("errortype", errorType));
	return Results.Text(new XDocument(root).ToString(), "text/xml");
}

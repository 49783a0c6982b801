// Stand-in for the game's server hrc.example and for the analytics host (not their code): one small
// web program on 127.0.0.1. The game's WWW reaches it through http_proxy, so it answers by path.
// Records and replays are kept in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public class GameServer
{
	/// <summary>The answer to the coin-sale check: "yes" or "no".</summary>
	public string Sale = "no";
	/// <summary>How many vehicles each track's records list.</summary>
	public int Vehicles = 3;
	/// <summary>The analytics events received, each as its utme.</summary>
	public readonly ConcurrentQueue<string> Events = new ConcurrentQueue<string>();
	readonly Dictionary<string, (float Time, string Initials, byte[] Replay)> records = new Dictionary<string, (float, string, byte[])>();
	WebApplication app;

	public void Start(int port)
	{
		WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
		builder.Logging.ClearProviders();
		builder.WebHost.UseUrls("http://127.0.0.1:" + port);
		app = builder.Build();
		app.MapGet("/hrc.php", (HttpRequest r) => r.Query.ContainsKey("sale") ? Sale : WorldRecords(r.Query["track"]));
		app.MapPost("/hrc.php", (HttpRequest r) => Upload(r));
		app.MapGet("/hrcr/{file}", (string file) => Replay(file));
		app.MapFallback("{*path}", (HttpRequest r) =>
		{
			string hit = r.Query["utme"];
			Events.Enqueue(hit ?? r.Path);
			Console.WriteLine("analytics: " + (hit ?? r.Path));
			return string.Empty;
		});
		app.StartAsync().Wait();
	}

	public void WaitForShutdown() { app.WaitForShutdown(); }

	public void Stop()
	{
		app.StopAsync().Wait();
		app.DisposeAsync().AsTask().Wait();
	}

	/// <summary>"time,initials" for each vehicle, joined by commas; 0 and no initials where no record is held.</summary>
	string WorldRecords(string track)
	{
		lock (records)
			return string.Join(",", Enumerable.Range(0, Vehicles).Select(v =>
				records.TryGetValue(track + "v" + v, out var r) ? r.Time.ToString(CultureInfo.InvariantCulture) + "," + r.Initials : "0,"));
	}

	/// <summary>Keeps the time and its replay when it is the first or the fastest.</summary>
	string Upload(HttpRequest r)
	{
		MemoryStream body = new MemoryStream();
		r.Body.CopyToAsync(body).Wait();
		float time = float.Parse(r.Query["time"], CultureInfo.InvariantCulture);
		string key = r.Query["track"] + "v" + r.Query["vehicle"];
		lock (records)
			if (!records.TryGetValue(key, out var old) || time < old.Time)
				records[key] = (time, r.Query["initials"], body.ToArray());
		return "OK";
	}

	IResult Replay(string file)
	{
		lock (records)
			return file.EndsWith(".dat") && records.TryGetValue(file.Substring(0, file.Length - 4), out var r)
				? Results.Bytes(r.Replay, "application/octet-stream") : Results.NotFound();
	}
}

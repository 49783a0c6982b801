using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The game as the host plays it, against the server stand-in on loopback, with a
/// PlayerPrefs file of each test's own.</summary>
public static class Game
{
	public static GameServer Server = new GameServer();
	public static readonly int Port;
	static readonly FieldInfo[] Statics = typeof(Shared).Assembly.GetTypes().Append(typeof(BannerView))
		.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
		.Where(f => !f.IsLiteral && !f.IsInitOnly && !f.DeclaringType.ContainsGenericParameters).ToArray();
	static readonly object[] StartValues = Statics.Select(f => f.GetValue(null)).ToArray();

	static Game()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		Port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port);
		Server.Start(Port);
	}

	/// <summary>A server stand-in with no records, on the same port.</summary>
	public static GameServer NewServer(string sale = "no")
	{
		Server.Stop();
		Server = new GameServer { Sale = sale };
		Server.Start(Port);
		return Server;
	}

	/// <summary>A fresh start on new PlayerPrefs, with these coins, on a device of no particular locale.</summary>
	public static void Start(int coins = 0)
	{
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Player.Quit();
		PlayerPrefs.Path = Path.GetTempFileName();
		File.WriteAllText(PlayerPrefs.Path, "{}");
		Boot();
		if (coins > 0)
		{
			Shared.TotalCoins = coins;
			SecurePlayerPrefs.SetInt("TotalCoins", coins);
		}
	}

	/// <summary>Quits and starts the program again on the same PlayerPrefs.</summary>
	public static void Restart()
	{
		Player.Quit();
		Boot();
	}

	static void Boot()
	{
		// The game's statics go back to their values at start, as in a new process.
		for (int i = 0; i < Statics.Length; i++)
			Statics[i].SetValue(null, StartValues[i]);
		Host.Start();
	}

	public static void Run(params string[] lines)
	{
		foreach (string line in lines)
			Host.Run(line);
	}

	public static bool Active(string name) { return Host.Find(name); }
	public static T Get<T>(string name) where T : Component { return Host.Find(name).GetComponent<T>(); }
	public static string Text(string name) { return Get<TextMesh>(name).text; }

	/// <summary>Steps frames until the condition holds, for at most the seconds given.</summary>
	public static void Until(Func<bool> condition, float seconds = 120)
	{
		for (int i = 0; i < seconds / Player.FrameTime && !condition(); i++)
			Player.Step();
		Assert.True(condition());
	}
}

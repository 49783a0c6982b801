// The host example: does what Unity's player does for this game and no more. It loads the scenes,
// steps the player loop, turns typed lines into Input, and prints what the screens would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;

public static class Host
{
	static readonly string[] Panels = {
		"Menu", "SelectMode", "SelectVehicle", "SelectTrack", "SelectUpgrades", "SelectVs", "NewRecord", "BuyCoins",
		"LoadingPrices", "ErrorLoadingPrices", "ErrorLoadingWorldRecords", "ErrorUploadingWorldRecord", "PurchasingCoins",
		"ErrorPurchasingCoins", "Only3PerDay", "Working", "CoinSale", "EnableAds", "DisableAds", "Game", "LevelComplete",
		"BigAir", "BackFlip", "FrontFlip", "ErrorLoadingOpponent", "Options", "FinishRace", "Pause",
	};

	public static void Main()
	{
		Start();
		Show();
		string line;
		while ((line = Console.ReadLine()) != null)
			if (Run(line))
				Show();
		Player.Quit();
	}

	public static void Start()
	{
		Scenes.Register();
		Player.Start();
		Player.Step();
	}

	static float Number(string[] words, int index, float otherwise)
	{
		return words.Length > index ? float.Parse(words[index], CultureInfo.InvariantCulture) : otherwise;
	}

	/// <summary>One command: tap NAME [FRACTION], hold NAME SECONDS, drag NAME DX [SECONDS],
	/// key AXIS VALUE SECONDS, button NAME, wait SECONDS. A NAME may be a path: PARENT/NAME.</summary>
	public static bool Run(string line)
	{
		string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#"))
			return false;
		Console.WriteLine("> " + string.Join(" ", w));
		switch (w[0])
		{
			case "tap":
				Press(w[1], Number(w, 2, 0.5f), 0, Player.FrameTime);
				break;
			case "hold":
				Press(w[1], 0.5f, 0, Number(w, 2, 1));
				break;
			case "drag":
				Press(w[1], 0.5f, Number(w, 2, 0), Number(w, 3, 0.2f));
				break;
			case "key":
				Input.SetAxis(w[1], Number(w, 2, 1));
				Player.Run(Number(w, 3, Player.FrameTime));
				Input.SetAxis(w[1], 0);
				break;
			case "button":
				Input.SetButton(w[1], true);
				Player.Step();
				Input.SetButton(w[1], false);
				break;
			case "wait":
				Player.Run(Number(w, 1, 1));
				return true;
			default:
				Console.WriteLine("unknown command: " + w[0]);
				return false;
		}
		Player.Run(0.1f);
		return true;
	}

	/// <summary>The active object at the end of that path of names, one with a collider first.</summary>
	public static GameObject Find(string path)
	{
		string[] parts = path.Split('/');
		return Resources.FindObjectsOfTypeAll<GameObject>().Where(o => o.activeInHierarchy && Matches(o.transform, parts))
			.OrderBy(o => o.GetComponent<Collider2D>() ? 0 : 1).FirstOrDefault();
	}

	static bool Matches(Transform t, string[] parts)
	{
		for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
			if (!t || t.name != parts[i])
				return false;
		return true;
	}

	/// <summary>Presses the mouse at that fraction across the object's collider, seen through the
	/// camera on it or its nearest parent, moves it dx world units over the seconds, and lets go.</summary>
	static void Press(string name, float fraction, float dx, float seconds)
	{
		GameObject target = Find(name);
		if (!target)
		{
			Console.WriteLine("no active object named " + name);
			return;
		}
		Collider2D collider = target.GetComponent<Collider2D>();
		Vector3 point = target.transform.position;
		if (collider)
			point = new Vector3(collider.bounds.min.x + collider.bounds.size.x * fraction, collider.bounds.center.y);
		Transform t = target.transform;
		while (!t.GetComponent<Camera>())
			t = t.parent;
		Camera camera = t.GetComponent<Camera>();
		int frames = Math.Max(1, Mathf.RoundToInt(seconds / Player.FrameTime));
		Input.SetButton("mouse 0", true);
		for (int i = 0; i < frames; i++)
		{
			Input.mousePosition = camera.WorldToScreenPoint(point + new Vector3(frames > 1 ? dx * i / (frames - 1) : 0, 0));
			Player.Step();
		}
		Input.mousePosition = camera.WorldToScreenPoint(point + new Vector3(dx, 0));
		Input.SetButton("mouse 0", false);
		Player.Step();
	}

	/// <summary>Prints the active panels, the buttons shown, the texts on screen (of a scroller, only
	/// its selected item's), the sounds played since the last print and the banner.</summary>
	public static void Show()
	{
		GameObject[] active = Resources.FindObjectsOfTypeAll<GameObject>().Where(o => o.activeInHierarchy).ToArray();
		Scroller[] scrollers = Resources.FindObjectsOfTypeAll<Scroller>().Where(s => s.isActiveAndEnabled).ToArray();
		HashSet<Transform> hidden = new HashSet<Transform>(scrollers.SelectMany(s => s.Items.Where((item, i) => i != s.SelectedIndex)));
		Console.WriteLine("screen: " + string.Join(" ", Panels.Where(p => active.Any(o => o.name == p && !(p == "Options" && o.GetComponent<Collider2D>())))));
		Console.WriteLine("selected: " + string.Join(" ", scrollers.Select(s => s.name + "=" + s.Items[s.SelectedIndex].name)));
		Console.WriteLine("buttons: " + string.Join(" ", new[] { "Next", "Back", "Buy" }.Where(b => active.Any(o => o.name == b && o.transform.parent.name == "Menu"))));
		List<string> texts = new List<string>();
		foreach (TextMesh text in Resources.FindObjectsOfTypeAll<TextMesh>())
		{
			Transform t = text.transform;
			while (t && !hidden.Contains(t))
				t = t.parent;
			if (text.gameObject.activeInHierarchy && !t && text.text.Length > 0)
				texts.Add(text.name + "=" + text.text.Replace("\n", " "));
		}
		Console.WriteLine("texts: " + string.Join(" | ", texts));
		Console.WriteLine("sounds: " + string.Join(" ", AudioSource.Played));
		AudioSource.Played.Clear();
		Console.WriteLine("banner: " + (BannerView.Showing ? "shown" : "hidden"));
	}
}

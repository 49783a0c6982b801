/*
 * These tests drive options, pause, ads and the Facebook link through host commands. They check
 * panel visibility, Time.timeScale, volumes and what survives Game.Restart. The race tests reach a
 * race through RaceTests.StartRace.
 */
using System;
using System.IO;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

/// <summary>Options, pause, ads and the Facebook link, as a player meets them.</summary>
public class OptionsTests
{
	static GameObject Options { get { return Shared.Instance.Options; } }

	[Fact]
	public void OptionsOpenByButtonOrFire2StopTimeAndOfferTheRaceButtonsOnlyInARace()
	{
		Game.Start();
		Game.Run("tap Options");
		Assert.True(Options.activeSelf);
		Assert.Equal(0f, Time.timeScale);
		Assert.False(Shared.Instance.Restart.activeSelf || Shared.Instance.QuitRace.activeSelf);
		Game.Run("tap OK");
		Assert.False(Options.activeSelf);
		Assert.Equal(1f, Time.timeScale);

		RaceTests.StartRace();
		Game.Run("button Fire2");
		Assert.True(Options.activeSelf && Shared.Instance.Restart.activeSelf && Shared.Instance.QuitRace.activeSelf);
		float x = Shared.Car.transform.position.x;
		Input.SetAxis("Horizontal", 1);
		// With timeScale at 0, each Step adds nothing to Time.time, so the fixed-step loop never
		// runs and the car cannot move despite the held axis.
		Player.Run(1);
		Assert.Equal(x, Shared.Car.transform.position.x);
		Input.SetAxis("Horizontal", 0);
		Game.Run("button Fire1");
		Assert.False(Options.activeSelf);
		Assert.False(Shared.Instance.Engine.mute);
	}

	[Fact]
	public void SlidersSetTheVolumesMoveTheirThumbsAndAreKept()
	{
		Game.Start();
		Game.Run("wait 1", "tap Options", "tap Music 0.75");
		Assert.Equal(0.75f, Shared.Instance.Music.volume, 2);
		// The thumb sits at volume × 7.4 − 3.7, so 0.75 gives 1.85.
		Assert.Equal(0.75f * 7.4f - 3.7f, Shared.Instance.MusicThumb.transform.localPosition.x, 2);
		AudioSource.Played.Clear();
		Game.Run("drag Sound -3 1.5");
		Assert.Equal(0.125f, Shared.Instance.GetComponent<AudioSource>().volume, 2);
		Assert.Equal(0.125f, Shared.Instance.Engine.volume, 2);
		Assert.InRange(AudioSource.Played.FindAll(c => c == "Coin").Count, 2, 4);

		Game.Restart();
		Assert.Equal(0.75f, Shared.Instance.Music.volume, 2);
		Assert.Equal(0.125f, Shared.Instance.Engine.volume, 2);
	}

	[Fact]
	public void InARaceRestartAndQuitActFromTheOptions()
	{
		RaceTests.StartRace();
		Game.Run("hold Gas 2", "tap Options", "tap Restart");
		Assert.False(Options.activeSelf);
		Assert.True(Shared.Car.transform.position.x < 1);
		Game.Run("hold Gas 2", "button Fire2", "button Jump");
		Assert.True(Shared.Car.transform.position.x < 1 && Game.Active("Game"));
		GameObject body = Shared.Car.gameObject;
		Game.Run("button Fire2", "tap QuitRace");
		// The car's object has been destroyed, so it compares equal to null.
		Assert.True(Game.Active("Menu") && !Game.Active("Game") && !Options.activeSelf && body == null);
		RaceTests.StartRace();
		// A second Fire2 during a race leaves it for the menu, not just closing the options.
		Game.Run("button Fire2", "button Fire2");
		Assert.True(Game.Active("Menu") && Shared.Car == null);
	}

	[Fact]
	public void AdsShowTheBannerAreKeptAndDoubleTheRewards()
	{
		Game.Start();
		Game.Run("tap EnableAds");
		Assert.True(BannerView.Showing && Game.Active("DisableAds"));
		Game.Run("tap DisableAds");
		Assert.False(BannerView.Showing || Game.Active("DisableAds"));
		Game.Run("tap EnableAds");
		Game.Restart();
		Assert.True(BannerView.Showing && Shared.AdsEnabled);

		Game.Run("tap Next", "tap Next", "tap Next", "tap Next");
		Input.SetAxis("Horizontal", 1);
		Game.Until(() => Shared.MetersThisRace >= 200);
		Assert.Equal(5000 + 10 * 200, Shared.CoinsThisRace);
		Shared.Car.transform.position = new Vector3(250, 6);
		// This allows at most 1.2 s, that is 60 frames, for the jump to count as big air.
		Game.Until(() => Game.Active("BigAir"), 1.2f);
		Assert.Equal(5000 + 10 * 200 + 500, Shared.CoinsThisRace);
	}

	[Fact]
	public void FacebookOpensTheGamesPage()
	{
		Game.Start();
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try
		{
			Game.Run("tap Facebook");
		}
		finally
		{
			// Restoring the console output in finally keeps later tests writing to the real
			// console even if the tap throws.
			Console.SetOut(console);
		}
		Assert.Contains("OpenURL http://social.example/hillracing", output.ToString());
		Assert.Contains("5(ANDROID*facebook)", Game.Server.Events);
	}

	[Fact]
	public void ForcePauseShowsThePausePanelAndStopsTimeUntilCleared()
	{
		RaceTests.StartRace();
		Shared.ForcePause = true;
		// A single frame is enough for the game to notice the flag.
		Player.Step();
		Assert.True(Shared.Instance.Pause.activeSelf);
		Assert.Equal(0f, Time.timeScale);
		Shared.ForcePause = false;
		Player.Step();
		Assert.False(Shared.Instance.Pause.activeSelf);
		Assert.Equal(1f, Time.timeScale);
	}
}

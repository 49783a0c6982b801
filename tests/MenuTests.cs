/*
 * These tests play the menus as a player would. Game.Start gives a fresh PlayerPrefs file, and
 * Game.Run sends host lines such as tap, key, drag, wait and button. The tests then check which
 * objects are active, the texts they show and the game's Shared statics. A test that writes
 * PlayerPrefs and then calls Game.Restart saves them through Player.Quit and reads them back at
 * boot, which is how it checks what start-up restores. Statics are reset on each boot, so only
 * what was saved survives a restart.
 */
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

/// <summary>Start-up, the menu paths, scrollers, unlocks, upgrades and shortcuts, as a player meets them.</summary>
public class MenuTests
{
	/// <summary>
	/// FindChild matches only direct children of Menu, active or not, so this still works while a
	/// screen is hidden. A name that is absent gives a NullReferenceException.
	/// </summary>
	static Scroller Scroller(string name) { return GameObject.Find("Menu").transform.FindChild(name).GetComponent<Scroller>(); }

	[Fact]
	public void StartUpRestoresTheSavedChoices()
	{
		// Start stores the coins in both Shared.TotalCoins and SecurePlayerPrefs. The prefs set
		// below reach the game only through the Restart that follows them.
		Game.Start(1234);
		PlayerPrefs.SetFloat("Sound", 0.5f);
		PlayerPrefs.SetFloat("Music", 0.1f);
		SecurePlayerPrefs.SetInt("ModeUnlocked1", 1);
		foreach (string key in new[] { "Mode", "Vehicle", "Track", "Vs", "Initial1" })
			PlayerPrefs.SetInt(key, 1);
		PlayerPrefs.SetInt("Initial3", 25);
		PlayerPrefs.SetInt("AdsEnabled", 1);
		Game.Restart();

		Assert.Equal(1234, Shared.TotalCoins);
		Assert.Equal(0.5f, Shared.Instance.GetComponent<AudioSource>().volume);
		Assert.Equal(0.5f, Shared.Instance.Engine.volume);
		Assert.Equal(0.1f, Shared.Instance.Music.volume);
		// The volume slider puts its thumb at volume × 7.4 − 3.7, so 0.5 gives 0.
		Assert.Equal(0f, Shared.Instance.SoundThumb.transform.localPosition.x, 3);
		Assert.True(Shared.TimedRace);
		Assert.False(Shared.Instance.SelectModeScroller.Items[1].GetComponent<SelectModeItem>().Lock.activeSelf);
		Assert.Equal(1, Scroller("SelectVehicle").SelectedIndex);
		Assert.Equal(1, Scroller("SelectTrack").SelectedIndex);
		Assert.True(Shared.VsWorld);
		// With Initial1 at 1, Initial2 unset and Initial3 at 25, the expected "BAZ" matches
		// reading each initial as a letter index counted from A at 0.
		Assert.Equal("BAZ", Shared.Instance.Initials);
		Assert.True(Shared.AdsEnabled);
		Assert.True(BannerView.Showing);
		Assert.True(Game.Active("DisableAds") && !Game.Active("EnableAds"));
	}

	[Fact]
	public void DistancePathGoesForwardAndBackToARace()
	{
		Game.Start();
		// This is set after start with no restart, yet the track screen shows 321m, so the best
		// distance is read when that screen is reached.
		SecurePlayerPrefs.SetInt("BestDistance0", 321);
		Assert.True(Game.Active("Next") && !Game.Active("Back") && !Game.Active("Buy"));
		Game.Run("tap Next");
		Assert.True(Game.Active("SelectVehicle") && Game.Active("Back"));
		Game.Run("tap Next");
		Assert.True(Game.Active("SelectTrack"));
		Assert.Equal("321m", Game.Text("Countryside/Trophy/Best"));
		Assert.False(Game.Active("Countryside/TrophyThisVehicle"));
		Game.Run("tap Next");
		Assert.True(Game.Active("SelectUpgrades"));
		// The distance path runs Mode, Vehicle, Track, Upgrades, so three Backs return to the
		// first screen, where Back is hidden.
		Game.Run("tap Back", "tap Back", "tap Back");
		Assert.True(Game.Active("SelectMode") && !Game.Active("Back"));
		Game.Run("tap Next", "tap Next", "tap Next", "tap Next");
		Assert.True(Game.Active("Game") && !Game.Active("Menu"));
		Assert.Equal("Countryside", Application.loadedLevelName);
		Assert.Equal("JeepCar(Clone)", Shared.Car.name);
		Assert.False(Shared.TimedRace);
	}

	[Fact]
	public void TimedPathUnlocksTheModeAndShowsBestTimes()
	{
		Game.Start(10000);
		SecurePlayerPrefs.SetFloat("BestTime0", 40.5f);
		SecurePlayerPrefs.SetFloat("BestTime0v0", 41.25f);
		Game.Run("tap Time");
		// A locked mode shows Buy in place of Next.
		Assert.True(Game.Active("Buy") && !Game.Active("Next"));
		Game.Run("tap Buy");
		Assert.Equal(10000 - Scenes.TimeModePrice, Shared.TotalCoins);
		Assert.True(Game.Active("Next"));
		Game.Run("tap Next");
		Assert.True(Game.Active("SelectTrack"));
		// Best times have two decimals. The "40.50" relies on the invariant culture that
		// Game.Start sets.
		Assert.Equal("40.50", Game.Text("Countryside/Trophy/Best"));
		Game.Run("tap Next");
		// The timed path runs Mode, Track, Vs, Vehicle, unlike the distance path.
		Assert.True(Game.Active("SelectVs"));
		Game.Run("tap Next");
		Assert.True(Game.Active("SelectVehicle"));
		// Each vehicle has its own best time under BestTime0v followed by its index. A vehicle
		// with no key shows "No Record Yet".
		Assert.Equal("41.25", Game.Text("Jeep/BestTime"));
		Assert.Equal("No Record Yet", Game.Text("Truck/BestTime"));
		Game.Run("tap Back");
		Assert.True(Game.Active("SelectVs"));
		Game.Run("tap Back", "tap Back");
		Assert.True(Game.Active("SelectMode"));
		Game.Run("tap Next", "tap Next", "tap Next", "tap Next");
		Assert.True(Game.Active("Game") && Shared.TimedRace);
	}

	[Fact]
	public void ScrollersPickByKeyTapAndDragWithBounce()
	{
		Game.Start();
		// A held axis for 0.1 s steps the scroller one item. Item 1 is locked, so Buy replaces
		// Next.
		Game.Run("tap Next", "key Horizontal 1 0.1");
		Assert.Equal(1, Scroller("SelectVehicle").SelectedIndex);
		Assert.True(Game.Active("Buy") && !Game.Active("Next"));
		Game.Run("key Horizontal -1 0.1");
		Assert.Equal(0, Scroller("SelectVehicle").SelectedIndex);
		Game.Run("tap Buggy", "wait 0.5");
		Assert.Equal(2, Scroller("SelectVehicle").SelectedIndex);
		// The selected item is drawn at scale 2 and its neighbour at 1.2.
		Assert.Equal(2f, Game.Get<Transform>("Buggy").localScale.x);
		Assert.Equal(1.2f, Game.Get<Transform>("Jeep").localScale.x, 3);
		Game.Run("drag SelectVehicle 7 2", "wait 1");
		Assert.Equal(1, Scroller("SelectVehicle").SelectedIndex);

		// A fling past the first item overshoots, then eases back to it.
		Host.Run("drag SelectVehicle 20 0.1");
		// This check runs before any wait, so it catches the overshoot past the first item before
		// the ease back to 0.
		Assert.True(Game.Get<Transform>("SelectVehicle").localPosition.x > 0);
		Game.Run("wait 1");
		Assert.Equal(0f, Game.Get<Transform>("SelectVehicle").localPosition.x);
		Assert.True(Game.Active("Next"));
	}

	[Fact]
	public void UnlocksCostCoinsFadeOutAndAreKept()
	{
		Game.Start(100000);
		Game.Run("tap Next", "tap Truck", "tap Buy");
		// The truck costs 20000 here and the desert track 10000 below.
		Assert.Equal(80000, Shared.TotalCoins);
		GameObject truckLock = Host.Find("Truck/Lock");
		Assert.NotNull(truckLock.GetComponent<FadeOut>());
		Assert.True(Game.Active("Next") && !Game.Active("Buy"));
		Game.Run("wait 1.5");
		Assert.False(truckLock.activeSelf);
		Game.Run("tap Next", "tap Desert", "tap Buy");
		Assert.Equal(70000, Shared.TotalCoins);

		Game.Restart();
		Game.Run("tap Next");
		Assert.Equal(70000, Shared.TotalCoins);
		// The selected vehicle is restored after a restart, and only the bought lock stays gone.
		Assert.Equal(1, Scroller("SelectVehicle").SelectedIndex);
		Assert.False(Game.Active("Truck/Lock"));
		Assert.True(Game.Active("Buggy/Lock"));
		Game.Run("tap Next");
		Assert.False(Game.Active("Desert/Lock"));
	}

	[Fact]
	public void UpgradesAreSetByTouchPricedBoughtKeptPerVehicleAndTuneTheCar()
	{
		Game.Start(1000000);
		Game.Run("tap Next", "tap Next", "tap Next", "tap Engine 0.5", "tap Suspension 1", "tap Tires 0.2");
		Assert.Equal("5 / 10", Game.Text("Engine/LevelText"));
		int price = 5000 * (15 + 55 + 3);
		// With invariant culture, "n0" groups thousands with commas, so 5000 × 73 = 365000 shows
		// as "365,000".
		Assert.Equal(price.ToString("n0"), Game.Text("UpgradeCostText"));
		Assert.True(Game.Active("Buy") && !Game.Active("Next"));
		Game.Run("tap Buy");
		Assert.Equal(1000000 - price, Shared.TotalCoins);
		Assert.True(Game.Active("Next"));

		Game.Restart();
		Game.Run("tap Next", "tap Next", "tap Next");
		Assert.Equal(5, Shared.EngineLevel);
		Assert.True(Game.Active("Next"));
		Game.Run("tap Back", "tap Back", "tap Truck", "tap Buy", "tap Next", "tap Next");
		// Upgrades are kept per vehicle: the Jeep keeps level 5, and the newly bought truck starts
		// at 0.
		Assert.Equal(0, Shared.EngineLevel);
		Game.Run("tap Back", "tap Back", "tap Jeep", "tap Next", "tap Next", "tap Next");
		// The Suspension tap at 1 and the Tires tap at 0.2 come back as a damping ratio of 1 and a
		// centre-of-mass y of −0.2.
		Assert.Equal(1f, Shared.Car.DriveWheel.suspension.dampingRatio);
		Assert.Equal(-0.2f, Shared.Car.GetComponent<Rigidbody2D>().centerOfMass.y, 3);
	}

	[Fact]
	public void ButtonShortcutsActOnTheTopmostScreen()
	{
		Game.Start();
		Game.Run("button Fire1");
		Assert.True(Game.Active("SelectVehicle"));
		Game.Run("button Fire2");
		Assert.True(Shared.Instance.Options.activeSelf);
		Assert.Equal(0f, Time.timeScale);
		// On the options panel, Fire1 closes the panel instead of advancing the menu behind it.
		Game.Run("button Fire1");
		Assert.False(Shared.Instance.Options.activeSelf);
		Assert.True(Game.Active("SelectVehicle"));
		Game.Run("button Fire3");
		Assert.True(Game.Active("SelectMode"));
	}
}

/*
 * Drives the distance race from start to finish through the Game and Player helpers. StartRace
 * taps through the menus into the Game scene. Each test then either holds inputs and steps frames,
 * or places the car directly with Move. It then reads HUD text, coins, level, sounds and the
 * results panel. Every test begins with StartRace, because all the tests read the static Shared
 * state the race sets up.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The distance race. Big air, flips and crashes need the car lifted or turned, which the
/// stand-in's plain physics never does, so those tests move the car as a solver would.</summary>
public class RaceTests
{
	/// <summary>
	/// With ads true, EnableAds is tapped on the first screen before the four Next taps. The final
	/// assert fails at once if those taps did not end in the Game scene.
	/// </summary>
	public static void StartRace(bool ads = false)
	{
		Game.Start();
		if (ads)
			Game.Run("tap EnableAds");
		Game.Run("tap Next", "tap Next", "tap Next", "tap Next");
		Assert.True(Game.Active("Game"));
	}

	/// <summary>
	/// Reads Shared.Car on every use, so after RestartRace it points at the new car rather than the
	/// destroyed one.
	/// </summary>
	static Transform Car { get { return Shared.Car.transform; } }

	/// <summary>
	/// Sets the pose instead of driving there. The angle is the z roll in degrees, so 180 is upside
	/// down. The Player.Step afterwards is what lets the game's per-frame checks see the new pose.
	/// </summary>
	static void Move(float x, float y, float angle)
	{
		Car.position = new Vector3(x, y);
		Car.localEulerAngles = new Vector3(0, 0, angle);
		Player.Step();
	}

	[Fact]
	public void PedalsDriveTheCarThroughTheGears()
	{
		StartRace();
		Assert.Equal("N", Shared.Instance.GearText.text);
		Game.Run("hold Gas 1");
		Assert.True(Car.position.x > 1);
		Input.SetAxis("Horizontal", 1);
		HashSet<string> gears = new HashSet<string>();
		bool turf = false;
		// A tenth of a second first, so the display has left N before sampling. The set at the end
		// must then hold only 1, 2 and 3.
		Player.Run(0.1f);
		for (int i = 0; i < 400; i++)
		{
			Player.Step();
			gears.Add(Shared.Instance.GearText.text);
			// OR-ed, so a single frame with emission anywhere in the 400 steps is enough.
			turf |= Shared.Car.TurfParticles.enableEmission;
		}
		// The set is sorted, so the order of the shifts is not checked. The test only checks that
		// each gear appeared and that neither N nor R did.
		Assert.Equal(new[] { "1", "2", "3" }, gears.OrderBy(g => g));
		Assert.True(turf);
		Assert.NotEqual(0f, Shared.Instance.RPMNeedle.localEulerAngles.z);
		Assert.NotEqual(0f, Shared.Instance.KMPHNeedle.localEulerAngles.z);
		Assert.True(Shared.Instance.Engine.pitch > 0.6f);

		// Releasing the axis must bring the display back to N within two frames.
		Input.SetAxis("Horizontal", 0);
		Player.Step();
		Player.Step();
		Assert.Equal("N", Shared.Instance.GearText.text);
	}

	[Fact]
	public void TheBrakeStopsTheWheelThenReverses()
	{
		StartRace();
		Game.Run("hold Gas 1");
		// Axis -1 from near standstill: the gear stays N for one frame, then after 0.1 s shows R
		// and the body moves left.
		Input.SetAxis("Horizontal", -1);
		Player.Step();
		Assert.Equal("N", Shared.Instance.GearText.text);
		Player.Run(0.1f);
		Assert.Equal("R", Shared.Instance.GearText.text);
		Assert.True(Shared.Car.GetComponent<Rigidbody2D>().velocity.x < 0);
	}

	[Fact]
	public void MetresCoinsFuelAndALevelBonusEvery200Metres()
	{
		StartRace();
		Input.SetAxis("Horizontal", 1);
		// Level 1 completes at 200 metres. Coins are the 2,500 bonus plus 5 a metre: 1,000 at 200
		// metres, and 1,500 at 300 metres.
		Game.Until(() => Shared.MetersThisRace >= 200);
		Assert.Equal(Shared.MetersThisRace + "m", Shared.Instance.DistanceText.text);
		Assert.True(Game.Active("LevelComplete"));
		Assert.Equal("Level 1\nComplete\n+2,500", Shared.Instance.LevelComplete.GetComponent<TextMesh>().text);
		Assert.Equal(2, Shared.Level);
		Assert.Equal(2500 + 1000, Shared.CoinsThisRace);
		// The total already matches the race's coins mid-race, so coins are added as they are
		// earned.
		Assert.Equal(Shared.CoinsThisRace, Shared.TotalCoins);
		Assert.Contains("Fuel", AudioSource.Played);
		Assert.True(Shared.LastFuelTime > 0);
		Game.Until(() => Shared.MetersThisRace >= 300);
		Assert.False(Game.Active("LevelComplete"));
		Assert.Equal(2500 + 1500, Shared.CoinsThisRace);
	}

	[Fact]
	public void CameraLayersParticlesAndHudFollowTheCar()
	{
		StartRace();
		Input.SetAxis("Horizontal", 1);
		Game.Until(() => Shared.MetersThisRace >= 50);
		Camera camera = Game.Get<Camera>("GameCamera");
		Assert.True(camera.orthographicSize > 5.5f);
		// The camera leads the car by its orthographicSize less 1.8, checked to whole units. For
		// example, a car at 50 with size 6 puts the camera at 54.2.
		Assert.Equal(Car.position.x + camera.orthographicSize - 1.8f, camera.transform.position.x, 0);
		// Layer2 moves against the camera at 5% of its x. A camera at 54.2 puts it at -2.71.
		Assert.Equal(camera.transform.localPosition.x * -0.05f, Game.Get<Transform>("Layer2").localPosition.x, 2);
		// The turf particles sit 0.4 below the first wheel, to 3 places.
		Assert.Equal(Shared.Car.Wheels[0].localPosition.y - 0.4f, Shared.Car.TurfParticles.transform.localPosition.y, 3);
		Camera ui = Shared.Instance.UICamera.GetComponent<Camera>();
		// TopLeft stays pinned to the screen's top-left corner as the UI camera sees it.
		Assert.Equal(ui.ScreenToWorldPoint(new Vector3(0, Screen.height)).x, Game.Get<Transform>("TopLeft").position.x, 3);
	}

	[Fact]
	public void OutOfFuelTheResultsFollow()
	{
		StartRace();
		// With no pedal the car idles until the fuel runs out. 45 is the longest wait passed to
		// Until in this file.
		Game.Until(() => Shared.OutOfFuel, 45);
		Assert.True(Shared.Instance.Engine.mute);
		Assert.True(Shared.Instance.FuelPump.color.a < 1);
		// Pressing forward after the fuel is gone must not set Accelerate. The results then appear
		// within 2.
		Input.SetAxis("Horizontal", 1);
		Player.Run(0.5f);
		Assert.False(Shared.Car.Accelerate);
		Game.Until(() => Shared.Instance.FinishRace.activeSelf, 2);
	}

	/// <summary>Into the dead zone at 599, from 597.</summary>
	static void DriveIntoTheDeadZone()
	{
		// 597 must still be alive, so the death seen after the second move comes from stepping at
		// 598.
		Move(597, 1, 0);
		Assert.False(Shared.Dead);
		Move(598, 1, 0);
	}

	[Fact]
	public void TheDeadZoneEndsTheRaceInTheResults()
	{
		StartRace();
		DriveIntoTheDeadZone();
		Assert.True(Shared.Dead);
		Assert.True(Shared.Instance.FinishRace.activeSelf);
		// The best is 597, the last live pose, not the 598 move that killed the car.
		Assert.Equal(597, Shared.BestMeters);
	}

	[Fact]
	public void AHeadFirstLandingEndsTheRace()
	{
		StartRace();
		// Upside down at ground height: Neck plays at once, but the results wait. They are still
		// hidden after 1.5 s and shown by 2 s.
		Move(10, 1, 180);
		Assert.True(Shared.Dead);
		Assert.Contains("Neck", AudioSource.Played);
		Player.Run(1.5f);
		Assert.False(Shared.Instance.FinishRace.activeSelf);
		Player.Run(0.5f);
		Assert.True(Shared.Instance.FinishRace.activeSelf);
	}

	[Fact]
	public void BigAirPaysAfterOneSecondInTheAir()
	{
		StartRace();
		// Lifted to y 6: 0.9 s aloft pays nothing, while 1.1 s pays 250 once. Landing and 2 s more
		// hides the banner without paying again.
		Move(10, 6, 0);
		Player.Run(0.9f);
		Assert.False(Game.Active("BigAir"));
		Player.Run(0.2f);
		Assert.True(Game.Active("BigAir"));
		Assert.Equal(250, Shared.CoinsThisRace);
		Assert.Equal("Big Air\n+250", Shared.Instance.BigAir.GetComponent<TextMesh>().text);
		Move(10, 1, 0);
		Player.Run(2);
		Assert.False(Game.Active("BigAir"));
		Assert.Equal(250, Shared.CoinsThisRace);
	}

	[Fact]
	public void FrontAndBackFlipsAreToldApartByTheirOrderAndPayTheFlipCoins()
	{
		StartRace(ads: true);
		// Four single-frame quarter turns, 270, 180, 90 then 0, make a front flip. The reverse
		// order, 90, 180, 270 then 0, makes a back flip. Each flip pays 1,000. Four frames are far
		// short of a second aloft, so Big Air adds nothing.
		foreach (float angle in new[] { 270f, 180f, 90f, 0f })
			Move(10, 6, angle);
		Assert.True(Game.Active("FrontFlip") && !Game.Active("BackFlip"));
		Assert.Equal(1000, Shared.CoinsThisRace);
		foreach (float angle in new[] { 90f, 180f, 270f, 0f })
			Move(10, 6, angle);
		Assert.True(Game.Active("BackFlip"));
		Assert.Equal("Back Flip\n+1,000", Shared.Instance.BackFlip.GetComponent<TextMesh>().text);
		Assert.Equal(2000, Shared.CoinsThisRace);
	}

	[Fact]
	public void NothingIsAwardedOnceDead()
	{
		StartRace();
		// Dead is set by hand first. The flip and the 1.5 s aloft would otherwise pay 1,000 and
		// 250.
		Shared.Dead = true;
		foreach (float angle in new[] { 270f, 180f, 90f, 0f })
			Move(10, 6, angle);
		Player.Run(1.5f);
		Move(20, 1, 0);
		Assert.Equal(0, Shared.CoinsThisRace);
		Assert.False(Game.Active("FrontFlip") || Game.Active("BigAir"));
	}

	[Fact]
	public void TheBoulderBurstsOnAHardHit()
	{
		StartRace();
		Input.SetAxis("Horizontal", 1);
		// Drive to 20 metres first so the body has speed, then jump the car to x 296. The hit must
		// empty the boulder of children within 1 and disable its collider. One step later, Piece3
		// must have moved past 300.5.
		Game.Until(() => Shared.MetersThisRace >= 20);
		Car.position = new Vector3(296, 1);
		GameObject boulder = GameObject.Find("Boulder");
		Game.Until(() => boulder.transform.childCount == 0, 1);
		Assert.False(boulder.GetComponent<Collider2D>().enabled);
		Player.Step();
		Assert.True(GameObject.Find("Piece3").transform.position.x > 300.5f);
	}

	[Fact]
	public void ResultsAreTypedThenRestartAndQuitByTapOrButtonAndBestsAreKept()
	{
		StartRace();
		DriveIntoTheDeadZone();
		// 8 s lets the result lines finish typing before they are read.
		Player.Run(8);
		Assert.Equal("597m", Game.Text("FinishRace/Distance"));
		Assert.Equal("+2,500", Game.Text("FinishRace/Coins"));
		Assert.Equal("597m", Game.Text("FinishRace/BestThisVehicle"));
		// Fire1 restarts the race: the panel is hidden and the metres go back to 0.
		Game.Run("button Fire1");
		Assert.False(Shared.Instance.FinishRace.activeSelf);
		Assert.Equal(0, Shared.MetersThisRace);
		// This shorter 300 run must not replace 597 as the best shown later on the trophy.
		Move(300, 1, 0);
		Shared.Instance.ShowResults();
		Game.Run("tap Restart");
		Assert.False(Shared.Dead || Shared.Instance.FinishRace.activeSelf);
		Shared.Instance.ShowResults();
		Game.Run("button Fire2");
		Assert.True(Game.Active("Menu") && !Game.Active("Game"));
		Game.Run("tap Back");
		Assert.Equal("597m", Game.Text("Countryside/Trophy/Best"));
		Game.Run("tap Next", "tap Next");
		Shared.Instance.ShowResults();
		Game.Run("tap QuitRace");
		Assert.True(Game.Active("Menu"));

		// After Game.Restart the per-vehicle best still reads 597, so it was saved to storage.
		Game.Restart();
		Game.Run("tap Next", "tap Next");
		Assert.Equal("597m", Game.Text("Countryside/TrophyThisVehicle/BestThisVehicle"));
	}

	[Fact]
	public void TheRestartObjectReturnsToTheMenu()
	{
		StartRace();
		Shared.Instance.ShowResults();
		// Home must hide both the game and the results, and load the Menu scene itself.
		Game.Run("tap Home");
		Assert.True(Game.Active("Menu") && !Game.Active("Game") && !Shared.Instance.FinishRace.activeSelf);
		Assert.Equal("Menu", Application.loadedLevelName);
	}

	[Fact]
	public void ASecondRaceHasNoLeftoverCar()
	{
		StartRace();
		Car first = Shared.Car;
		Shared.Instance.RestartRace();
		// Unity destroys objects at the end of the frame, so one step is needed before the old car
		// compares equal to null.
		Player.Step();
		Assert.True(first == null);
		Assert.Single(Resources.FindObjectsOfTypeAll<Car>().Where(c => c.gameObject.activeInHierarchy));
		// Every Head must sit on a Car or on a Car's direct child; a leftover head from the first
		// car would fail this.
		Assert.Empty(Resources.FindObjectsOfTypeAll<Head>().Where(h => h.GetComponent<Car>() == null && !h.transform.parent.GetComponent<Car>()));
		Player.Step();
		// Both wheels are grounded, and a flip still kills, so the game is watching the new car.
		Assert.Equal(2, Shared.Car.WheelsOnGround);
		Move(10, 1, 180);
		Assert.True(Shared.Dead);
	}
}

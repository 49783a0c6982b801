/*
 * Checks timed races and their ghost car. StartTimedRace buys Time mode and enters the Jeep's
 * race, optionally seeding saved data before any tap. Finish holds the throttle until
 * Shared.RaceFinished. A finished run is saved under Replay0v0 and comes back as Shared.CarReplay,
 * a collider-free translucent copy that replays it alongside the race. HandMadeReplay writes the
 * replay format by hand so that interpolation can be checked against known frames.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Timed races, their saved runs and the ghost car that replays them.</summary>
public class ReplayTests
{
	/// <summary>From a new start, through Time, the first track and Local to the Jeep's race.</summary>
	public static void StartTimedRace(Action beforeRace = null)
	{
		// Starts with exactly Scenes.TimeModePrice coins, so the Buy tap can afford Time mode.
		Game.Start(Scenes.TimeModePrice);
		// Runs before any tap, so the seeded prefs are in place when the race loads them.
		if (beforeRace != null)
			beforeRace();
		Game.Run("tap Time", "tap Buy", "tap Next", "tap Next", "tap Next", "tap Next");
		Assert.True(Game.Active("Game") && Shared.TimedRace);
	}

	static void Finish()
	{
		Input.SetAxis("Horizontal", 1);
		Game.Until(() => Shared.RaceFinished);
		Input.SetAxis("Horizontal", 0);
	}

	/// <summary>Two frames a second apart: the car from x 0 to 10 turning a quarter left, wheels still.</summary>
	static string HandMadeReplay()
	{
		// Layout: an int frame count, then for each frame a float time and four triples of x, y
		// and angle. The first triple is the car, and the third puts Wheel1 at x -1.2. Two frames
		// come to 4 + 2 × 52 = 108 bytes.
		MemoryStream ms = new MemoryStream();
		BinaryWriter bw = new BinaryWriter(ms);
		bw.Write(2);
		foreach (float t in new[] { 0f, 1f })
		{
			bw.Write(t);
			foreach (float v in new[] { 10 * t, 1f, 90 * t, 0, 0.9f, 0, -1.2f, -0.5f, 0, 1.2f, -0.5f, 0 })
				bw.Write(v);
		}
		return Convert.ToBase64String(ms.ToArray());
	}

	[Fact]
	public void ATimedRaceStopsAtTheFinishAndKeepsItsBestTimesAndRun()
	{
		StartTimedRace();
		Player.Run(1);
		// During a timed race the distance label shows seconds to two places.
		Assert.Equal(Shared.RaceTime.ToString("n2"), Shared.Instance.DistanceText.text);
		Assert.True(Shared.RaceTime > 0.9f);
		Finish();
		Assert.True(Shared.Car.transform.position.x >= Shared.FinishX);
		float time = Shared.RaceTime;
		Player.Run(8);
		// RaceTime freezes at the finish; 8 s more must not change it.
		Assert.Equal(time, Shared.RaceTime);
		Assert.Equal(time.ToString("n2"), Game.Text("FinishRace/Distance"));
		Assert.Equal(time.ToString("n2"), Game.Text("FinishRace/BestThisVehicle"));
		Assert.NotEqual(string.Empty, PlayerPrefs.GetString("Replay0v0"));

		Game.Restart();
		Game.Run("tap Next");
		Assert.Equal(time.ToString("n2"), Game.Text("Countryside/Trophy/Best"));
		Game.Run("tap Next", "tap Next");
		Assert.Equal(time.ToString("n2"), Game.Text("Jeep/BestTime"));
	}

	[Fact]
	public void TheSavedRunIsRacedAsAGhostAgainAndOnRestart()
	{
		StartTimedRace();
		Finish();
		// Fire2 leaves the results, and two Next taps enter the Jeep race again, now against the
		// saved run.
		Game.Run("button Fire2", "tap Next", "tap Next");
		CarReplay ghost = Shared.CarReplay;
		GameObject body = ghost.gameObject;
		Assert.NotNull(ghost);
		Assert.Empty(ghost.GetComponentsInChildren<Collider2D>(true));
		Assert.Equal(0.3f, ghost.GetComponent<SpriteRenderer>().color.a, 3);
		Input.SetAxis("Horizontal", 1);
		Player.Run(3);
		// With the same input, the ghost stays within 1 unit of the car.
		Assert.InRange(ghost.transform.position.x - Shared.Car.transform.position.x, -1, 1);
		Assert.True(ghost.transform.position.x > 10);

		Shared.Instance.RestartRace();
		Player.Step();
		// Restart destroys the old ghost after one step and spawns a new one that replays from the
		// start.
		Assert.True(ghost == null && body == null);
		Assert.NotNull(Shared.CarReplay);
		Player.Run(1);
		Assert.True(Shared.CarReplay.transform.position.x > 1);

		body = Shared.CarReplay.gameObject;
		Shared.Instance.DoQuitRace();
		Player.Step();
		Assert.True(body == null);
	}

	[Fact]
	public void TheGhostsPoseBetweenTwoFramesIsInterpolated()
	{
		StartTimedRace(() =>
		{
			PlayerPrefs.SetString("Replay0v0", HandMadeReplay());
			SecurePlayerPrefs.SetFloat("BestTime0v0", 30);
		});
		// Half way between the frames at t 0 and t 1, x should be near 5 of 0 to 10. The angle
		// should be near x × 9, which is 45 of 0 to 90. The wheel is equal in both frames and
		// stays at -1.2. A second later the ghost rests on the last frame, at x 10.
		Game.Until(() => Shared.RaceTime >= 0.5f, 1);
		Transform ghost = Shared.CarReplay.transform;
		Assert.InRange(ghost.localPosition.x, 4.5f, 5.5f);
		Assert.InRange(ghost.localEulerAngles.z, ghost.localPosition.x * 9 - 1, ghost.localPosition.x * 9 + 1);
		Assert.Equal(-1.2f, ghost.FindChild("Wheel1").localPosition.x, 3);
		Player.Run(1);
		Assert.Equal(10f, ghost.localPosition.x, 3);
	}

	[Fact]
	public void TheReplayRoundTripKeepsEveryFrameAndWheel()
	{
		StartTimedRace();
		Player.Run(1);
		// Save(2, 1) is read back by Load(1, 2), while Load(2, 1) throws, so the two methods take
		// their numbers in opposite orders.
		Shared.Instance.ReplayManager.Save(2, 1);
		MemoryStream saved = ReplayManager.Load(1, 2);
		int frames = new BinaryReader(saved).ReadInt32();
		// One second of racing holds 9 to 11 frames. For example, 10 frames make 4 + 10 × 52 = 524
		// bytes.
		Assert.InRange(frames, 9, 11);
		Assert.Equal(4 + frames * 4 * (1 + 3 * 4), saved.Length);
		Assert.Throws<Exception>(() => ReplayManager.Load(2, 1));
	}

	[Fact]
	public void OutOfFuelATimedRaceHasNoTime()
	{
		StartTimedRace();
		// No pedal, so fuel runs out: the results show a sad face in place of a time, and no run
		// is saved.
		Game.Until(() => Shared.Instance.FinishRace.activeSelf, 45);
		Player.Run(6);
		Assert.Equal(":(", Game.Text("FinishRace/Distance"));
		Assert.Equal(":(", Game.Text("FinishRace/Best"));
		Assert.Equal(string.Empty, PlayerPrefs.GetString("Replay0v0"));
	}

	[Fact]
	public void ABestTimeWithoutASavedRunShowsTheOpponentErrorForThreeSeconds()
	{
		// A best time with no saved run gives no ghost and an error that shows for 3 seconds.
		StartTimedRace(() => SecurePlayerPrefs.SetFloat("BestTime0v0", 30));
		Assert.Null(Shared.CarReplay);
		Assert.True(Game.Active("ErrorLoadingOpponent"));
		Player.Run(3);
		Assert.False(Game.Active("ErrorLoadingOpponent"));
	}
}

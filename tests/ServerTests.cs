/*
 * Runs the online features against a game server made fresh by Game.NewServer. The features are
 * the world-record flow (finish, initials, upload, list, race the downloaded ghost), the error
 * panels while the server is stopped, a coin sale the server turns on, and analytics events. Tests
 * that change the shared server, by stopping it or setting Sale, put it back in finally, so later
 * tests find it running with no sale.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>World records, the coin sale and analytics, against the server stand-in on loopback.</summary>
public class ServerTests
{
	/// <summary>From a new start through Time and the first track to World's vehicle list.</summary>
	static void OpenWorldRecords()
	{
		Game.Start(Scenes.TimeModePrice);
		Game.Run("tap Time", "tap Buy", "tap Next", "tap Next", "tap World", "tap Next");
	}

	static void FinishWorldRace()
	{
		Game.Run("tap Next");
		Input.SetAxis("Horizontal", 1);
		Game.Until(() => Game.Active("NewRecord"));
		Input.SetAxis("Horizontal", 0);
	}

	[Fact]
	public void AFirstWorldRecordIsUploadedListedAndRacedAsTheGhost()
	{
		Game.NewServer();
		OpenWorldRecords();
		// A phone whose locale writes 12,5 for 12.5: the time goes up and comes back as the server writes it.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		Assert.True(Game.Active("SelectVehicle"));
		Assert.Equal("No Record Yet", Game.Text("Jeep/BestTime"));
		Assert.Equal("No Record Yet", Game.Text("Buggy/BestTime"));
		FinishWorldRace();
		float time = Shared.RaceTime;
		Assert.True(Game.Active("Next") && !Game.Active("Working"));
		// Initial2 is tapped twice and keeps its last letter, D. The third initial is never tapped
		// and stays A.
		Game.Run("tap Initial1/B", "tap Initial2/C", "tap Initial2/D");
		Assert.Equal("BDA", Shared.Instance.Initials);
		Game.Run("tap Next");
		Assert.True(Game.Active("SelectVs"));

		Game.Run("tap Next");
		// The listed record is the time to two places followed by the initials.
		Assert.Equal(time.ToString("n2") + " BDA", Game.Text("Jeep/BestTime"));
		Game.Run("tap Next");
		Assert.NotNull(Shared.CarReplay);
		Assert.False(Game.Active("ErrorLoadingOpponent"));
		Input.SetAxis("Horizontal", 1);
		Player.Run(2);
		Assert.InRange(Shared.CarReplay.transform.position.x - Shared.Car.transform.position.x, -1, 1);
	}

	[Fact]
	public void WithTheServerStoppedErrorPanelsShowAndBackLeavesThem()
	{
		Game.NewServer();
		OpenWorldRecords();
		FinishWorldRace();
		// The server is stopped only after the race, so just the upload and then the list fetch
		// fail.
		Game.Server.Stop();
		try
		{
			Game.Run("tap Next");
			Assert.True(Game.Active("ErrorUploadingWorldRecord"));
			Game.Run("tap Back");
			Assert.True(Game.Active("NewRecord"));
			Game.Run("tap Back", "tap Next");
			Assert.True(Game.Active("ErrorLoadingWorldRecords"));
			Game.Run("tap Back");
			Assert.True(Game.Active("SelectVs"));
		}
		finally
		{
			// Restarted on the same port so that later tests reach it.
			Game.Server.Start(Game.Port);
		}
	}

	[Fact]
	public void ASaleShowsItsButtonWhichOpensTheStoreWhereCoinsCountDouble()
	{
		Game.NewServer("yes");
		try
		{
			Game.Start(1000);
			Assert.True(Game.Active("CoinSale") && !Game.Active("EnableAds") && !Game.Active("DisableAds"));
			Game.Run("tap CoinSale");
			Assert.True(Game.Active("BuyCoins"));
			Assert.True(Game.Active("Coins750000/Sale"));
			Game.Run("tap Coins750000");
			Shared.Instance.Buy();
			Shared.Instance.gameObject.SendMessage("PurchaseSuccess", "coins_750000_1");
			Player.Step();
			// Coins count double during the sale: 1,000 + 2 × 750,000 = 1,501,000.
			Assert.Equal(1501000, Shared.TotalCoins);
			Assert.True(Game.Active("SelectMode"));
		}
		finally
		{
			Game.Server.Sale = "no";
		}
	}

	[Fact]
	public void TheGamesEventsReachTheAnalyticsSink()
	{
		GameServer server = Game.NewServer();
		RaceTests.StartRace();
		// A phone whose locale has another calendar still sends its hits.
		CultureInfo.CurrentCulture = new CultureInfo("ar-SA");
		Shared.Instance.DoQuitRace();
		Player.Step();
		// Both sides are sorted, so only which events arrived is checked, not their order.
		Assert.Equal(new[] { "5(ANDROID*startNoAds*0)(0)", "5(ANDROID*StartLevelDistance*1)(0)", "5(ANDROID*StartLevelDistanceVehicle*0)(0)",
			"5(ANDROID*QuitRaceCoins*0)(0)", "5(ANDROID*QuitRaceDistance*0)(0)" }.OrderBy(e => e), server.Events.OrderBy(e => e));
	}
}

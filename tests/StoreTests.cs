/*
 * Exercises the coin store by sending the purchase results by hand with SendMessage to the Shared
 * object: PurchaseSuccess, PurchaseWasCancelled, PurchaseRestored and CoinPricesLoaded. OpenStore
 * starts with 1,000 coins and tries to buy the Truck, which costs more. That shows LoadingPrices,
 * and after one step the store opens.
 */
using UnityEngine;
using Xunit;

/// <summary>The coin store, on the billing stand-in that never takes payment.</summary>
public class StoreTests
{
	static GameObject SharedObject { get { return Shared.Instance.gameObject; } }

	/// <summary>Opens the store from a locked vehicle, with too few coins.</summary>
	static void OpenStore()
	{
		Game.Start(1000);
		Game.Run("tap Next", "tap Truck");
		Shared.Instance.Buy();
		Assert.True(Game.Active("LoadingPrices"));
		Player.Step();
	}

	[Fact]
	public void TooFewCoinsOpensTheStoreAndAnUnpaidPurchaseFails()
	{
		OpenStore();
		Assert.True(Game.Active("BuyCoins") && !Game.Active("SelectVehicle"));
		Assert.Equal("$0.99", Game.Text("Coins200000/PriceText"));
		// Item 3 in the store's list must be marked available to buy.
		Assert.True(Shared.Instance.BuyCoins.GetComponent<Scroller>().Items[3].GetComponent<BuyCoinsItem>().Available);
		Shared.Instance.Buy();
		Assert.True(Game.Active("PurchasingCoins"));
		// With no PurchaseSuccess sent, the purchase fails after one step and no coins are added.
		Player.Step();
		Assert.True(Game.Active("ErrorPurchasingCoins"));
		Assert.Equal(1000, Shared.TotalCoins);
		Game.Run("tap Back");
		Assert.True(Game.Active("BuyCoins"));
		Game.Run("tap Back");
		// Back goes up one level at a time: from the error to the store, then to the vehicle list.
		Assert.True(Game.Active("SelectVehicle"));
	}

	[Fact]
	public void APurchaseThatSucceedsAddsCoinsThatAreKept()
	{
		OpenStore();
		Game.Run("tap Coins500000");
		Shared.Instance.Buy();
		SharedObject.SendMessage("PurchaseSuccess", "coins_500000_1");
		Player.Step();
		// 1,000 + 500,000 = 501,000; with no sale the coins are not doubled.
		Assert.Equal(501000, Shared.TotalCoins);
		Assert.True(Game.Active("SelectVehicle"));
		Assert.Contains("Buy", AudioSource.Played);
		Game.Restart();
		// The total survives a restart, so it was saved.
		Assert.Equal(501000, Shared.TotalCoins);
	}

	[Fact]
	public void ACancelReturnsToTheStore()
	{
		OpenStore();
		Shared.Instance.Buy();
		SharedObject.SendMessage("PurchaseWasCancelled");
		Player.Step();
		Assert.True(Game.Active("BuyCoins"));
		Assert.Equal(1000, Shared.TotalCoins);
	}

	[Fact]
	public void RestoredPurchasesAddCoins()
	{
		Game.Start(1000);
		// A restored purchase adds its coins without an open store or a step: 1,000 + 200,000 =
		// 201,000.
		SharedObject.SendMessage("PurchaseRestored", "coins_200000_1");
		Assert.Equal(201000, Shared.TotalCoins);
		Game.Restart();
		Assert.Equal(201000, Shared.TotalCoins);
	}

	[Fact]
	public void PricesThatFailToLoadShowTheirErrorAndBackLeavesIt()
	{
		Game.Start(1000);
		Game.Run("tap Next", "tap Next", "tap Next", "tap Engine 1");
		Shared.Instance.Buy();
		// Sending this text as the loaded prices leads to the error panel. Back then returns to
		// the upgrades screen the store was opened from.
		SharedObject.SendMessage("CoinPricesLoaded", "store unavailable");
		Player.Step();
		Assert.True(Game.Active("ErrorLoadingPrices"));
		Game.Run("tap Back");
		Assert.True(Game.Active("SelectUpgrades"));
	}
}

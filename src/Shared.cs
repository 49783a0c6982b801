/*
 * Runs the game's menu flow, race bookkeeping, coin economy, store purchases, ads and online
 * records, keeping most state in static fields that other components reach directly or through
 * Instance. Each menu screen is a GameObject that is switched on or off. Next, Back and Buy act on
 * whichever screen is active, then call UpdateState to set the Buy, Next and Back buttons. Update
 * polls flags set by the price and purchase callbacks, and during a race it tracks distance, level
 * bonuses and the timed-race clock. Progress, unlocks, bests and coins persist through
 * SecurePlayerPrefs, while settings and menu choices use PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

public class Shared : MonoBehaviour {
	/// <summary>
	/// Local x position at which a timed race counts as finished; Update compares the car's
	/// localPosition.x against it every frame.
	/// </summary>
	public const float FinishX = 500f;
	
	public const float UnitsPerKM = 1000.0f;
	/// <summary>
	/// Distance in meters per level bonus: a race pays CoinsPerLevel each time MetersThisRace
	/// passes another multiple of 200.
	/// </summary>
	public const int MetersPerLevel = 200;
	/// <summary>
	/// Level reported for every upgrade in timed mode, so timed races ignore the player's own
	/// upgrades.
	/// </summary>
	public const int MaxUpgradeLevel = 10;
	/// <summary>
	/// Base price unit for upgrades; raising one part to level L costs UpgradeCost times 1+2+…+L in
	/// total, see CalcUpgradePrice.
	/// </summary>
	public const int UpgradeCost = 5000;

	/// <summary>
	/// Distance level the current race is working towards, starting at 1, so Level 3 means levels 1
	/// and 2 are done. It is separate from CurrentLevel, which holds the track number.
	/// </summary>
	public static int Level = 1;
	public static float TimePerFuel = 40;
	/// <summary>
	/// Cleared while the options overlay is open, and set again when it closes or a race is quit.
	/// </summary>
	public static bool InputEnabled = true;

	/// <summary>
	/// Set first thing in Awake; every static property below that reads a menu scroller goes
	/// through it, so none may be used before Awake runs.
	/// </summary>
	public static Shared Instance;
	
	/// <summary>
	/// Each reward doubles while ads are on, e.g. a coin pickup gives 200 instead of 100.
	/// </summary>
	public int CoinsPerCoin { get { return AdsEnabled ? 200 : 100; } }
	public int CoinsPerBigAir { get { return AdsEnabled ? 500 : 250; } }
	public int CoinsPerFlip { get { return AdsEnabled ? 1000 : 500; } }
	public int CoinsPerLevel { get { return AdsEnabled ? 5000 : 2500; } }
	public GameObject Options;							// Reference to toggle this on/off
	public GameObject FinishRace;						// Reference to toggle this on/off
	public GameObject UICamera;							// Reference to toggle this on/off
	public GameObject Menu;								// Reference to toggle this on/off
	public GameObject Game;								// Reference to toggle this on/off
	public AudioSource Music;							// Reference to set volume
	public AudioSource Engine;							// Reference to set volume
	
	public AudioClip FuelClip;							// Foreign Reference to play Fuel clip
	public AudioClip CoinClip;							// Foreign Reference to play Coin clip
	public AudioClip ClickClip;							// Foreign Reference to play Click clip
	public AudioClip CheeringClip;						// Foreign Reference to play Cheering clip
	public AudioClip CameraClip;						// Foreign Reference to play Camera clip
	public AudioClip NeckClip;							// Foreign Reference to play Neck clip
	public AudioClip BuyClip;							// Foreign Reference to play Buy clip

	public SpriteRenderer FuelPump;						// Reference to set Color
	public GameObject QuitRace;							// Reference to toggle this on/off
	public GameObject Restart;							// Reference to toggle this on/off

	public GameObject SoundThumb;						// Reference to set location
	public GameObject MusicThumb;						// Reference to set location

	/// <summary>
	/// Playable car prefabs indexed by the vehicle scroller's selected index; StartLevel and the
	/// replay ghost both instantiate from this array.
	/// </summary>
	public Car[] Cars;

	public Transform RPMNeedle;
	public Transform KMPHNeedle;
	public TextMesh GearText;
	public TextMesh DistanceText;
	public TextMesh CoinsText;
	public TextMesh UpgradeCostText;
	public GameObject LevelComplete;
	public GameObject BigAir;
	public GameObject BackFlip;
	public GameObject FrontFlip;
	public GameObject ErrorLoadingOpponent;
	
	public GameObject SelectMode;
	/// <summary>
	/// Mode picker; index 1 means a timed race and any other index a distance race (see TimedRace).
	/// </summary>
	public Scroller SelectModeScroller;
	public GameObject NewRecord;
	public GameObject SelectVehicle;
	public GameObject SelectTrack;
	public GameObject SelectUpgrades;
	public GameObject SelectVs;
	public GameObject BuyCoins;
	public GameObject LoadingPrices;
	public GameObject ErrorLoadingPrices;
	public GameObject ErrorLoadingWorldRecords;
	public GameObject ErrorUploadingWorldRecord;
	public GameObject PurchasingCoins;
	public GameObject ErrorPurchasingCoins;
	public GameObject Only3PerDay;
	public GameObject Pause;

	public GameObject BackBtn;
	public GameObject QuitBtn;
	public GameObject NextBtn;
	public GameObject BuyBtn;

	public GameObject EngineUpgrade;
	public GameObject SuspensionUpgrade;
	public GameObject TiresUpgrade;
	public GameObject GearsUpgrade;

	/// <summary>
	/// Records the current run and saves, loads, serialises and builds ghost clips from replays.
	/// </summary>
	public ReplayManager ReplayManager;

	public GameObject DistanceIcon;
	public GameObject DistanceIcon2;
	public GameObject TimeIcon;
	public GameObject TimeIcon2;

	/// <summary>
	/// Three letter pickers whose selected item names form the initials sent with a world record.
	/// </summary>
	public Scroller Initial1, Initial2, Initial3;
	public Font UIFont;
	/// <summary>
	/// Busy indicator that UpdateState shows while NextBtnCoroutine is running.
	/// </summary>
	public GameObject Working;

	/// <summary>
	/// CoinSale is shown only when the sale check answers yes, which also hides both ad toggles.
	/// </summary>
	public GameObject CoinSale;
	public GameObject EnableAds;
	public GameObject DisableAds;

	// Local Variables
	public static int CoinsThisRace = 0;
	/// <summary>
	/// The player's wallet. It changes in memory during a race and is written to SecurePlayerPrefs
	/// at results, quit, restart and purchases.
	/// </summary>
	public static int TotalCoins = 0;
	/// <summary>
	/// Farthest whole meter reached this race; it only grows, so rolling back does not lower it.
	/// </summary>
	public static int MetersThisRace = 0;

	/// <summary>
	/// Time.time of the race start or of the last fuel pickup.
	/// </summary>
	public static float LastFuelTime = 0;
	public static bool OutOfFuel = false;

	/// <summary>
	/// While Dead or OutOfFuel is set, Update stops counting distance and level bonuses and stops
	/// checking the finish line.
	/// </summary>
	public static bool Dead = false;

	/// <summary>
	/// Track number of the running race, one more than the track scroller index; StartLevel loads
	/// scene CurrentLevel + 1.
	/// </summary>
	public static int CurrentLevel = 0;
	public static Car Car = null;
	/// <summary>
	/// Ghost car that replays a stored run in timed races, or null when no replay could be built.
	/// </summary>
	public static CarReplay CarReplay = null;

	public static bool AdsEnabled = false;
	/// <summary>
	/// Time.time values where 0 means not yet started or not yet finished; RaceTime, RaceStarted
	/// and RaceFinished all rely on this.
	/// </summary>
	public static float RaceStartTime = 0;
	public static float RaceFinishTime = 0;

	/// <summary>
	/// Time.time of the last level bonus; Update hides the LevelComplete text two seconds later.
	/// </summary>
	private float LevelCompleteTime;
	
	/// <summary>
	/// Best distance on the selected track over all vehicles, held on the track item. The setter
	/// writes it at once under "BestDistance" plus the track index, e.g. "BestDistance2". It
	/// refreshes the trophy and label only in distance mode, because in timed mode the same label
	/// shows a time.
	/// </summary>
	public static int BestMeters {
		get {
			Scroller track = Instance.SelectTrack.GetComponent<Scroller>();
			SelectTrackItem trackItem = track.Items[track.SelectedIndex].GetComponent<SelectTrackItem>();
			return trackItem.BestDistance;
		}
		
		set {
			Scroller track = Instance.SelectTrack.GetComponent<Scroller>();
			SelectTrackItem trackItem = track.Items[track.SelectedIndex].GetComponent<SelectTrackItem>();
			trackItem.BestDistance = value;
			SecurePlayerPrefs.SetInt("BestDistance" + track.SelectedIndex, trackItem.BestDistance);
			SecurePlayerPrefs.Save();
			
			if (!TimedRace) {
				trackItem.Trophy.SetActive(trackItem.BestDistance != 0);
				trackItem.BestDistanceText.text = trackItem.BestDistance.ToString("n0") + "m";
			}
		}
	}

	/// <summary>
	/// Best distance on the selected track for the selected vehicle, persisted under
	/// "BestDistance&lt;track&gt;v&lt;vehicle&gt;", e.g. track 2 with vehicle 1 gives
	/// "BestDistance2v1". LoadTrackInfo reloads it whenever the vehicle changes.
	/// </summary>
	public static int BestMetersThisVehicle {
		get {
			Scroller track = Instance.SelectTrack.GetComponent<Scroller>();
			SelectTrackItem trackItem = track.Items[track.SelectedIndex].GetComponent<SelectTrackItem>();
			return trackItem.BestDistanceThisVehicle;
		}
		
		set {
			Scroller track = Instance.SelectTrack.GetComponent<Scroller>();
			SelectTrackItem trackItem = track.Items[track.SelectedIndex].GetComponent<SelectTrackItem>();
			trackItem.BestDistanceThisVehicle = value;
			SecurePlayerPrefs.SetInt("BestDistance" + track.SelectedIndex + "v" + Instance.SelectVehicle.GetComponent<Scroller>().SelectedIndex, trackItem.BestDistanceThisVehicle);
			SecurePlayerPrefs.Save();
			
			if (!TimedRace) {
				trackItem.TrophyThisVehicle.SetActive(trackItem.BestDistanceThisVehicle != 0);
				trackItem.BestThisVehicleText.text = trackItem.BestDistanceThisVehicle.ToString("n0") + "m";
			}
		}
	}
	
	/// <summary>
	/// Fastest time on the selected track over all vehicles, persisted under
	/// "BestTime&lt;track&gt;", where 0 means no time yet. In timed mode it reuses the track item's
	/// trophy and distance label.
	/// </summary>
	public static float BestTime {
		get {
			Scroller track = Instance.SelectTrack.GetComponent<Scroller>();
			SelectTrackItem trackItem = track.Items[track.SelectedIndex].GetComponent<SelectTrackItem>();
			return trackItem.BestTime;
		}

		set {
			Scroller track = Instance.SelectTrack.GetComponent<Scroller>();
			SelectTrackItem trackItem = track.Items[track.SelectedIndex].GetComponent<SelectTrackItem>();
			trackItem.BestTime = value;
			SecurePlayerPrefs.SetFloat("BestTime" + track.SelectedIndex, trackItem.BestTime);
			SecurePlayerPrefs.Save();
			
			if (TimedRace) {
				trackItem.Trophy.SetActive(trackItem.BestTime != 0);
				trackItem.BestDistanceText.text = trackItem.BestTime.ToString("n2");
			}
		}
	}

	/// <summary>
	/// Best time on the selected track for the selected vehicle, held on the vehicle item. In a
	/// race against the world that item holds the record downloaded by LoadWorldRecords, and in a
	/// local race the value read by LoadLocalRecords. ShowResults and the replay loaders therefore
	/// compare against whichever of the two was loaded last.
	/// </summary>
	public static float BestTimeThisVehicle {
		get {
			Scroller vehicle = Instance.SelectVehicle.GetComponent<Scroller>();
			SelectVehicleItem vehicleItem = vehicle.Items[vehicle.SelectedIndex].GetComponent<SelectVehicleItem>();
			return vehicleItem.BestTime;
		}
		
		set {
			Scroller vehicle = Instance.SelectVehicle.GetComponent<Scroller>();
			SelectVehicleItem vehicleItem = vehicle.Items[vehicle.SelectedIndex].GetComponent<SelectVehicleItem>();
			vehicleItem.BestTime = value;
			// Written under "BestTime<track>v<vehicle>", the same key LoadLocalRecords reads back.
			SecurePlayerPrefs.SetFloat("BestTime" + Instance.SelectTrack.GetComponent<Scroller>().SelectedIndex + "v" + vehicle.SelectedIndex, vehicleItem.BestTime);
			SecurePlayerPrefs.Save();
			
			if (TimedRace) {
				vehicleItem.BestTimeText.text = vehicleItem.BestTime.ToString("n2");
			}
		}
	}
	
	public static bool TimedRace {
		get {
			return Instance.SelectModeScroller.SelectedIndex == 1;
		}
	}
	
	/// <summary>
	/// True when the opponent picker has index 1, so records and the ghost come from the server
	/// rather than this device.
	/// </summary>
	public static bool VsWorld {
		get {
			return Instance.SelectVs.GetComponent<Scroller>().SelectedIndex == 1;
		}
	}

	/// <summary>
	/// In timed mode the getter reports MaxUpgradeLevel whatever the item holds, so every timed
	/// race runs with a fully upgraded car. The setter always writes to the item. The three
	/// properties below follow the same rule.
	/// </summary>
	public static int EngineLevel {
		get {
			if (TimedRace)
				return MaxUpgradeLevel;
			SelectUpgradesItem upgrade = Instance.EngineUpgrade.GetComponent<SelectUpgradesItem>();
			return upgrade.Level;
		}
		
		set {
			SelectUpgradesItem upgrade = Instance.EngineUpgrade.GetComponent<SelectUpgradesItem>();
			upgrade.SetLevel(value);
		}
	}
	
	public static int SuspensionLevel {
		get {
			if (TimedRace)
				return MaxUpgradeLevel;
			SelectUpgradesItem upgrade = Instance.SuspensionUpgrade.GetComponent<SelectUpgradesItem>();
			return upgrade.Level;
		}
		
		set {
			SelectUpgradesItem upgrade = Instance.SuspensionUpgrade.GetComponent<SelectUpgradesItem>();
			upgrade.SetLevel(value);
		}
	}
	
	public static int TireLevel {
		get {
			if (TimedRace)
				return MaxUpgradeLevel;
			SelectUpgradesItem upgrade = Instance.TiresUpgrade.GetComponent<SelectUpgradesItem>();
			return upgrade.Level;
		}
		
		set {
			SelectUpgradesItem upgrade = Instance.TiresUpgrade.GetComponent<SelectUpgradesItem>();
			upgrade.SetLevel(value);
		}
	}
	
	public static int GearLevel {
		get {
			if (TimedRace)
				return MaxUpgradeLevel;
			SelectUpgradesItem upgrade = Instance.GearsUpgrade.GetComponent<SelectUpgradesItem>();
			return upgrade.Level;
		}
		
		set {
			SelectUpgradesItem upgrade = Instance.GearsUpgrade.GetComponent<SelectUpgradesItem>();
			upgrade.SetLevel(value);
		}
	}

	/// <summary>
	/// Returns 0 before the start, the running time during the race, and a fixed duration after the
	/// finish. Example: a start at 10 s with the clock now at 25.5 s gives 15.5, and a finish at 40
	/// s freezes the value at 30.
	/// </summary>
	public static float RaceTime {
		get {
			if (RaceStartTime == 0) {
				return 0;
			} else if (RaceFinishTime == 0) {
				return Time.time - RaceStartTime;
			} else {
				return (RaceFinishTime - RaceStartTime);
			}
		}
	}

	public static bool RaceFinished {
		get {
			return RaceFinishTime != 0;
		}
	}

	public static bool RaceStarted {
		get {
			return RaceStartTime != 0;
		}
	}

	/// <summary>
	/// True only for a timed race that is under way while the game view is shown; distance races
	/// never count as Racing.
	/// </summary>
	public static bool Racing {
		get {
			return Instance.Game.activeInHierarchy && TimedRace && RaceStarted && !RaceFinished;
		}
	}

	/// <summary>
	/// Uses the GameObject names of the selected items as the letters, so those items must be named
	/// after the letter they show.
	/// </summary>
	public string Initials {
		get {
			return Initial1.Items[Initial1.SelectedIndex].name + Initial2.Items[Initial2.SelectedIndex].name + Initial3.Items[Initial3.SelectedIndex].name;
		}
	}

	/// <summary>
	/// Instance is set first because the Load methods and static properties read through it.
	/// LoadModeInfo sets the mode locks before LoadMode restores the chosen index. Analytics is
	/// configured before any event is logged. The stored ad choice is applied last, and OnEnableAds
	/// creates the banner if ads were on.
	/// </summary>
	private void Awake() {
		Instance = this;

		// When nothing is stored, sound defaults to full volume and music to a quarter of full
		// volume.
		SetSound(PlayerPrefs.GetFloat("Sound", 1));
		SetMusic(PlayerPrefs.GetFloat("Music", .25f));
		TotalCoins = SecurePlayerPrefs.GetInt("TotalCoins", 0);
		LoadModeInfo();
		LoadMode();
		LoadInitials();
		LoadVehicle();
		LoadVs();
		LoadTrack();

		GoogleAnalyticsHelper.Settings(
			"UA-XXXXXXXX-X",
			"game.example");
		
		AdsEnabled = PlayerPrefs.GetInt("AdsEnabled", 0) == 1;
		EnableAds.SetActive(!AdsEnabled);
		DisableAds.SetActive(AdsEnabled);
		if (AdsEnabled)
			OnEnableAds();
		
		StartCoroutine(CheckCoinSale());
	}

	/// <summary>
	/// Asks the server once at startup whether a coin sale is on. Only the exact reply "yes" turns
	/// it on, which doubles purchased coins in ProductKeyToCoinAmount and shows the sale badges.
	/// Any other reply, or an exception, leaves everything as it was.
	/// </summary>
	IEnumerator CheckCoinSale() {
		WWW www = new WWW("http://hrc.example/hrc.php?sale=1");
		yield return www;
		try {
			if (www.text == "yes") {
				IsCoinSale = true;
				CoinSale.SetActive(true);
				EnableAds.SetActive(false);
				DisableAds.SetActive(false);
				UpdateCoinPriceDisplay();
			}
		} catch {
		}
	}
	
	private void Start() {
		// Calls init on the Android activity's static context object through JNI. The same object
		// is later used for product lookups and purchases.
		using (AndroidJavaClass c = new AndroidJavaClass("com.MelreRen.HillRacing.MainActivity")) {
			using (AndroidJavaObject mContext = c.GetStatic<AndroidJavaObject>("mContext")) {
				mContext.Call("init");
			}
		}
	
		// Don't Destroy on Load for everything
		GameObject[] objects = Resources.FindObjectsOfTypeAll<GameObject>();
		// Resources.FindObjectsOfTypeAll also returns inactive objects, so every menu screen,
		// hidden ones included, survives the scene loads done by StartLevel and ShowMenu.
		foreach (GameObject o in objects){
			GameObject.DontDestroyOnLoad(o);
		}

		UpdateState();

		if (AdsEnabled) {
			// The label is the coin total rounded to thousands, e.g. 12,400 coins logs "12000",
			// while the value carries the exact total.
			GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "startWithAds", RoundToNearest(TotalCoins, 1000).ToString(), TotalCoins);
		} else {
			GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "startNoAds", RoundToNearest(TotalCoins, 1000).ToString(), TotalCoins);
		}
	}
	
	private const string GACategory = "ANDROID";

	/// <summary>
	/// Each frame it refreshes the coin label, applies ForcePause, then services whichever of the
	/// price loading, purchasing and game views is active. An early return while prices or a
	/// purchase are pending skips the rest of that frame.
	/// </summary>
	private void Update() {
		// Update totals
		CoinsText.text = TotalCoins.ToString("n0");
		
		// While ForcePause holds, time stays frozen and nothing below runs. When it clears, time
		// resumes only if the options overlay is not also holding the pause.
		if (ForcePause) {
			if (!Pause.activeInHierarchy) {
				Time.timeScale = 0f;
				Pause.SetActive(true);
			}
			return;
		} else if (Pause.activeInHierarchy) {
			Pause.SetActive(false);
			if (!Options.activeInHierarchy)
				Time.timeScale = 1f;
		}
		
		// Handle BuyCoins UI
		if (LoadingPrices.activeInHierarchy) {
			if (!DoneLoadingPrices)
				return;
			LoadingPrices.SetActive(false);
			if (LoadingPricesError != null) {
				GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "pricesloadfailed", string.Empty, 0);
				ErrorLoadingPrices.SetActive(true);
			} else {
				GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "pricesloaded", string.Empty, 0);
				UpdateCoinPriceDisplay();
				BuyCoins.SetActive(true);
			}
			UpdateState();
		}
		
		// Handle PurchasingCoins UI
		if (PurchasingCoins.activeInHierarchy) {
			if (!PurchaseCompleted)
				return;
			PurchasingCoins.SetActive(false);
			if (PurchaseError != null) {
				GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "purchasefailed", string.Empty, 0);
				ErrorPurchasingCoins.SetActive(true);
			} else {
				// ProductKeyToCoinAmount gives 0 for the empty key sent on a cancel, so the cancel
				// event logs 0.
				int coins = ProductKeyToCoinAmount(PurchasedKey);
				if (!PurchaseCanceled) {
					GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "purchasecomplete", coins.ToString(), 0);
					TotalCoins += coins;
					SecurePlayerPrefs.SetInt("TotalCoins", TotalCoins);
					SecurePlayerPrefs.Save();
					GetComponent<AudioSource>().PlayOneShot(BuyClip);
					AfterBuyCoins.SetActive(true);
				} else {
					GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "purchasecanceled", coins.ToString(), 0);
					BuyCoins.SetActive(true);
				}
			}
			UpdateState();
		}
		
		// Handle Game UI
		if (Game.activeInHierarchy) {
			// The clock starts on the first frame the game view is active in a timed race. The
			// ghost is switched off and on before Play, so a ghost kept from the previous race
			// starts over as well.
			if (TimedRace && !RaceStarted) {
				RaceStartTime = Time.time;
				if (CarReplay != null) {
					CarReplay.gameObject.SetActive(false);
					CarReplay.gameObject.SetActive(true);
					CarReplay.Play();
				}
			}

			// The opponent error appears during the first three seconds only when a record time
			// exists but no ghost could be built.
			ErrorLoadingOpponent.SetActive(TimedRace && CarReplay == null && RaceTime < 3 && BestTimeThisVehicle != 0);

			if (!Dead && !OutOfFuel) {
				// Distance is taken as whole meters from the car's local x and kept as a
				// high-water mark in MetersThisRace.
				int currentMeters = Mathf.FloorToInt(Car.transform.localPosition.x / UnitsPerKM * UnitsPerKM);
				if (currentMeters > MetersThisRace) {
					MetersThisRace = currentMeters;
				}
				
				// Check for Level Completion
				int nextMeters = MetersPerLevel * Level;
				// With Level 1 the threshold is 200 m. At 450 m, Level becomes 450/200+1 = 3 and
				// the text reads "Level 2 Complete". A single frame therefore pays one bonus even
				// if the car crossed more than one threshold.
				if (MetersThisRace >= nextMeters) {
					Level = (Mathf.FloorToInt(MetersThisRace / MetersPerLevel)) + 1;
					LevelComplete.GetComponent<TextMesh>().text = "Level " + (Level - 1) + "\nComplete" + "\n+" + CoinsPerLevel.ToString("n0");
					CoinsThisRace += CoinsPerLevel;
					TotalCoins += CoinsPerLevel;
					LevelComplete.SetActive(true);
					PlayCamera();
					LevelCompleteTime = Time.time;

					// The label pairs track and level, e.g. "3-2" for level 2 on track 3.
					if (AdsEnabled) {
						GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "levelcompletedWithAds", CurrentLevel + "-" + (Level - 1), 0);
					} else {
						GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "levelcompletedNoAds", CurrentLevel + "-" + (Level - 1), 0);
					}
				}
				
				// Crossing FinishX stops the clock and shows the results; RaceFinished then keeps
				// later frames from doing this again.
				if (TimedRace && !RaceFinished) {
					if (Car.transform.localPosition.x >= FinishX) {
						RaceFinishTime = Time.time;
						ShowResults();
					}
				}
			}

			// Remove Level Completed Text		
			if (LevelCompleteTime + 2f < Time.time)
				LevelComplete.SetActive(false);
			
			// Timed races show the running time with two decimals in the same label that distance
			// races use for meters.
			if (TimedRace) {
				DistanceText.text = RaceTime.ToString("n2");
			} else {
				DistanceText.text = MetersThisRace + "m";
			}
		}
	}
	
	/// <summary>
	/// Advances the menu from the active screen. Distance mode runs Mode, Vehicle, Track, Upgrades,
	/// then the race. Timed mode runs Mode, Track, Opponent, Vehicle, then the race with a ghost.
	/// Network steps run as coroutines stored in NextBtnCoroutine, which UpdateState uses to hide
	/// Next and show Working until they end.
	/// </summary>
	public void Next() {
		// Ignores presses while Next is hidden, e.g. on a locked item or during a download.
		if (!NextBtn.activeInHierarchy)
			return;
		if (SelectMode.activeInHierarchy) {
			SaveMode();
			SelectMode.SetActive(false);
			if (TimedRace) {
				LoadTrackInfo();
				SelectTrack.SetActive(true);
			} else {
				LoadVehicleInfo();
				SelectVehicle.SetActive(true);
			}
		} else if (NewRecord.activeInHierarchy) {
			// A new world record saves the chosen initials first, then uploads the time, the
			// initials and the replay.
			SaveInitials();
			NextBtnCoroutine = StartCoroutine(UploadWorldRecord());
		} else if (SelectVehicle.activeInHierarchy) {
			SaveVehicle();
			if (TimedRace) {
				if (VsWorld) {
					// The ghost and the race start come from LoadWorldReplay or LoadLocalReplay,
					// both of which end by starting the level.
					NextBtnCoroutine = StartCoroutine(LoadWorldReplay());
				} else {
					LoadLocalReplay();
				}
			} else {
				LoadTrackInfo();  // TrackInfo changes based on selected vehicle for not timed races
				SelectVehicle.SetActive(false);
				SelectTrack.SetActive(true);
			}
		} else if (SelectTrack.activeInHierarchy) {
			SaveTrack();
			SelectTrack.SetActive(false);
			if (TimedRace) {
				SelectVs.SetActive(true);
			} else {
				LoadUpgradeInfo();
				SelectUpgrades.SetActive(true);
			}
		} else if (SelectVs.activeInHierarchy) {
			SaveVs();
			if (VsWorld) {
				// Downloads the track's world records before the vehicle screen opens; the local
				// branch reads them from SecurePlayerPrefs and switches screens itself.
				NextBtnCoroutine = StartCoroutine(LoadWorldRecords());
			} else {
				LoadLocalRecords();
			}
		} else {
			// Any other screen is the upgrades screen. The track index is shifted by one to give
			// the level number, e.g. track 0 starts level 1.
			SaveUpgradeInfo();
			StartLevel(SelectTrack.GetComponent<Scroller>().SelectedIndex + 1);
		}
		UpdateState();
	}
	
	/// <summary>
	/// Restores the three initial pickers, defaulting to the first letter.
	/// </summary>
	private void LoadInitials() {
		Initial1.SelectedIndex = PlayerPrefs.GetInt("Initial1", 0);
		Initial2.SelectedIndex = PlayerPrefs.GetInt("Initial2", 0);
		Initial3.SelectedIndex = PlayerPrefs.GetInt("Initial3", 0);
		PlayerPrefs.Save();
	}

	private void SaveInitials() {
		PlayerPrefs.SetInt("Initial1", Initial1.SelectedIndex);
		PlayerPrefs.SetInt("Initial2", Initial2.SelectedIndex);
		PlayerPrefs.SetInt("Initial3", Initial3.SelectedIndex);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Mode, vehicle, track and opponent choices are stored as plain PlayerPrefs indices and
	/// restored in Awake.
	/// </summary>
	private void SaveMode() {
		PlayerPrefs.SetInt("Mode", SelectModeScroller.SelectedIndex);
		PlayerPrefs.Save();
	}
	
	private void LoadMode() {
		SelectModeScroller.SelectedIndex = PlayerPrefs.GetInt("Mode", 0);
	}
	
	private void SaveVehicle() {
		SelectVehicle.GetComponent<Scroller>().SelectedIndex = SelectVehicle.GetComponent<Scroller>().SelectedIndex;
		PlayerPrefs.SetInt("Vehicle", SelectVehicle.GetComponent<Scroller>().SelectedIndex);
		PlayerPrefs.Save();
	}
	
	private void LoadVehicle() {
		SelectVehicle.GetComponent<Scroller>().SelectedIndex = PlayerPrefs.GetInt("Vehicle", 0);
	}
	
	private void SaveTrack() {
		SelectTrack.GetComponent<Scroller>().SelectedIndex = SelectTrack.GetComponent<Scroller>().SelectedIndex;
		PlayerPrefs.SetInt("Track", SelectTrack.GetComponent<Scroller>().SelectedIndex);
		PlayerPrefs.Save();
	}
	
	private void LoadTrack() {
		SelectTrack.GetComponent<Scroller>().SelectedIndex = PlayerPrefs.GetInt("Track", 0);
	}
	
	private void SaveVs() {
		PlayerPrefs.SetInt("Vs", SelectVs.GetComponent<Scroller>().SelectedIndex);
		PlayerPrefs.Save();
	}
	
	private void LoadVs() {
		SelectVs.GetComponent<Scroller>().SelectedIndex = PlayerPrefs.GetInt("Vs", 0);
	}

	/// <summary>
	/// Coins already spent on upgrades for the selected vehicle, loaded per vehicle.
	/// CalcUpgradePrice subtracts it, so only levels not yet paid for cost money.
	/// </summary>
	private int UpgradesOwned = 0;

	/// <summary>
	/// Steps back one screen. Distance mode goes back through Upgrades, Track, Vehicle and Mode;
	/// timed mode through Vehicle, Opponent, Track and Mode. Leaving the opponent or new-record
	/// screen also stops any running network coroutine, so its result cannot switch screens
	/// afterwards. Error and coin screens return to the screen where their action began.
	/// </summary>
	public void Back() {
		if (!BackBtn.activeInHierarchy)
			return;
		if (SelectUpgrades.activeInHierarchy) {
			SaveUpgradeInfo();
			SelectUpgrades.SetActive(false);
			SelectTrack.SetActive(true);
		} else if (SelectVs.activeInHierarchy) {
			SaveVs();
			if (NextBtnCoroutine != null) {
				StopCoroutine(NextBtnCoroutine);
				NextBtnCoroutine = null;
			}
			SelectVs.SetActive(false);
			SelectTrack.SetActive(true);
		} else if (SelectTrack.activeInHierarchy) {
			SaveTrack();
			SelectTrack.SetActive(false);
			if (TimedRace) {
				SelectMode.SetActive(true);
			} else {
				SelectVehicle.SetActive(true);
			}
		} else if (SelectVehicle.activeInHierarchy) {
			SaveVehicle();
			SelectVehicle.SetActive(false);
			if (TimedRace) {
				SelectVs.SetActive(true);
			} else {
				SelectMode.SetActive(true);
			}
		} else if (NewRecord.activeInHierarchy) {
			SaveInitials();
			if (NextBtnCoroutine != null) {
				StopCoroutine(NextBtnCoroutine);
				NextBtnCoroutine = null;
			}
			NewRecord.SetActive(false);
			SelectVs.SetActive(true);
		} else if (BuyCoins.activeInHierarchy) {
			// Leaving the coin list returns to the screen that DoBuyCoins saved in AfterBuyCoins.
			BuyCoins.SetActive(false);
			AfterBuyCoins.SetActive(true);
		} else if (ErrorLoadingPrices.activeInHierarchy) {
			ErrorLoadingPrices.SetActive(false);
			AfterBuyCoins.SetActive(true);
		} else if (ErrorLoadingWorldRecords.activeInHierarchy) {
			ErrorLoadingWorldRecords.SetActive(false);
			SelectVs.SetActive(true);
		} else if (ErrorUploadingWorldRecord.activeInHierarchy) {
			ErrorUploadingWorldRecord.SetActive(false);
			NewRecord.SetActive(true);
		} else if (ErrorPurchasingCoins.activeInHierarchy) {
			ErrorPurchasingCoins.SetActive(false);
			BuyCoins.SetActive(true);
		} else if (Only3PerDay.activeInHierarchy) {
			Only3PerDay.SetActive(false);
			BuyCoins.SetActive(true);
		}

		UpdateState();
	}
	
	/// <summary>
	/// Resets the race state, replaces the player car with a fresh copy of the selected vehicle,
	/// loads scene level + 1 and hides the menu. It also rebuilds the small car shown on the
	/// results panel.
	/// </summary>
	public void StartLevel(int level) {	
		// Hide Text
		BigAir.SetActive(false);
		FrontFlip.SetActive(false);
		BackFlip.SetActive(false);
		LevelComplete.SetActive(false);
	
		Level = 1;
		
		OutOfFuel = false;
		Dead = false;

		int vehicleIndex = SelectVehicle.GetComponent<Scroller>().SelectedIndex;
		if (TimedRace) {
			GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "StartLevelTimed", level.ToString(), TotalCoins);
			GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "StartLevelTimedVehicle", vehicleIndex.ToString(), TotalCoins);
		} else {
			GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "StartLevelDistance", level.ToString(), TotalCoins);
			GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "StartLevelDistanceVehicle", vehicleIndex.ToString(), TotalCoins);
		}

		// Any car left from the previous race is destroyed before the new one is created, so Car
		// holds just one player car.
		if (Car != null) {
			Destroy(Car.gameObject);
		}
		
		Car = (Car)Instantiate(Cars[vehicleIndex]);
		DontDestroyOnLoad(Car);
		Car.gameObject.SetActive(true);
		
		CurrentLevel = level;
		// Scene 1 is the menu (see ShowMenu), so track scenes start at index 2.
		Application.LoadLevel(level + 1);
		Menu.SetActive(false);
		UICamera.SetActive(false);

		// Fuel timing restarts now. RaceStartTime is left at 0 so that Update starts the clock on
		// the first game frame.
		LastFuelTime = Time.time;
		
		MetersThisRace = 0;
		
		CoinsThisRace = 0;
		RaceStartTime = 0;
		RaceFinishTime = 0;
		ReplayManager.Reset();
		
		Engine.mute = false;

		DistanceIcon.SetActive(!TimedRace);
		DistanceIcon2.SetActive(!TimedRace);
		TimeIcon.SetActive(TimedRace);
		TimeIcon2.SetActive(TimedRace);
		
		// The results panel keeps one child named "Car"; the old one is removed before the new
		// display car is added.
		Transform previousCar = FinishRace.transform.FindChild("Car");
		if (previousCar != null)
			Destroy(previousCar.gameObject);
		
		GameObject displayCar = CreateDisplayOnlyCar(vehicleIndex);
		SpriteRenderer[] renderers = displayCar.GetComponentsInChildren<SpriteRenderer>();
		// The copy comes from a menu item, so its sprites move to the default sorting layer, draw
		// 10 orders higher and are flattened to z 0 so they show on the results panel.
		foreach (SpriteRenderer renderer in renderers) {
			renderer.sortingLayerID = 0;
			renderer.sortingOrder += 10;
			Vector3 pos = renderer.transform.localPosition;
			pos.z = 0;
			renderer.transform.localPosition = pos;
		}
		displayCar.name = "Car";
		displayCar.transform.parent = FinishRace.transform;
		displayCar.transform.localPosition = new Vector3(-2.65f, -5.38f, 0f);
		displayCar.transform.localScale = new Vector3(.7f, .7f, 1f);
	}
	
	/// <summary>
	/// Returns to the menu scene with light text; it leaves Car and CarReplay in place.
	/// </summary>
	public void ShowMenu() {
		FinishRace.SetActive(false);
		Menu.SetActive(true);
		Game.SetActive(false);
		Application.LoadLevel(1);  // Menu
		SetTextColor(false);
	}

	/// <summary>
	/// Adds the pickup reward to both this race's total and the wallet; the wallet is saved later
	/// by results, quit or restart.
	/// </summary>
	public void OnCoin(Coin coin) {
		CoinsThisRace += CoinsPerCoin;
		TotalCoins += CoinsPerCoin;
		PlayCoin();
	}

	/// <summary>
	/// Refuelling only moves LastFuelTime forward to now.
	/// </summary>
	public void OnFuelCan(FuelCan fuelCan) {
		LastFuelTime = Time.time;
		GetComponent<AudioSource>().PlayOneShot(FuelClip);
	}

	public void PlayClick() {
		GetComponent<AudioSource>().PlayOneShot(ClickClip);
	}

	public void PlayCoin() {
		GetComponent<AudioSource>().PlayOneShot(CoinClip);
	}
	
	public void PlayCheering() {
		GetComponent<AudioSource>().PlayOneShot(CheeringClip);
	}
	
	public void PlayCamera() {
		GetComponent<AudioSource>().PlayOneShot(CameraClip);
	}
	
	public void PlayNeck() {
		GetComponent<AudioSource>().PlayOneShot(NeckClip);
	}
	
	/// <summary>
	/// Opening options freezes time and input and mutes the engine. Restart and Quit appear only
	/// while a race is shown.
	/// </summary>
	public void ShowOptions() {
		GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "ShowOptions", string.Empty, 0);

		InputEnabled = false;
		Restart.SetActive(Game.activeInHierarchy);
		QuitRace.SetActive(Game.activeInHierarchy);
		Options.SetActive(true);
		Engine.mute = true;
		Time.timeScale = 0;
	}
	
	/// <summary>
	/// The engine stays muted when the game view is not active.
	/// </summary>
	public void HideOptions() {
		InputEnabled = true;
		Options.SetActive(false);
		Engine.mute = !Game.activeInHierarchy;
		Time.timeScale = 1;
	}
	
	/// <summary>
	/// Maps a volume from 0 to 1 onto the slider thumb's x between -3.7 and 3.7, e.g. 0.25 gives
	/// -1.85. The same value sets the effects and engine volume.
	/// </summary>
	public void SetSound(float perc) {
		float x = (perc * 7.4f) - 3.7f;
		Transform t = SoundThumb.transform;
		Vector3 pos = t.localPosition;
		pos.x = x;
		t.localPosition = pos;
		
		GetComponent<AudioSource>().volume = perc;
		Engine.volume = perc;
	}
	
	public void SetMusic(float perc) {
		float x = (perc * 7.4f) - 3.7f;
		Transform t = MusicThumb.transform;
		Vector3 pos = t.localPosition;
		pos.x = x;
		t.localPosition = pos;
		
		Music.volume = perc;
	}
	
	/// <summary>
	/// Rounds val to the nearest multiple of to through Mathf.RoundToInt, e.g. 3,600 with to =
	/// 1,000 gives 4,000.
	/// </summary>
	private int RoundToNearest(double val, int to) {
		int r = Mathf.RoundToInt((float)(val / to));
		return r * to;
	}
	
	/// <summary>
	/// Saves the wallet, then updates best records for the current mode. A distance race records
	/// any better distance. A finished timed race updates the track's best time and handles a
	/// beaten vehicle best. An unfinished timed race is only logged.
	/// </summary>
	public void ShowResults() {
		Engine.mute = true;

		SecurePlayerPrefs.SetInt("TotalCoins", TotalCoins);
		SecurePlayerPrefs.Save();
		
		GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "ShowResultsCoins", RoundToNearest(CoinsThisRace, 1000).ToString(), CoinsThisRace);
		
		if (!TimedRace) {
			GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "ShowResultsDistance", RoundToNearest(MetersThisRace, 100).ToString(), MetersThisRace);
			
			if (MetersThisRace > BestMeters) {
				BestMeters = MetersThisRace;
			}
			
			if (MetersThisRace > BestMetersThisVehicle) {
				BestMetersThisVehicle = MetersThisRace;
			}
		} else if (RaceFinished) {
			GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "ShowResultsTimeFinished", RoundToNearest(RaceTime, 10).ToString(), Mathf.RoundToInt(RaceTime));
			
			// 0 means no time yet, so any finish beats it.
			if (BestTime == 0 || BestTime > RaceTime) {
				BestTime = RaceTime;
			}

			// In a world race BestTimeThisVehicle holds the downloaded record, so beating it opens
			// the new-record screen and returns before the results panel appears. In that case the
			// local per-vehicle best and the replay are not written here.
			if (BestTimeThisVehicle == 0 || BestTimeThisVehicle > RaceTime) {
				// World Record?
				if (VsWorld) {
					GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "NewWorldRecord", CurrentLevel.ToString(), 0);
					SelectVs.SetActive(false);
					NewRecord.SetActive(true);
					ShowMenu();
					PlayCheering();
					return;
				} else {
					GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "NewSelfRecordTime", CurrentLevel.ToString(), 0);
					BestTimeThisVehicle = RaceTime;
					// The replay is stored per vehicle and track so that LoadLocalReplay can use
					// it as the next ghost.
					ReplayManager.Save(SelectVehicle.GetComponent<Scroller>().SelectedIndex, SelectTrack.GetComponent<Scroller>().SelectedIndex);
				}
			}
		} else {
			GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "ShowResultsTimeNoFinish", RoundToNearest(RaceTime, 10).ToString(), Mathf.RoundToInt(RaceTime));
		}
		
		FinishRace.SetActive(true);
	}

	/// <summary>
	/// Records any better distance, destroys the player car and the ghost, restores time, input and
	/// the menu scene, then saves the wallet.
	/// </summary>
	public void DoQuitRace() {
		GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "QuitRaceCoins", RoundToNearest(CoinsThisRace, 1000).ToString(), CoinsThisRace);
		if (!TimedRace) {
			GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "QuitRaceDistance", RoundToNearest(MetersThisRace, 100).ToString(), MetersThisRace);
			
			if (MetersThisRace > BestMeters) {
				BestMeters = MetersThisRace;
			}
			
			if (MetersThisRace > BestMetersThisVehicle) {
				BestMetersThisVehicle = MetersThisRace;
			}
		} else {
			GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "QuitRaceTime", RoundToNearest(RaceTime, 10).ToString(), Mathf.RoundToInt(RaceTime));
		}

		if (Car != null) {
			Destroy(Car.gameObject);
			Car = null;
		}
		
		if (CarReplay != null) {
			Destroy(CarReplay.gameObject);
			CarReplay = null;
		}
		
		InputEnabled = true;
		Time.timeScale = 1;
		
		FinishRace.SetActive(false);
		Options.SetActive(false);
		Engine.mute = true;
		
		Menu.SetActive(true);
		Game.SetActive(false);
		Application.LoadLevel(1);  // Menu
		SetTextColor(false);
		
		SecurePlayerPrefs.SetInt("TotalCoins", TotalCoins);
		SecurePlayerPrefs.Save();
	}

	/// <summary>
	/// Records better distances and saves the wallet as quitting does, then starts the same track
	/// again. A local timed race reloads the saved ghost, which may now be this run. Other races
	/// call StartLevel directly, and a world race keeps its current ghost.
	/// </summary>
	public void RestartRace() {
		GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "RestartRaceCoins", RoundToNearest(CoinsThisRace, 1000).ToString(), CoinsThisRace);
		if (!TimedRace) {
			GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "RestartRaceDistance", RoundToNearest(MetersThisRace, 100).ToString(), MetersThisRace);
			
			if (MetersThisRace > BestMeters) {
				BestMeters = MetersThisRace;
			}
			
			if (MetersThisRace > BestMetersThisVehicle) {
				BestMetersThisVehicle = MetersThisRace;
			}
		} else {
			GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "RestartRaceTime", RoundToNearest(RaceTime, 10).ToString(), Mathf.RoundToInt(RaceTime));
		}
	
		FinishRace.SetActive(false);
		Options.SetActive(false);
		Time.timeScale = 1;

		SecurePlayerPrefs.SetInt("TotalCoins", TotalCoins);
		SecurePlayerPrefs.Save();
		
		// LoadLocalReplay ends in AddReplayCarAndStartRace, which starts the level itself.
		if (TimedRace && !VsWorld) {
			LoadLocalReplay();
		} else {
			StartLevel(CurrentLevel);
		}
	}
	
	/// <summary>
	/// Sets the HUD text to dark or light gray; the menu paths always pass false, the light
	/// variant.
	/// </summary>
	public void SetTextColor(bool dark) {
		Color c;
		if (dark) {
			c = new Color(.2578125f, .2578125f, .2578125f);
		} else {
			c = new Color(.78125f, .78125f, .78125f);
		}
		DistanceText.color = c;
		CoinsText.color = c;
		LevelComplete.GetComponent<TextMesh>().color = c;
		BigAir.GetComponent<TextMesh>().color = c;
		BackFlip.GetComponent<TextMesh>().color = c;
		FrontFlip.GetComponent<TextMesh>().color = c;
		ErrorLoadingOpponent.GetComponent<TextMesh>().color = c;
	}

	/// <summary>
	/// Hook for the scrollers so the buttons follow a changed selection.
	/// </summary>
	public void SelectionChanged() {
		UpdateState();
	}
	
	/// <summary>
	/// Chooses which of Buy, Next and Back are visible for the active screen. On the pickers, a
	/// locked item shows Buy and an unlocked one shows Next. The last branch is the upgrades
	/// screen, where a positive unpaid price shows Buy and zero or less shows Next. A running
	/// NextBtnCoroutine overrides all of this by hiding Next and showing Working.
	/// </summary>
	private void UpdateState() {
		QuitBtn.SetActive(false);
		
		if (SelectMode.activeInHierarchy) {
			Scroller scroller = SelectModeScroller;
			SelectModeItem item = scroller.Items[scroller.SelectedIndex].GetComponent<SelectModeItem>();
			// A mode item without a SelectModeItem component counts as unlocked.
			BuyBtn.SetActive(item != null && ActiveAndNotFadingOut(item.Lock));
			NextBtn.SetActive(item == null || InactiveOrFadingOut(item.Lock));
			BackBtn.SetActive(false);
		} else if (NewRecord.activeInHierarchy) {
			BuyBtn.SetActive(false);
			NextBtn.SetActive(true);
			BackBtn.SetActive(true);
		} else if (SelectVehicle.activeInHierarchy) {
			Scroller scroller = SelectVehicle.GetComponent<Scroller>();
			SelectVehicleItem item = scroller.Items[scroller.SelectedIndex].GetComponent<SelectVehicleItem>();
			BuyBtn.SetActive(item.Lock != null && ActiveAndNotFadingOut(item.Lock));
			NextBtn.SetActive(item.Lock == null || InactiveOrFadingOut(item.Lock));
			BackBtn.SetActive(true);
		} else if (SelectTrack.activeInHierarchy) {
			Scroller scroller = SelectTrack.GetComponent<Scroller>();
			SelectTrackItem item = scroller.Items[scroller.SelectedIndex].GetComponent<SelectTrackItem>();
			BuyBtn.SetActive(item.Lock != null && ActiveAndNotFadingOut(item.Lock));
			NextBtn.SetActive(item.Lock == null || InactiveOrFadingOut(item.Lock));
			BackBtn.SetActive(true);
		} else if (SelectVs.activeInHierarchy) {
			BuyBtn.SetActive(false);
			NextBtn.SetActive(true);
			BackBtn.SetActive(true);
		} else if (BuyCoins.activeInHierarchy) {
			BuyBtn.SetActive(true);
			NextBtn.SetActive(false);
			BackBtn.SetActive(true);
		} else if (LoadingPrices.activeInHierarchy || PurchasingCoins.activeInHierarchy) {
			BuyBtn.SetActive(false);
			NextBtn.SetActive(false);
			BackBtn.SetActive(false);
		} else if (ErrorLoadingPrices.activeInHierarchy || ErrorLoadingWorldRecords.activeInHierarchy || ErrorUploadingWorldRecord.activeInHierarchy || ErrorPurchasingCoins.activeInHierarchy || Only3PerDay.activeInHierarchy) {
			BuyBtn.SetActive(false);
			NextBtn.SetActive(false);
			BackBtn.SetActive(true);
		} else {
			int price = CalcUpgradePrice();
			UpgradeCostText.text = price > 0 ? price.ToString("n0") : string.Empty;
			BuyBtn.SetActive(price > 0);
			NextBtn.SetActive(price <= 0);
			BackBtn.SetActive(true);
		}
		
		if (NextBtnCoroutine == null) {
			Working.SetActive(false);
		} else {
			NextBtn.SetActive(false);
			Working.SetActive(true);
		}
	}
	
	/// <summary>
	/// Adds UpgradeCost times 1 through each part's level, then subtracts what was already paid.
	/// Example: engine at 3 and the other parts at 0 gives 5,000×(1+2+3) = 30,000, and with 15,000
	/// already owned the price is 15,000.
	/// </summary>
	private int CalcUpgradePrice() {
		SelectUpgradesItem engine = EngineUpgrade.GetComponent<SelectUpgradesItem>();
		SelectUpgradesItem suspension = SuspensionUpgrade.GetComponent<SelectUpgradesItem>();
		SelectUpgradesItem tires = TiresUpgrade.GetComponent<SelectUpgradesItem>();
		SelectUpgradesItem gears = GearsUpgrade.GetComponent<SelectUpgradesItem>();
		
		int cost = 0;
		for (int i = 1; i <= engine.Level; i++) {
			cost += UpgradeCost * i;
		}
		for (int i = 1; i <= suspension.Level; i++) {
			cost += UpgradeCost * i;
		}
		for (int i = 1; i <= tires.Level; i++) {
			cost += UpgradeCost * i;
		}
		for (int i = 1; i <= gears.Level; i++) {
			cost += UpgradeCost * i;
		}
		
		return (cost - UpgradesOwned);
	}
	
	/// <summary>
	/// Starts at index 1, so the first mode item is never locked. Every later item with a
	/// SelectModeItem keeps its lock until its ModeUnlocked flag is stored.
	/// </summary>
	private void LoadModeInfo() {
		Scroller scroller = SelectModeScroller;
		for (int i = 1; i < scroller.Items.Length; i++) {
			SelectModeItem item = scroller.Items[i].GetComponent<SelectModeItem>();
			if (item == null)
				continue;
			item.Lock.SetActive(SecurePlayerPrefs.GetInt("ModeUnlocked" + i, 0) == 0);
		}
	}

	/// <summary>
	/// Applies the distance-mode unlock flags and clears the best-time labels, which the record
	/// loaders fill in for timed mode.
	/// </summary>
	private void LoadVehicleInfo() {
		Scroller scroller = SelectVehicle.GetComponent<Scroller>();
		for (int i = 0; i < scroller.Items.Length; i++) {
			SelectVehicleItem item = scroller.Items[i].GetComponent<SelectVehicleItem>();
			if (item.Lock != null) {
				item.Lock.SetActive(SecurePlayerPrefs.GetInt("VehicleUnlocked" + i, 0) == 0);
			}
			item.BestTimeText.text = string.Empty; // gets overwritten when loaded from web
		}
	}
	
	/// <summary>
	/// Refreshes every track item for the current mode. Timed mode uses the timed unlock keys and
	/// the overall best time. Distance mode uses the distance unlocks and the overall and
	/// per-vehicle bests, and places a small copy of the selected vehicle beside the per-vehicle
	/// trophy.
	/// </summary>
	private void LoadTrackInfo() {
		Scroller scroller = SelectTrack.GetComponent<Scroller>();
		for (int i = 0; i < scroller.Items.Length; i++) {
			SelectTrackItem item = scroller.Items[i].GetComponent<SelectTrackItem>();
			if (TimedRace) {
				if (item.Lock != null) {
					item.Lock.SetActive(SecurePlayerPrefs.GetInt("TrackUnlockedTime" + i, 0) == 0);
				}
				item.BestTime = SecurePlayerPrefs.GetFloat("BestTime" + i, 0);
				item.Trophy.SetActive(item.BestTime != 0);
				item.BestDistanceText.text = item.BestTime.ToString("n2");
				item.TrophyThisVehicle.SetActive(false);
			} else {
				if (item.Lock != null) {
					item.Lock.SetActive(SecurePlayerPrefs.GetInt("TrackUnlocked" + i, 0) == 0);
				}
				item.BestDistance = SecurePlayerPrefs.GetInt("BestDistance" + i, 0);
				item.BestDistanceThisVehicle = SecurePlayerPrefs.GetInt("BestDistance" + i + "v" + SelectVehicle.GetComponent<Scroller>().SelectedIndex, 0);
				item.Trophy.SetActive(item.BestDistance != 0);
				item.TrophyThisVehicle.SetActive(item.BestDistanceThisVehicle != 0);
				item.BestDistanceText.text = item.BestDistance.ToString("n0") + "m";
				item.BestThisVehicleText.text = item.BestDistanceThisVehicle.ToString("n0") + "m";

				// Replaces the previous vehicle copy, so only one remains after the vehicle
				// changes.
				Transform previousCar = item.TrophyThisVehicle.transform.FindChild("Car");
				if (previousCar != null)
					Destroy(previousCar.gameObject);
				
				GameObject displayCar = CreateDisplayOnlyCar(SelectVehicle.GetComponent<Scroller>().SelectedIndex);
				displayCar.name = "Car";
				displayCar.transform.parent = item.TrophyThisVehicle.transform;
				displayCar.transform.localPosition = new Vector3(-1, 0, 0);
				displayCar.transform.localScale = new Vector3(.5f, .5f, 1f);
			}
		}
	}
	
	/// <summary>
	/// Loads the selected vehicle's levels and the amount already paid; the setters push each level
	/// into its upgrade item.
	/// </summary>
	private void LoadUpgradeInfo() {
		Scroller scroller = SelectVehicle.GetComponent<Scroller>();
		UpgradesOwned = SecurePlayerPrefs.GetInt("UpgradesOwned" + scroller.SelectedIndex, 0);
		EngineLevel = SecurePlayerPrefs.GetInt("EngineLevel" + scroller.SelectedIndex, 0);
		SuspensionLevel = SecurePlayerPrefs.GetInt("SuspensionLevel" + scroller.SelectedIndex, 0);
		TireLevel = SecurePlayerPrefs.GetInt("TireLevel" + scroller.SelectedIndex, 0);
		GearLevel = SecurePlayerPrefs.GetInt("GearLevel" + scroller.SelectedIndex, 0);
	}
	
	/// <summary>
	/// The getters read the upgrade items, so outside timed mode this stores the levels the player
	/// chose.
	/// </summary>
	private void SaveUpgradeInfo() {
		Scroller scroller = SelectVehicle.GetComponent<Scroller>();
		SecurePlayerPrefs.SetInt("EngineLevel" + scroller.SelectedIndex, EngineLevel);
		SecurePlayerPrefs.SetInt("SuspensionLevel" + scroller.SelectedIndex, SuspensionLevel);
		SecurePlayerPrefs.SetInt("TireLevel" + scroller.SelectedIndex, TireLevel);
		SecurePlayerPrefs.SetInt("GearLevel" + scroller.SelectedIndex, GearLevel);
		SecurePlayerPrefs.Save();
	}

	/// <summary>
	/// Buys the locked item on the active screen or, on the coin list, starts a store purchase.
	/// When the wallet is short it opens the coin list through DoBuyCoins instead. A purchase
	/// deducts the price and stores the unlock flag and the wallet. It then adds FadeOut to the
	/// lock, which makes InactiveOrFadingOut treat the item as unlocked at once.
	/// </summary>
	public void Buy() {
		if (!BuyBtn.activeInHierarchy)
			return;
		if (SelectMode.activeInHierarchy) {
			Scroller scroller = SelectModeScroller;
			SelectModeItem item = scroller.Items[scroller.SelectedIndex].GetComponent<SelectModeItem>();
			// Does nothing for a mode that is already unlocked.
			if (item == null || InactiveOrFadingOut(item.Lock))
				return;
			if (item.Price > TotalCoins) {
				GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "ModeBuyCoins", scroller.SelectedIndex.ToString(), 0);
				DoBuyCoins();
				return;
			}
			TotalCoins -= item.Price;
			SecurePlayerPrefs.SetInt("ModeUnlocked" + scroller.SelectedIndex, 1);
			SecurePlayerPrefs.SetInt("TotalCoins", TotalCoins);
			SecurePlayerPrefs.Save();
			GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "ModeUnlocked", scroller.SelectedIndex.ToString(), 0);
			item.Lock.AddComponent<FadeOut>();
			GetComponent<AudioSource>().PlayOneShot(BuyClip);
		} else if (SelectVehicle.activeInHierarchy) {
			Scroller scroller = SelectVehicle.GetComponent<Scroller>();
			SelectVehicleItem item = scroller.Items[scroller.SelectedIndex].GetComponent<SelectVehicleItem>();
			if (item.Lock == null || InactiveOrFadingOut(item.Lock))
				return;
			if (item.Price > TotalCoins) {
				if (TimedRace) {
					GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "VehicleBuyCoinsTime", scroller.SelectedIndex.ToString(), 0);
				} else {
					GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "VehicleBuyCoinsDistance", scroller.SelectedIndex.ToString(), 0);
				}
				DoBuyCoins();
				return;
			}
			TotalCoins -= item.Price;
			if (TimedRace) {
				// Timed and distance unlocks are stored under separate keys.
				SecurePlayerPrefs.SetInt("VehicleUnlockedTime" + scroller.SelectedIndex, 1);
			} else {
				SecurePlayerPrefs.SetInt("VehicleUnlocked" + scroller.SelectedIndex, 1);
			}
			SecurePlayerPrefs.SetInt("TotalCoins", TotalCoins);
			SecurePlayerPrefs.Save();
			if (TimedRace) {
				GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "VehicleUnlockedTime", scroller.SelectedIndex.ToString(), 0);
			} else {
				GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "VehicleUnlockedDistance", scroller.SelectedIndex.ToString(), 0);
			}
			item.Lock.AddComponent<FadeOut>();
			GetComponent<AudioSource>().PlayOneShot(BuyClip);
		} else if (SelectTrack.activeInHierarchy) {
			Scroller scroller = SelectTrack.GetComponent<Scroller>();
			SelectTrackItem item = scroller.Items[scroller.SelectedIndex].GetComponent<SelectTrackItem>();
			if (item.Lock == null || InactiveOrFadingOut(item.Lock))
				return;
			if (item.Price > TotalCoins) {
				if (TimedRace) {
					GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "TrackBuyCoinsTime", scroller.SelectedIndex.ToString(), 0);
				} else {
					GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "TrackBuyCoinsDistance", scroller.SelectedIndex.ToString(), 0);
				}
				DoBuyCoins();
				return;
			}
			TotalCoins -= item.Price;
			if (TimedRace) {
				SecurePlayerPrefs.SetInt("TrackUnlockedTime" + scroller.SelectedIndex, 1);
			} else {
				SecurePlayerPrefs.SetInt("TrackUnlocked" + scroller.SelectedIndex, 1);
			}
			SecurePlayerPrefs.SetInt("TotalCoins", TotalCoins);
			SecurePlayerPrefs.Save();
			if (TimedRace) {
				GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "TrackUnlockedTime", scroller.SelectedIndex.ToString(), 0);
			} else {
				GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "TrackUnlockedDistance", scroller.SelectedIndex.ToString(), 0);
			}
			item.Lock.AddComponent<FadeOut>();
			GetComponent<AudioSource>().PlayOneShot(BuyClip);
		} else if (SelectUpgrades.activeInHierarchy) {
			// All raised levels are paid as one sum. The sum is added to UpgradesOwned, so
			// CalcUpgradePrice drops to 0 and Next appears.
			int cost = CalcUpgradePrice();
			Scroller scroller = SelectVehicle.GetComponent<Scroller>();
			if (cost > TotalCoins) {
				GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "UpgradeVehicleBuyCoins", scroller.SelectedIndex.ToString(), cost);
				DoBuyCoins();
				return;
			}
			TotalCoins -= cost;
			UpgradesOwned += cost;
			SecurePlayerPrefs.SetInt("UpgradesOwned" + scroller.SelectedIndex, UpgradesOwned);
			SecurePlayerPrefs.SetInt("TotalCoins", TotalCoins);
			SaveUpgradeInfo();
			GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "UpgradedVehicle", scroller.SelectedIndex.ToString(), UpgradesOwned);
			GetComponent<AudioSource>().PlayOneShot(BuyClip);
		} else if (BuyCoins.activeInHierarchy) {
			Scroller scroller = BuyCoins.GetComponent<Scroller>();
			BuyCoinsItem item = scroller.Items[scroller.SelectedIndex].GetComponent<BuyCoinsItem>();
			BuyCoins.SetActive(false);
			string key = CoinAmountToProductKey(item.Amount);
			GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "BuyCoinsClicked", key, item.Amount);
			// Clears the purchase flags and shows the waiting screen before the native purchase
			// call, so Update waits for the new callback. The key gets the "_1" suffix that the
			// store product ids carry.
			using (AndroidJavaClass c = new AndroidJavaClass("com.MelreRen.HillRacing.MainActivity")) {
				using (AndroidJavaObject mContext = c.GetStatic<AndroidJavaObject>("mContext")) {
					PurchaseCompleted = false;
					PurchaseCanceled = false;
					PurchasingCoins.SetActive(true);
					mContext.Call("purchase", key + "_1");
				}
			}
		}
		
		UpdateState();
	}
	
	/// <summary>
	/// Screen to return to after the coin screens; DoBuyCoins sets it.
	/// </summary>
	private GameObject AfterBuyCoins = null;
		
	/// <summary>
	/// Remembers the current screen, hides it and asks the native side for product prices. When
	/// none of the listed screens is active, the upgrades screen is assumed. The price list is
	/// cleared first so the SetCoinPrice callbacks fill it again. Update opens the coin list once
	/// CoinPricesLoaded arrives.
	/// </summary>
	private void DoBuyCoins() {
		if (SelectMode.activeInHierarchy) {
			AfterBuyCoins = SelectMode;
		} else if (SelectVehicle.activeInHierarchy) {
			AfterBuyCoins = SelectVehicle;
		} else if (SelectTrack.activeInHierarchy) {
			AfterBuyCoins = SelectTrack;
		} else if (SelectVs.activeInHierarchy) {
			AfterBuyCoins = SelectVs;
		} else if (NewRecord.activeInHierarchy) {
			AfterBuyCoins = NewRecord;
		} else {
			AfterBuyCoins = SelectUpgrades;
		}
		AfterBuyCoins.SetActive(false);
		LoadingPrices.SetActive(true);
		
		DoneLoadingPrices = false;
		CoinPrices.Clear();
		using (AndroidJavaClass c = new AndroidJavaClass("com.MelreRen.HillRacing.MainActivity")) {
			using (AndroidJavaObject mContext = c.GetStatic<AndroidJavaObject>("mContext")) {
				mContext.Call("getProducts");
			}
		}
		UpdateState();
	}
	
	/// <summary>
	/// A lock counts as open if it is hidden or already fading out after a purchase.
	/// </summary>
	private bool InactiveOrFadingOut(GameObject go) {
		if (!go.activeInHierarchy)
			return true;
		if (go.GetComponent<FadeOut>() != null)
			return true;
		return false;
	}
	
	private bool ActiveAndNotFadingOut(GameObject go) {
		return !InactiveOrFadingOut(go);
	}
	
	/// <summary>
	/// Marks every coin pack unavailable, then enables each pack whose "coins_&lt;amount&gt;" key
	/// came back from the store, showing its price text.
	/// </summary>
	private void UpdateCoinPriceDisplay() {
		Scroller scroller = BuyCoins.GetComponent<Scroller>();
		foreach (Transform t in scroller.Items) {
			BuyCoinsItem item = t.GetComponent<BuyCoinsItem>();
			item.PriceText.text = "Not Currently\nAvailable";
			item.Sale.SetActive(IsCoinSale);
			item.Available = false;
			foreach (CoinPrice cp in CoinPrices) {
				if (CoinAmountToProductKey(item.Amount) == cp.Key) {
					item.PriceText.text = cp.Price;
					item.Available = true;
					break;
				}
			}
		}
	}

//	The string parameter is newline delimited with:
//		productId, localizedPrice
	public void SetCoinPrice(string keyAndPrice) {
		// Expects at least two lines, the product id first and the price second.
		string[] kp = keyAndPrice.Split('\n');
		SetCoinPrice(kp[0], kp[1]);
	}
	
	/// <summary>
	/// Lowercases the id and drops the "_1" suffix, e.g. "Coins_500_1" becomes "coins_500", which
	/// matches CoinAmountToProductKey. Ids without the suffix are ignored. Duplicates are appended,
	/// and UpdateCoinPriceDisplay uses the first match.
	/// </summary>
	public void SetCoinPrice(string key, string price) {
		// Product keys come through as coins_<#>_1, so strip off the _1
		key = key.ToLower();
		if (!key.EndsWith("_1"))
			return;
		key = key.Substring(0, key.Length - 2);
		
		CoinPrice cp = new CoinPrice();
		cp.Key = key;
		cp.Price = price;
		
		CoinPrices.Add(cp);
	}
	
	/// <summary>
	/// An empty error string counts as success; Update then leaves the loading screen.
	/// </summary>
	public void CoinPricesLoaded(string err) {
		if (err == string.Empty) {
			err = null;
		}
		LoadingPricesError = err;
		DoneLoadingPrices = true;
	}
	
	private string CoinAmountToProductKey(int amount) {
		return "coins_" + amount.ToString();
	}
	
	/// <summary>
	/// Reads the number after the first underscore, e.g. "coins_500_1" gives 500, or 1,000 during a
	/// coin sale. A key without an underscore gives 0, and int.Parse throws on a part that is not a
	/// number.
	/// </summary>
	private int ProductKeyToCoinAmount(string key) {
		string[] parts = key.Split('_');
		if (parts.Length < 2)
			return 0;
		string amt = parts[1];
		int coins = int.Parse(amt);
		
		if (IsCoinSale)
			coins = coins * 2;
		
		return coins;
	}
	
	/// <summary>
	/// Failure and success both go through PurchaseComplete; a failure passes an empty key along
	/// with the error.
	/// </summary>
	public void PurchaseFailed(string err) {
		PurchaseComplete(string.Empty, err);
	}
	
	public void PurchaseSuccess(string key) {
		PurchaseComplete(key, null);
	}
	
	/// <summary>
	/// A cancel is reported as completed without an error, so Update checks PurchaseCanceled to
	/// return to the coin list without crediting coins.
	/// </summary>
	public void PurchaseWasCancelled() {
		PurchasedKey = string.Empty;
		PurchaseError = null;
		PurchaseCanceled = true;
		PurchaseCompleted = true;
	}
	
	public void PurchaseComplete(string key, string err) {
		PurchasedKey = key;
		PurchaseError = err;
		PurchaseCompleted = true;
	}
	
	/// <summary>
	/// Restored purchases are credited and saved at once, without going through Update.
	/// </summary>
	public void PurchaseRestored(string key) {
		TotalCoins += ProductKeyToCoinAmount(key);
		SecurePlayerPrefs.SetInt("TotalCoins", TotalCoins);
		SecurePlayerPrefs.Save();
		GetComponent<AudioSource>().PlayOneShot(BuyClip);
	}
	
	IEnumerator FakeGetCoinPrices() {
		yield return new WaitForSeconds(1.0f);
		
		SetCoinPrice("coins-200000-1", "$0.99");
		SetCoinPrice("coins-500000-1", "$1.99");
		SetCoinPrice("coins-750000-1", "$2.99");
		SetCoinPrice("coins-1200000-1", "$3.99");
		CoinPricesLoaded(null);
	}
	
	IEnumerator FakePurchase(string key) {
		yield return new WaitForSeconds(1.0f);
		
		PurchaseComplete(key, null);
	}

	/// <summary>
	/// Written by CoinPricesLoaded and read by Update.
	/// </summary>
	private bool DoneLoadingPrices = false;
	private string LoadingPricesError = null;

	/// <summary>
	/// Fetches the world records for the selected track as a comma-separated list of pairs, a time
	/// then the holder text, one pair per vehicle in scroller order. A time of 0 shows "No Record
	/// Yet". For example "12.5,ABC,0,x" gives vehicle 0 "12.50 ABC" and vehicle 1 no record. A
	/// parse error or a short list lands in the catch and shows the error screen. NextBtnCoroutine
	/// is cleared at the end either way.
	/// </summary>
	IEnumerator LoadWorldRecords() {
		WWW www = new WWW("http://hrc.example/hrc.php?track=" + SelectTrack.GetComponent<Scroller>().SelectedIndex);
		yield return www;
		try {
			string[] info = www.text.Split(','); 
			Scroller scroller = SelectVehicle.GetComponent<Scroller>();
			for (int i = 0; i < scroller.Items.Length; i++) {
				SelectVehicleItem item = scroller.Items[i].GetComponent<SelectVehicleItem>();
				if (item.Lock)
					item.Lock.SetActive(SecurePlayerPrefs.GetInt("VehicleUnlockedTime" + i, 0) == 0);
				// Parsed with the invariant culture, so a dot decimal reads correctly under any
				// device locale.
				item.BestTime = float.Parse(info[i*2], CultureInfo.InvariantCulture);
				if (item.BestTime == 0) {
					item.BestTimeText.text = "No Record Yet";
				} else {
					item.BestTimeText.text = item.BestTime.ToString("n2") + " " + info[i*2 + 1];
				}
			}
			SelectVs.SetActive(false);
			SelectVehicle.SetActive(true);
		} catch {
			SelectVs.SetActive(false);
			ErrorLoadingWorldRecords.SetActive(true);
		}
		NextBtnCoroutine = null;
		UpdateState();
	}

	/// <summary>
	/// Local counterpart that reads each vehicle's best time on this track from SecurePlayerPrefs,
	/// then opens the vehicle screen.
	/// </summary>
	void LoadLocalRecords() {
		Scroller scroller = SelectVehicle.GetComponent<Scroller>();
		for (int i = 0; i < scroller.Items.Length; i++) {
			SelectVehicleItem item = scroller.Items[i].GetComponent<SelectVehicleItem>();
			if (item.Lock)
				item.Lock.SetActive(SecurePlayerPrefs.GetInt("VehicleUnlockedTime" + i, 0) == 0);
			item.BestTime = SecurePlayerPrefs.GetFloat("BestTime" + SelectTrack.GetComponent<Scroller>().SelectedIndex + "v" + i, 0);
			if (item.BestTime == 0) {
				item.BestTimeText.text = "No Record Yet";
			} else {
				item.BestTimeText.text = item.BestTime.ToString("n2");
			}
		}
		SelectVs.SetActive(false);
		SelectVehicle.SetActive(true);
		UpdateState();
	}
	
	/// <summary>
	/// Clones the vehicle's menu item and removes its Name child, which must exist, plus the Lock
	/// and BestTime children when present.
	/// </summary>
	GameObject CreateDisplayOnlyCar(int vehicleIndex) {
		GameObject car = Instantiate(SelectVehicle.GetComponent<Scroller>().Items[vehicleIndex].gameObject) as GameObject;
		Destroy(car.transform.FindChild("Name").gameObject);
		Transform t = car.transform.FindChild("Lock");
		if (t)
			Destroy(t.gameObject);
		t = car.transform.FindChild("BestTime");
		if (t)
			Destroy(t.gameObject);
		return car;
	}
	
	/// <summary>
	/// Downloads the ghost for this track and vehicle, named "&lt;track&gt;v&lt;vehicle&gt;.dat",
	/// only when a world record exists. A failed read leaves the stream null, and the race then
	/// starts without a ghost. It waits one more frame before clearing NextBtnCoroutine and
	/// starting the race.
	/// </summary>
	IEnumerator LoadWorldReplay() {
		MemoryStream ms = null;
		if (BestTimeThisVehicle != 0) {
			WWW www = new WWW("http://hrc.example/hrcr/" + SelectTrack.GetComponent<Scroller>().SelectedIndex + "v" + SelectVehicle.GetComponent<Scroller>().SelectedIndex + ".dat");
			yield return www;
			try {
				ms = new MemoryStream(www.bytes);
			} catch {
				ms = null;
			}
		}
		yield return null;
		NextBtnCoroutine = null;
		AddReplayCarAndStartRace(ms);
	}
	
	/// <summary>
	/// Loads this device's saved replay when a local best exists; any failure starts the race
	/// without a ghost.
	/// </summary>
	void LoadLocalReplay() {
		MemoryStream ms = null;
		if (BestTimeThisVehicle != 0) {
			try {
				ms = ReplayManager.Load(SelectTrack.GetComponent<Scroller>().SelectedIndex, SelectVehicle.GetComponent<Scroller>().SelectedIndex);
			} catch {
				ms = null;
			}
		}
		AddReplayCarAndStartRace(ms);
	}
	
	/// <summary>
	/// Builds the ghost from a fresh copy of the selected car and renames its wheels Wheel1, Wheel2
	/// and so on. Every component except sprites, transforms, Rigidbody2D and the CarReplay is
	/// destroyed, and the rigid bodies go in a second pass. Sprites are drawn at 30% opacity, and
	/// an Animation component receives the replay clip. If building the clip throws, the ghost is
	/// destroyed, and the race starts either way.
	/// </summary>
	void AddReplayCarAndStartRace(MemoryStream ms) {
		if (CarReplay != null) {
			Destroy(CarReplay.gameObject);
			CarReplay = null;
		}
		if (ms != null) {
			Car c = (Car)Instantiate(Cars[SelectVehicle.GetComponent<Scroller>().SelectedIndex]);
			c.name = "CarReplay";
			CarReplay = c.gameObject.AddComponent<CarReplay>();
			CarReplay.HeadTransform = c.HeadTransform;
			CarReplay.Wheels = c.Wheels;
			for (int i = 0; i < CarReplay.Wheels.Length; i++) {
				Transform w = CarReplay.Wheels[i];
				w.name = "Wheel" + (i + 1);
			}
			// The true argument includes inactive children.
			Component[] components = CarReplay.GetComponentsInChildren<Component>(true);
			foreach (Component element in components) {
				if (element is SpriteRenderer || element is CarReplay || element is Transform || element is Rigidbody2D)
					continue;
				Destroy(element);
			}
			components = CarReplay.GetComponentsInChildren<Rigidbody2D>(true);
			foreach (Component element in components) {
				Destroy(element);
			}
			SpriteRenderer[] renderers = CarReplay.GetComponentsInChildren<SpriteRenderer>(true);
			foreach (SpriteRenderer renderer in renderers) {
				renderer.color = new Color(1f, 1f, 1f, .3f);
			}
			Animation anim = CarReplay.gameObject.AddComponent<Animation>();
			anim.playAutomatically = false;
			// animatePhysics makes the clip advance with the physics step.
			anim.animatePhysics = true;
			
			try {
				ReplayManager.AddReplayClip(CarReplay, ms);
				DontDestroyOnLoad(CarReplay);
			} catch {
				if (CarReplay != null) {
					Destroy(CarReplay.gameObject);
					CarReplay = null;
				}
			}
		}
		// Leaves the opponent screen active as the menu screen to return to after the race.
		SelectVehicle.SetActive(false);
		SelectVs.SetActive(true);
		StartLevel(SelectTrack.GetComponent<Scroller>().SelectedIndex + 1);
		UpdateState();
	}

	/// <summary>
	/// Serialises the recorded replay and posts it as the request body. The query carries track,
	/// vehicle, the time in invariant culture and the initials. Only an empty error with the reply
	/// text exactly "OK" counts as success, which returns to the opponent screen. Otherwise the
	/// upload error screen appears, and its Back leads to the new-record screen for another try.
	/// </summary>
	IEnumerator UploadWorldRecord() {
		MemoryStream ms = new MemoryStream();
		BinaryWriter bw = new BinaryWriter(ms);
		ReplayManager.SaveToStream(bw);
		
		WWW www = new WWW("http://hrc.example/hrc.php?track=" + SelectTrack.GetComponent<Scroller>().SelectedIndex + "&vehicle=" + SelectVehicle.GetComponent<Scroller>().SelectedIndex + "&time=" + RaceTime.ToString(CultureInfo.InvariantCulture) + "&initials=" + Initials, ms.ToArray()); 
		yield return www;
		bool failed;
		try {
			failed = (www.error != null && www.error.Length > 0) || www.text != "OK";
		} catch {
			failed = true;
		}
		NewRecord.SetActive(false);
		if (failed) {
			ErrorUploadingWorldRecord.SetActive(true);
		} else {
			SelectVs.SetActive(true);
		}
		NextBtnCoroutine = null;
		UpdateState();
	}
	
	/// <summary>
	/// Logs the click, then opens the external page through Application.OpenURL.
	/// </summary>
	public void Facebook() {
		GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "facebook", string.Empty, 0);
		Application.OpenURL("http://social.example/hillracing");
	}

	/// <summary>
	/// Ignored during a race; otherwise opens the coin shop the same way a coin shortfall does.
	/// </summary>
	public void OnCoinSale() {
		if (Game.activeInHierarchy)
			return;
		GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "coinsale", string.Empty, 0);
		DoBuyCoins();
	}
	
	/// <summary>
	/// Turns ads on, saves the choice and swaps the toggles. The bottom banner is created and
	/// requested on the first call and shown again on later calls. Rewards double through the
	/// CoinsPer properties.
	/// </summary>
	public void OnEnableAds() {
		GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "enableads", string.Empty, 0);
		AdsEnabled = true;
		PlayerPrefs.SetInt("AdsEnabled", 1);
		EnableAds.SetActive(!AdsEnabled);
		DisableAds.SetActive(AdsEnabled);
		
		if (TheBannerView == null) {
			TheBannerView = new GoogleMobileAds.Api.BannerView("ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX", GoogleMobileAds.Api.AdSize.Banner, GoogleMobileAds.Api.AdPosition.Bottom);
			GoogleMobileAds.Api.AdRequest request = new GoogleMobileAds.Api.AdRequest.Builder().Build();
			TheBannerView.LoadAd(request);
		}
		TheBannerView.Show();
	}
	
	/// <summary>
	/// Hides the banner without destroying it, so a later OnEnableAds reuses it.
	/// </summary>
	public void OnDisableAds() {
		GoogleAnalyticsHelper.LogEvent("HillRacing", GACategory, "disableads", string.Empty, 0);
		AdsEnabled = false;
		PlayerPrefs.SetInt("AdsEnabled", 0);
		EnableAds.SetActive(!AdsEnabled);
		DisableAds.SetActive(AdsEnabled);
		if (TheBannerView != null)
			TheBannerView.Hide();
	}
	
	/// <summary>
	/// Set when Next starts a network coroutine, and cleared when the coroutine ends or Back stops
	/// it.
	/// </summary>
	public static Coroutine NextBtnCoroutine = null;
	private GoogleMobileAds.Api.BannerView TheBannerView = null;
	
	/// <summary>
	/// Written by the purchase callbacks and read by Update.
	/// </summary>
	private bool PurchaseCompleted = false;
	private string PurchaseError = null;
	private string PurchasedKey;
	private bool PurchaseCanceled = false;
	
	/// <summary>
	/// One store product: its key without the "_1" suffix and its localized price text.
	/// </summary>
	private class CoinPrice {
		public string Key;
		public string Price;
	}
	private List<CoinPrice> CoinPrices = new List<CoinPrice>();
	/// <summary>
	/// While true, Update keeps time stopped and the pause screen up.
	/// </summary>
	public static bool ForcePause = false;
	/// <summary>
	/// Set by CheckCoinSale; it doubles purchased coins and shows the sale badges.
	/// </summary>
	public static bool IsCoinSale = false;
}

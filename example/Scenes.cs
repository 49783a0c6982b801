// The host's part of what Unity's player would load from the build: the game's scenes, put together
// as objects and wired as the editor would have saved them. Art is left blank.
using System;
using UnityEngine;

/// <summary>
/// Builds the game's scenes as object trees when Player loads them. Register ties scene numbers to
/// builder delegates: BuildMain makes the menu, the HUD, the Options, FinishRace and Pause screens
/// and the car prefabs, and BuildTrack lays out one track. The small helpers create objects at
/// local positions and add colliders and text, and Scroll lays items out in a row or column and
/// configures a Scroller. The menu, HUD and option pieces are handed to fields of the Shared
/// component. The public arrays are index-aligned: Vehicles[i] goes with VehiclePrices[i], and
/// Tracks[i] with TrackPrices[i] and scene i + 2.
/// </summary>
public static class Scenes
{
	public static readonly string[] Vehicles = { "Jeep", "Truck", "Buggy" };
	/// <summary>
	/// Item i's price; index 0 is 0 and gets no Lock, so the first vehicle is free.
	/// </summary>
	public static readonly int[] VehiclePrices = { 0, 20000, 50000 };
	/// <summary>
	/// The order sets the scene numbers: Countryside is scene 2 and Desert scene 3. Index 1 also
	/// gets dark text, sand-coloured ground and its dead zone at x 700.
	/// </summary>
	public static readonly string[] Tracks = { "Countryside", "Desert" };
	public static readonly int[] TrackPrices = { 0, 10000 };
	public const int TimeModePrice = 5000;
	/// <summary>
	/// Each amount also names its store item, for example "Coins200000".
	/// </summary>
	public static readonly int[] CoinPacks = { 200000, 500000, 750000, 1200000 };
	/// <summary>
	/// World units between neighbouring scroller items. With the three vehicles, MinScroll becomes
	/// -(3 - 1) * 6 = -12.
	/// </summary>
	const float Spacing = 6f;

	/// <summary>Scene 0 is the main scene, 1 the menu background, then one scene per track.</summary>
	public static void Register()
	{
		Player.AddScene(0, "Main", BuildMain);
		// The empty builder means loading scene 1 adds no objects.
		Player.AddScene(1, "Menu", () => { });
		for (int i = 0; i < Tracks.Length; i++)
		{
			// The copy gives each lambda its own index. Capturing i itself would give every track
			// builder the loop's final value, 2.
			int track = i;
			Player.AddScene(i + 2, Tracks[i], () => BuildTrack(track));
		}
	}

	/// <summary>
	/// SetParent keeps local values, so x and y are relative to the parent, or world coordinates
	/// when parent is null. Children made later under an inactive object are inactive in the
	/// hierarchy.
	/// </summary>
	static GameObject Make(string name, Transform parent, float x = 0, float y = 0, bool active = true)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = new Vector3(x, y);
		go.SetActive(active);
		return go;
	}

	static T Add<T>(string name, Transform parent, float x = 0, float y = 0, bool active = true) where T : Component
	{
		return Make(name, parent, x, y, active).AddComponent<T>();
	}

	/// <summary>
	/// The text is empty by default, and Host.Show skips empty texts, so labels filled in later
	/// stay out of its listing until they are set.
	/// </summary>
	static TextMesh Text(string name, Transform parent, float x, float y, string text = "", bool active = true)
	{
		TextMesh t = Add<TextMesh>(name, parent, x, y, active);
		t.text = text;
		return t;
	}

	/// <summary>
	/// offsetX moves the collider off the object's origin. The upgrade bars use width 7.5 with
	/// offset 3.75, so their collider runs from the origin to +7.5.
	/// </summary>
	static BoxCollider2D Box(GameObject go, float width, float height, float offsetX = 0, bool trigger = false)
	{
		BoxCollider2D box = go.AddComponent<BoxCollider2D>();
		box.size = new Vector2(width, height);
		box.offset = new Vector2(offsetX, 0);
		box.isTrigger = trigger;
		return box;
	}

	/// <summary>
	/// The 2 by 1 collider is what Host.Press aims at, and it makes Host.Find prefer the button
	/// over other objects of the same name.
	/// </summary>
	static GameObject Button(string name, Transform parent, float x, float y, bool active = true)
	{
		GameObject go = Make(name, parent, x, y, active);
		go.AddComponent<SpriteRenderer>();
		Box(go, 2, 1);
		return go;
	}

	static GameObject Lock(Transform item, int price)
	{
		GameObject go = Make("Lock", item);
		go.AddComponent<SpriteRenderer>();
		// Formatted with the current culture's grouping: 20000 becomes "20,000" under English
		// settings.
		Text("Price", go.transform, 0, -1, price.ToString("n0"));
		return go;
	}

	/// <summary>Item i stands at +i spacing along the direction, so SelectedIndex reaches each one.</summary>
	static Scroller Scroll(GameObject go, Scroller.Directions direction, Transform[] items, float spacing, Collider2D target, Camera camera)
	{
		for (int i = 0; i < items.Length; i++)
			items[i].localPosition = direction == Scroller.Directions.Horizontal ? new Vector3(i * spacing, 0) : new Vector3(0, i * spacing);
		Scroller s = go.AddComponent<Scroller>();
		s.Direction = direction;
		s.Items = items;
		// With items at 0, spacing, 2 * spacing and so on, a scroll of -k * spacing brings item k
		// to the origin, so MinScroll is where the last item arrives.
		s.MinScroll = -(items.Length - 1) * spacing;
		s.MaxScroll = 0;
		s.Target = target;
		s.TheCamera = camera;
		return s;
	}

	/// <summary>
	/// Items are created in the order of names. That order becomes the Scroller's Items order and
	/// the index passed to fill.
	/// </summary>
	static Transform[] Items(Transform parent, string[] names, Action<Transform, int> fill)
	{
		Transform[] items = new Transform[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			items[i] = Make(names[i], parent).transform;
			fill(items[i], i);
		}
		return items;
	}

	static void BuildMain()
	{
		GameObject sharedObject = Make("Shared", null);
		Shared shared = sharedObject.AddComponent<Shared>();
		sharedObject.AddComponent<AudioSource>();
		shared.ReplayManager = sharedObject.AddComponent<ReplayManager>();
		sharedObject.AddComponent<GoogleAnalyticsHelper>();
		shared.Music = Add<AudioSource>("MusicAudio", null);
		shared.Engine = Add<AudioSource>("EngineAudio", null);
		shared.FuelClip = new AudioClip("Fuel");
		shared.CoinClip = new AudioClip("Coin");
		shared.ClickClip = new AudioClip("Click");
		shared.CheeringClip = new AudioClip("Cheering");
		shared.CameraClip = new AudioClip("Camera");
		shared.NeckClip = new AudioClip("Neck");
		shared.BuyClip = new AudioClip("Buy");
		shared.UIFont = new Font();

		// The camera that shows the menu and the HUD, far above the tracks so that nothing there touches them.
		GameObject ui = Make("UICamera", null, 0, 500);
		Camera uiCamera = ui.AddComponent<Camera>();
		// The half-height of the view is 8 units, so the buttons at y 6 and -6 are in view.
		uiCamera.orthographicSize = 8;
		shared.UICamera = ui;
		Transform menu = Make("Menu", ui.transform).transform;
		shared.Menu = menu.gameObject;
		// All horizontal menu scrollers use this one 28 by 8 area as their Target.
		Collider2D scrollArea = Box(Make("ScrollArea", menu), 28, 8);

		GameObject mode = Make("SelectMode", menu);
		shared.SelectMode = mode;
		shared.SelectModeScroller = Scroll(mode, Scroller.Directions.Horizontal, Items(mode.transform, new[] { "Distance", "Time" }, (t, i) =>
		{
			Text("Label", t, 0, 2, t.name);
			// Distance, item 0, gets only its label. Only Time carries a SelectModeItem and a
			// Lock.
			if (i == 0)
				return;
			SelectModeItem item = t.gameObject.AddComponent<SelectModeItem>();
			item.Price = TimeModePrice;
			item.Lock = Lock(t, item.Price);
		}), Spacing, scrollArea, uiCamera);

		// This panel and those after it start inactive, so SelectMode is the only selection panel
		// shown at first.
		GameObject vehicle = Make("SelectVehicle", menu, 0, 0, false);
		shared.SelectVehicle = vehicle;
		Scroll(vehicle, Scroller.Directions.Horizontal, Items(vehicle.transform, Vehicles, (t, i) =>
		{
			t.gameObject.AddComponent<SpriteRenderer>();
			SelectVehicleItem item = t.gameObject.AddComponent<SelectVehicleItem>();
			item.Name = Text("Name", t, 0, 2, t.name);
			item.BestTimeText = Text("BestTime", t, 0, -2);
			item.Price = VehiclePrices[i];
			if (i > 0)
				item.Lock = Lock(t, item.Price);
		}), Spacing, scrollArea, uiCamera);

		GameObject track = Make("SelectTrack", menu, 0, 0, false);
		shared.SelectTrack = track;
		Scroll(track, Scroller.Directions.Horizontal, Items(track.transform, Tracks, (t, i) =>
		{
			Text("Name", t, 0, 2, t.name);
			SelectTrackItem item = t.gameObject.AddComponent<SelectTrackItem>();
			item.Trophy = Make("Trophy", t, -1, -2);
			// The best text is a child of Trophy, so hiding the trophy hides the text too.
			item.BestDistanceText = Text("Best", item.Trophy.transform, 0, 0);
			item.TrophyThisVehicle = Make("TrophyThisVehicle", t, 1, -2);
			item.BestThisVehicleText = Text("BestThisVehicle", item.TrophyThisVehicle.transform, 0, 0);
			item.Price = TrackPrices[i];
			if (i > 0)
				item.Lock = Lock(t, item.Price);
		}), Spacing, scrollArea, uiCamera);

		// Each bar is 7.5 units long from its origin, as InputManager reads it.
		Transform upgrades = Make("SelectUpgrades", menu, 0, 0, false).transform;
		shared.SelectUpgrades = upgrades.gameObject;
		GameObject[] bars = new GameObject[4];
		string[] barNames = { "Engine", "Suspension", "Tires", "Gears" };
		for (int i = 0; i < 4; i++)
		{
			// Bars stand at x -4, one under another at y 3, 1, -1 and -3.
			bars[i] = Make(barNames[i], upgrades, -4, 3 - 2 * i);
			Box(bars[i], 7.5f, 1, 3.75f);
			SelectUpgradesItem item = bars[i].AddComponent<SelectUpgradesItem>();
			item.Thumb = Make("Thumb", bars[i].transform).transform;
			item.LevelText = Text("LevelText", bars[i].transform, 9, 0);
			item.SetLevel(0);
		}
		shared.EngineUpgrade = bars[0];
		shared.SuspensionUpgrade = bars[1];
		shared.TiresUpgrade = bars[2];
		shared.GearsUpgrade = bars[3];
		shared.UpgradeCostText = Text("UpgradeCostText", upgrades, 8, -5);

		GameObject vs = Make("SelectVs", menu, 0, 0, false);
		shared.SelectVs = vs;
		Scroll(vs, Scroller.Directions.Horizontal, Items(vs.transform, new[] { "Local", "World" }, (t, i) => Text("Label", t, 0, 2, t.name)), Spacing, scrollArea, uiCamera);

		Transform record = Make("NewRecord", menu, 0, 0, false).transform;
		shared.NewRecord = record.gameObject;
		Text("Title", record, 0, 5, "New World Record!");
		Scroller[] initials = new Scroller[3];
		for (int i = 0; i < 3; i++)
		{
			// Each letter column has its own 2 by 8 area, made as a sibling at the column's
			// position. The columns stand at x -3, 0 and 3.
			Collider2D area = Box(Make("Initial" + (i + 1) + "Area", record, (i - 1) * 3, 0), 2, 8);
			GameObject column = Make("Initial" + (i + 1), record, (i - 1) * 3, 0);
			string[] letters = new string[26];
			for (int c = 0; c < 26; c++)
				letters[c] = ((char)('A' + c)).ToString();
			// Spacing 2 over 26 letters gives a MinScroll of -50, where Z reaches the origin.
			initials[i] = Scroll(column, Scroller.Directions.Vertical, Items(column.transform, letters, (t, c) => Text("Letter", t, 0, 0, t.name)), 2, area, uiCamera);
		}
		shared.Initial1 = initials[0];
		shared.Initial2 = initials[1];
		shared.Initial3 = initials[2];

		GameObject buyCoins = Make("BuyCoins", menu, 0, 0, false);
		shared.BuyCoins = buyCoins;
		Scroll(buyCoins, Scroller.Directions.Horizontal, Items(buyCoins.transform, Array.ConvertAll(CoinPacks, a => "Coins" + a), (t, i) =>
		{
			BuyCoinsItem item = t.gameObject.AddComponent<BuyCoinsItem>();
			item.Amount = CoinPacks[i];
			Text("Amount", t, 0, 2, item.Amount.ToString("n0"));
			item.PriceText = Text("PriceText", t, 0, -2);
			// The sale badge starts hidden.
			item.Sale = Make("Sale", t, 2, 2, false);
			Text("Label", item.Sale.transform, 0, 0, "x2 Sale!");
		}), Spacing, scrollArea, uiCamera);

		// These messages start inactive. Their names are in Host's panel list, so Show reports
		// each one while it is active.
		shared.LoadingPrices = Text("LoadingPrices", menu, 0, 0, "Loading prices...", false).gameObject;
		shared.ErrorLoadingPrices = Text("ErrorLoadingPrices", menu, 0, 0, "Prices could not be loaded", false).gameObject;
		shared.ErrorLoadingWorldRecords = Text("ErrorLoadingWorldRecords", menu, 0, 0, "World records could not be loaded", false).gameObject;
		shared.ErrorUploadingWorldRecord = Text("ErrorUploadingWorldRecord", menu, 0, 0, "The record could not be uploaded", false).gameObject;
		shared.PurchasingCoins = Text("PurchasingCoins", menu, 0, 0, "Purchasing...", false).gameObject;
		shared.ErrorPurchasingCoins = Text("ErrorPurchasingCoins", menu, 0, 0, "The purchase failed", false).gameObject;
		shared.Only3PerDay = Text("Only3PerDay", menu, 0, 0, "Only 3 per day", false).gameObject;
		shared.Working = Text("Working", menu, 0, -5, "Working...", false).gameObject;

		// Host.Show reports Next, Back and Buy only when their parent is named Menu.
		shared.NextBtn = Button("Next", menu, 12, -6);
		shared.BackBtn = Button("Back", menu, -12, -6);
		shared.BuyBtn = Button("Buy", menu, 8, -6);
		// This Options button has a collider. Host.Show leaves Options objects with colliders out
		// of its screen line, so only the panel counts there.
		Button("Options", menu, -12, 6);
		Button("Facebook", menu, -9, 6);
		shared.CoinSale = Button("CoinSale", menu, 0, 6, false);
		shared.EnableAds = Button("EnableAds", menu, 9, 6);
		// DisableAds sits on EnableAds' spot but starts hidden.
		shared.DisableAds = Button("DisableAds", menu, 9, 6, false);
		shared.QuitBtn = Button("QuitBtn", menu, 12, 6);

		// The HUD has to exist first, because the pedal lookups below walk Game's children by
		// name.
		BuildHud(shared, ui.transform, uiCamera);
		InputManager input = ui.AddComponent<InputManager>();
		input.GasPedal = shared.Game.transform.FindChild("BottomRight").FindChild("Gas");
		input.BrakePedal = shared.Game.transform.FindChild("BottomLeft").FindChild("Brake");

		// Options sits where its slider arithmetic expects it: the sliders span world x -104 to -96.
		GameObject options = Make("Options", null, -100, 500, false);
		options.AddComponent<Camera>().orthographicSize = 8;
		shared.Options = options;
		GameObject music = Make("Music", options.transform, 0, 2);
		Box(music, 8, 1);
		shared.MusicThumb = Make("MusicThumb", music.transform);
		GameObject sound = Make("Sound", options.transform, 0, 0);
		Box(sound, 8, 1);
		shared.SoundThumb = Make("SoundThumb", sound.transform);
		Button("OK", options.transform, 0, -3);
		// Restart and QuitRace also exist under FinishRace. The duplicate names can be told apart
		// with a path such as FinishRace/Restart.
		shared.Restart = Button("Restart", options.transform, -4, -5);
		shared.QuitRace = Button("QuitRace", options.transform, 4, -5);

		// FinishRace at x 100 and Pause at x 200 each have their own camera and stand far apart
		// from Options at x -100, so the screens do not overlap.
		GameObject finish = Make("FinishRace", null, 100, 500, false);
		finish.AddComponent<Camera>().orthographicSize = 8;
		FinishRace results = finish.AddComponent<FinishRace>();
		shared.FinishRace = finish;
		results.DistanceText = Text("Distance", finish.transform, 2, 4);
		// Each shadow text stands at the same position as its main text.
		results.DistanceText2 = Text("DistanceShadow", finish.transform, 2, 4);
		results.CoinsText = Text("Coins", finish.transform, 2, 2);
		results.CoinsText2 = Text("CoinsShadow", finish.transform, 2, 2);
		results.BestText = Text("Best", finish.transform, 2, 0);
		results.BestText2 = Text("BestShadow", finish.transform, 2, 0);
		results.BestThisVehicleText = Text("BestThisVehicle", finish.transform, 2, -2);
		results.BestThisVehicleText2 = Text("BestThisVehicleShadow", finish.transform, 2, -2);
		Button("Restart", finish.transform, -6, -6);
		Button("QuitRace", finish.transform, 6, -6);
		// The Home button carries the Restart component.
		Button("Home", finish.transform, 0, -6).AddComponent<Restart>();

		GameObject pause = Make("Pause", null, 200, 500, false);
		pause.AddComponent<Camera>();
		pause.AddComponent<Pause>();
		Text("Label", pause.transform, 0, 0, "Paused");
		shared.Pause = pause;

		// Cars[i] matches Vehicles[i], named JeepCar, TruckCar and BuggyCar. Only index 2 gets a
		// centre-of-mass adjustment of 1.
		shared.Cars = new Car[Vehicles.Length];
		for (int i = 0; i < Vehicles.Length; i++)
			shared.Cars[i] = BuildCar(Vehicles[i] + "Car", i == 2 ? 1 : 0);
	}

	static void BuildHud(Shared shared, Transform ui, Camera uiCamera)
	{
		// Game starts inactive, with all its HUD children under it.
		Transform game = Make("Game", ui, 0, 0, false).transform;
		shared.Game = game.gameObject;
		// Each corner is a DockToScreen child of Game, given the UI camera.
		Transform Corner(string name, DockToScreen.Corners corner)
		{
			DockToScreen dock = Add<DockToScreen>(name, game);
			dock.Corner = corner;
			dock.TheCamera = uiCamera;
			return dock.transform;
		}
		Transform topLeft = Corner("TopLeft", DockToScreen.Corners.TopLeft);
		shared.RPMNeedle = Make("RPMNeedle", topLeft, 2, -2).transform;
		shared.KMPHNeedle = Make("KMPHNeedle", topLeft, 5, -2).transform;
		shared.GearText = Text("GearText", topLeft, 3.5f, -3);
		Transform topRight = Corner("TopRight", DockToScreen.Corners.TopRight);
		// Both distance and both time icons share one spot.
		shared.DistanceIcon = Make("DistanceIcon", topRight, -6, -1);
		shared.DistanceIcon2 = Make("DistanceIcon2", topRight, -6, -1);
		shared.TimeIcon = Make("TimeIcon", topRight, -6, -1);
		shared.TimeIcon2 = Make("TimeIcon2", topRight, -6, -1);
		shared.DistanceText = Text("DistanceText", topRight, -4, -1);
		shared.CoinsText = Text("CoinsText", topRight, -4, -2);
		// This HUD Options button also has a collider, so Host's screen line leaves it out.
		Button("Options", topRight, -1, -4);
		Transform topCenter = Corner("TopCenter", DockToScreen.Corners.TopCenter);
		shared.FuelPump = Add<SpriteRenderer>("FuelPump", topCenter, -2, -1);
		Add<FuelDisplay>("FuelBar", topCenter, 0, -1).gameObject.AddComponent<SpriteRenderer>();
		shared.LevelComplete = Text("LevelComplete", game, 0, 3, "", false).gameObject;
		shared.BigAir = Text("BigAir", game, 0, 1, "", false).gameObject;
		shared.BackFlip = Text("BackFlip", game, 0, 0, "", false).gameObject;
		shared.FrontFlip = Text("FrontFlip", game, 0, -1, "", false).gameObject;
		shared.ErrorLoadingOpponent = Text("ErrorLoadingOpponent", game, 0, -2, "Opponent could not be loaded", false).gameObject;
		// Pedals are tall enough to stay under the finger when pressed down.
		Button("Brake", Corner("BottomLeft", DockToScreen.Corners.BottomLeft), 2, 2).GetComponent<BoxCollider2D>().size = new Vector2(2, 3);
		// The 2 by 3 size replaces the Button's default 2 by 1. InputManager is later given this
		// pedal through the BottomRight/Gas path.
		Button("Gas", Corner("BottomRight", DockToScreen.Corners.BottomRight), -2, 2).GetComponent<BoxCollider2D>().size = new Vector2(2, 3);
	}

	/// <summary>An inactive prefab: the body tagged Car above two wheels on joints; the rear one drives.</summary>
	static Car BuildCar(string name, int centerOfMassAdjustment)
	{
		// The prefab stays inactive at y 1 and is not placed in any track scene.
		GameObject body = Make(name, null, 0, 1, false);
		body.tag = "Car";
		body.AddComponent<SpriteRenderer>();
		Rigidbody2D bodyRigidbody = body.AddComponent<Rigidbody2D>();
		// Mass 100 and inertia 1000 are set on the body only. The wheels keep their Rigidbody2D
		// defaults.
		bodyRigidbody.mass = 100;
		bodyRigidbody.inertia = 1000;
		Box(body, 3, 0.8f);
		Car car = body.AddComponent<Car>();
		car.CenterOfMassAdjustment = centerOfMassAdjustment;
		// Two joints on one body: the first added is rear, the second front.
		WheelJoint2D rear = body.AddComponent<WheelJoint2D>();
		WheelJoint2D front = body.AddComponent<WheelJoint2D>();
		GameObject head = Make("Head", body.transform, 0, 0.9f);
		head.AddComponent<Head>();
		head.AddComponent<SpriteRenderer>();
		Box(head, 0.6f, 0.6f);
		car.HeadTransform = head.transform;
		car.Wheels = new Transform[2];
		for (int i = 0; i < 2; i++)
		{
			// Wheel1, at x -1.2, is the rear wheel; Wheel2 is at +1.2.
			GameObject wheel = Make("Wheel" + (i + 1), body.transform, i == 0 ? -1.2f : 1.2f, -0.5f);
			wheel.AddComponent<SpriteRenderer>();
			CircleCollider2D circle = wheel.AddComponent<CircleCollider2D>();
			Rigidbody2D rigidbody = wheel.AddComponent<Rigidbody2D>();
			wheel.AddComponent<DriveWheel>();
			(i == 0 ? rear : front).connectedBody = rigidbody;
			car.Wheels[i] = wheel.transform;
			// Only the rear wheel's joint, body and collider become the drive wheel.
			if (i > 0)
				continue;
			car.DriveWheel = rear;
			car.DriveWheelBody = rigidbody;
			car.DriveWheelCollider = circle;
		}
		// The turf emitters sit at the rear wheel's x, just below it, and follow the drive wheel's
		// collider.
		car.TurfParticles = Add<ParticleSystem>("Turf", body.transform, -1.2f, -0.9f);
		car.TurfParticles2 = Add<ParticleSystem>("Turf2", body.transform, -1.2f, -0.9f);
		car.TurfParticles.gameObject.AddComponent<ParticlePosition>().Wheel = car.DriveWheelCollider;
		car.TurfParticles2.gameObject.AddComponent<ParticlePosition>().Wheel = car.DriveWheelCollider;
		return car;
	}

	/// <summary>Flat ground from x -50 to 1050 with its top at 0.05, so the wheels rest on it; coins
	/// every 20 m, fuel cans every 150 m, a boulder at 300 m and the dead zone beyond the finish.</summary>
	static void BuildTrack(int track)
	{
		Level level = Add<Level>("Level", null);
		level.DarkText = track == 1;
		level.GroundColor = track == 1 ? new Color(0.9f, 0.8f, 0.5f) : new Color(0.3f, 0.6f, 0.2f);
		GameObject ground = Make("Ground", null, 500, -4.95f);
		ground.tag = "Ground";
		Box(ground, 1100, 10);
		// Coins at x 20, 40 and so on up to 980: 49 coins, each a trigger collider.
		for (int x = 20; x < 1000; x += 20)
		{
			GameObject coin = Make("Coin", null, x, 1);
			coin.AddComponent<Coin>();
			Box(coin, 0.8f, 0.8f, 0, true);
		}
		// Fuel cans at x 100, 250, 400, 550, 700 and 850.
		for (int x = 100; x < 1000; x += 150)
		{
			GameObject can = Make("FuelCan", null, x, 1);
			can.AddComponent<FuelCan>();
			Box(can, 0.8f, 0.8f, 0, true);
		}
		GameObject boulder = Make("Boulder", null, 300, 1);
		boulder.AddComponent<Boulder>();
		// Unlike the coins and cans, the boulder's collider is solid.
		Box(boulder, 2, 2);
		for (int i = 0; i < 4; i++)
		{
			// The bits of i give the quadrant: 0 is (-0.5, -0.5), 1 is (0.5, -0.5), 2 is (-0.5,
			// 0.5) and 3 is (0.5, 0.5).
			GameObject piece = Make("Piece" + i, boulder.transform, (i & 1) - 0.5f, (i >> 1) - 0.5f);
			piece.AddComponent<SpriteRenderer>();
			piece.AddComponent<Rigidbody2D>().isKinematic = true;
		}
		// The dead zone stands at x 600 on track 0 and x 700 on track 1, a 2 by 20 trigger.
		GameObject deadZone = Make("DeadZone", null, 600 + 100 * track, 0);
		deadZone.AddComponent<DeadZone>();
		Box(deadZone, 2, 20, 0, true);
		GameObject camera = Make("GameCamera", null, 0, 0);
		camera.AddComponent<Camera>();
		camera.AddComponent<GameCamera>();
		BackgroundLayers layers = camera.AddComponent<BackgroundLayers>();
		// Both background layers are children of the game camera.
		layers.Layer1 = Add<SpriteRenderer>("Layer1", camera.transform).transform;
		layers.Layer2 = Add<SpriteRenderer>("Layer2", camera.transform).transform;
	}
}

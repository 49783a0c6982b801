/*
 * Each frame turns touches, mouse and keyboard axes into the car's gas and brake flags, moves the
 * two pedal sprites to match, and routes button presses to whichever screen is showing. Touch and
 * click positions are mapped to world points through the active screen's camera and matched by
 * collider name, so screen objects must keep those names. Taps on buttons act only on the first
 * frame of a press, while sliders and upgrade bars follow a held drag.
 */
using UnityEngine;

public class InputManager : MonoBehaviour {
	public Transform GasPedal;
	public Transform BrakePedal;
	bool gas;
	bool brake;
	float GasStartY;
	float BrakeStartY;
	/// <summary>
	/// Reused hit buffer; OverlapPointNonAlloc reports at most 10 colliders per point.
	/// </summary>
	Collider2D[] Hits = new Collider2D[10];
	/// <summary>
	/// Real time of the last coin sound played while dragging the sound slider, used to throttle
	/// it.
	/// </summary>
	float LastSoundTime;

	void Awake() {
		GasStartY  = GasPedal.localPosition.y;
		BrakeStartY = BrakePedal.localPosition.y;
	}

	void Update() {
		// Both flags are rebuilt from scratch every frame, so a pedal counts only while it is
		// held.
		gas = false;
		brake = false;
		if (Input.touchCount > 0) {
			for (int i = 0; i < Input.touchCount; ++i) {
				HitTest(Input.GetTouch(i).position, Input.touches[i].phase == TouchPhase.Began);
			}
		} else if (Input.GetMouseButtonDown(0)) {
			// Mouse input is read only when there are no touches.
			HitTest(Input.mousePosition, true);
		} else if (Input.GetMouseButton(0)){
			HitTest(Input.mousePosition, false);
		}

		float vert = Input.GetAxis("Vertical");
		float horz = Input.GetAxis("Horizontal");
		// The keyboard can only add to touch input, never clear it; a positive value on either
		// axis wins over a negative one.
		if(vert > 0 || horz > 0){
			gas = true;
		} else if(vert < 0 || horz < 0){
			brake = true;
		}

		// After death or running out of fuel the car gets no input from any source.
		if(Shared.Dead || Shared.OutOfFuel) {
			gas = false;
			brake = false;
		}

		if(Shared.Car != null) {
			Shared.Car.Accelerate = gas;
			Shared.Car.Brake = brake;
			if(Shared.Car.Accelerate){
				// A pressed pedal is squashed to 75% height and lowered 0.5 units from its resting
				// y.
				GasPedal.localScale = new Vector3(1, 0.75f, 1);
				Vector3 newPos = GasPedal.localPosition;
				newPos.y = GasStartY - 0.5f;
				GasPedal.localPosition = newPos;
			} else {
				GasPedal.localScale = new Vector3(1, 1, 1);
				Vector3 newPos = GasPedal.localPosition;
				newPos.y = GasStartY;
				GasPedal.localPosition = newPos;
			}
			if(Shared.Car.Brake){
				BrakePedal.localScale = new Vector3(1, 0.75f, 1);
				Vector3 newPos = BrakePedal.localPosition;
				newPos.y = BrakeStartY - 0.5f;
				BrakePedal.localPosition = newPos;
			} else {
				BrakePedal.localScale = new Vector3(1, 1, 1);
				Vector3 newPos = BrakePedal.localPosition;
				newPos.y = BrakeStartY;
				BrakePedal.localPosition = newPos;
			}
		}


		// Screens are checked in the order Options, Menu, FinishRace; Fire2 and Jump act on the
		// race only while the Game object is active.
		if (Shared.Instance.Options.activeInHierarchy){
			if (Input.GetButtonDown("Fire1")) {
				Shared.Instance.HideOptions();
			} else if (Input.GetButtonDown("Fire2")) {
				if(Shared.Instance.Game.activeInHierarchy) {
					Shared.Instance.DoQuitRace();
				} else {
					Shared.Instance.HideOptions();
				}
			} else if (Input.GetButtonDown ("Jump")) {
				if(Shared.Instance.Game.activeInHierarchy) {
					Shared.Instance.RestartRace();
				} else {
					Shared.Instance.HideOptions();
				}
			}
		} else if(Shared.Instance.Menu.activeInHierarchy) {
			if (Input.GetButtonDown("Fire1")) {
				Shared.Instance.Next();
			} else if (Input.GetButtonDown ("Fire2")) {
				Shared.Instance.ShowOptions();
			} else if (Input.GetButtonDown ("Fire3")) {
				Shared.Instance.Back();
			}
		} else if(Shared.Instance.FinishRace.activeInHierarchy) {
			if (Input.GetButtonDown("Fire1")) {
				Shared.Instance.RestartRace();
			} else if (Input.GetButtonDown ("Fire2")) {
				Shared.Instance.DoQuitRace();
			}
		} else {
			if (Input.GetButtonDown ("Fire2")) {
				Shared.Instance.ShowOptions();
			}
		}
	}

	void HitTest(Vector3 pos, bool began) {
		// FinishRace is checked before Options here, unlike in Update; each screen maps the point
		// through its own Camera component.
		if(Shared.Instance.FinishRace.activeInHierarchy) {
			Vector2 worldPoint = Shared.Instance.FinishRace.GetComponent<Camera>().ScreenToWorldPoint(pos);
			int hitCount = Physics2D.OverlapPointNonAlloc(worldPoint, Hits);
			for (int i = 0; i < hitCount; ++i) {
				Collider2D collider = Hits[i];
				if(collider != null && began) {
					if(collider.name == "Restart"){
						Shared.Instance.RestartRace();
					}
					else if(collider.name == "QuitRace"){
						Shared.Instance.DoQuitRace();
					} 
				}
			}			
		} else if(Shared.Instance.Options.activeInHierarchy) {
			Vector2 worldPoint = Shared.Instance.Options.GetComponent<Camera>().ScreenToWorldPoint(pos);
			int hitCount = Physics2D.OverlapPointNonAlloc(worldPoint, Hits);
			for (int i = 0; i < hitCount; ++i) {
				Collider2D collider = Hits[i];
				if(collider != null) {
					if(collider.name == "Music" || collider.name == "Sound"){
						// For the sliders, world x is offset by 104, clamped to 0..8 and scaled to
						// 0..1; e.g. x = -100 gives 4/8 = 0.5. This runs on every held frame, not
						// just the first.
						float x = worldPoint.x + 104;
						if(x < 0){
							x = 0;
						} else if(x > 8){
							x = 8;
						}
						float value = x / 8;
						if(collider.name == "Music") {
							PlayerPrefs.SetFloat("Music", value);
							Shared.Instance.SetMusic(value);
						} else {
							PlayerPrefs.SetFloat("Sound", value);
							Shared.Instance.SetSound(value);
							// Limits the coin sound to one per half second of real time while
							// dragging.
							if(LastSoundTime + 0.5f < Time.realtimeSinceStartup){
								LastSoundTime = Time.realtimeSinceStartup;
								Shared.Instance.PlayCoin();
							}
						}
					} else if(began) {
						
						if(collider.name == "OK") {
							Shared.Instance.HideOptions();
						} else if(collider.name == "Restart"){
							Shared.Instance.RestartRace();
						} else if(collider.name == "QuitRace"){
							Shared.Instance.DoQuitRace();
						} 
					}
				}
			}			
		} else {
			Vector2 worldPoint = GetComponent<Camera>().ScreenToWorldPoint(pos);
			int hitCount = Physics2D.OverlapPointNonAlloc(worldPoint, Hits);
			for (int i = 0; i < hitCount; ++i) {
				Collider2D collider = Hits[i];
				if(collider != null) {
					if(collider.name == "Gas") {
						gas = true;
					} else if(collider.name == "Brake") {
						brake = true;
					} else if(collider.name == "Engine" 
						      	|| collider.name == "Suspension" 
							    || collider.name == "Tires" 
								|| collider.name == "Gears") {
						// For the upgrade bars, local x is clamped to 0..7.5 and mapped to level
						// 0..10 by rounding; e.g. x = 3.5 gives 0.467*10 = 4.67, which rounds to
						// level 5.
						float x = collider.transform.InverseTransformPoint(worldPoint).x;
						if(x < 0) {
							x = 0;
						} else if(x > 7.5f){
							x = 7.5f;
						}
						float value = x / 7.5f;
						int level = Mathf.RoundToInt(10 * value);
						SelectUpgradesItem item = collider.transform.GetComponent<SelectUpgradesItem>();
						item.SetLevel(level);
						Shared.Instance.SelectionChanged();
					} else if(began) {
						
						// The buttons below fire only on the first frame of a touch or click.
						if(collider.name == "Options") {
							Shared.Instance.ShowOptions();
						} else if(collider.name == "Next"){
							Shared.Instance.Next();
						} else if(collider.name == "Back"){
							Shared.Instance.Back();
						} else if(collider.name == "Buy"){
							Shared.Instance.Buy();
						} else if(collider.name == "Facebook"){
							Shared.Instance.Facebook();
						} else if(collider.name == "CoinSale"){
							Shared.Instance.OnCoinSale();
						} else if(collider.name == "EnableAds"){
							Shared.Instance.OnEnableAds();
						} else if(collider.name == "DisableAds"){
							Shared.Instance.OnDisableAds();
						} 
					}
				}
			}
		}
	}
} 

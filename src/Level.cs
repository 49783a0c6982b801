/*
 * On start, applies the level's text shade and ground particle colour, then shows the game UI and
 * camera.
 */
using UnityEngine;

public class Level : MonoBehaviour {
	public bool DarkText;
	public Color GroundColor;
	void Start () {
		Shared.Instance.SetTextColor(DarkText);
		Shared.Car.TurfParticles.startColor = GroundColor;
		Shared.Car.TurfParticles2.startColor = GroundColor;
		Shared.Instance.Game.SetActive(true);
		Shared.Instance.UICamera.SetActive(true);
		
	}
}

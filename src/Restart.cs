/*
 * Clicking this object's collider returns to the menu.
 */
using UnityEngine;

public class Restart : MonoBehaviour {

	void OnMouseDown () {
		Shared.Instance.ShowMenu();
	}
}

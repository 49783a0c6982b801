using UnityEngine;

public class Pause : MonoBehaviour {

	// Update is called once per frame
	void Update () {
		// Orthographic size is 8 divided by aspect, so the view width stays 16 units on any
		// screen.
		float ratio = (float)Screen.width / Screen.height;
		if(ratio < 1) {
			GetComponent<Camera>().orthographicSize = 8/ ratio;
		} else {
			GetComponent<Camera>().orthographicSize = 8/ ratio;
		}
	}
}

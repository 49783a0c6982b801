/*
 * Each frame, moves two background layers against this object's local position to give a parallax
 * effect. Layer2 uses the larger factors, so it shifts further than Layer1.
 */
using UnityEngine;

public class BackgroundLayers : MonoBehaviour
{
	public Transform Layer1;
	public Transform Layer2;

	void Update()
	{
		Vector3 pos;
		
		pos = Layer1.localPosition;
		// Only x and y are overwritten and z keeps its value. Example: at x = 100, Layer1 goes to
		// x = -3 and Layer2 to x = -5.
		pos.x = transform.localPosition.x * -0.03f;
		pos.y = transform.localPosition.y * -0.07f;
		Layer1.localPosition = pos;
		
		pos = Layer2.localPosition;
		pos.x = transform.localPosition.x * -0.05f;
		pos.y = transform.localPosition.y * -0.14f;
		Layer2.localPosition = pos;
	}
}

/*
 * Pins this object to a screen corner or top/bottom centre in every LateUpdate, in the editor too.
 * It converts that screen point through TheCamera and keeps the object's own depth.
 */
using UnityEngine;
[ExecuteInEditMode]
public class DockToScreen : MonoBehaviour
{
	public Corners Corner;
	public Camera TheCamera;

	void LateUpdate()
	{
		Vector3 vDockTo;

		// BottomRight has no branch of its own and is handled by the final else.
		if (Corner == Corners.TopLeft)
			vDockTo = TheCamera.ScreenToWorldPoint(new Vector3(0, Screen.height, 0));
		else if (Corner == Corners.TopCenter)
			vDockTo = TheCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2, Screen.height, 0));
		else if (Corner == Corners.TopRight)
			vDockTo = TheCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
		else if (Corner == Corners.BottomLeft)
			vDockTo = TheCamera.ScreenToWorldPoint(new Vector3(0, 0, 0));
		else if (Corner == Corners.BottomCenter)
			vDockTo = TheCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2, 0, 0));
		else
			vDockTo = TheCamera.ScreenToWorldPoint(new Vector3(Screen.width, 0, 0));
			
		// Only x and y come from the screen point; z stays at the object's own depth.
		vDockTo.z = transform.position.z;
		transform.position = vDockTo;
	}
	
	public enum Corners
	{
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,
		TopCenter,
		BottomCenter
	}
}

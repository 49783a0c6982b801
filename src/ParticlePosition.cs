using UnityEngine;

public class ParticlePosition : MonoBehaviour {

	public CircleCollider2D Wheel;
	float OffsetY;
	// Use this for initialization
	void Start () {
		// Keeps the particle's vertical offset from the wheel so it follows suspension travel.
		OffsetY = transform.localPosition.y - Wheel.transform.localPosition.y;
	}
	
	// Update is called once per frame
	void LateUpdate () {
		Vector3 newPos = transform.localPosition;
		newPos.y = Wheel.transform.localPosition.y + OffsetY;
		transform.localPosition = newPos;
		
	}
}

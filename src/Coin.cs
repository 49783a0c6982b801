/*
 * A collectible coin that hands itself to Shared.Instance.OnCoin when the car touches it. It then
 * disables its collider, floats upward and is destroyed half a second later.
 */
using UnityEngine;

public class Coin : MonoBehaviour
{
	void Update()
	{
		// A disabled collider marks a collected coin, and only those rise, at 10 units per second.
		if (GetComponent<Collider2D>().enabled)
			return;
		Vector3 pos = transform.localPosition;
		pos.y += Time.deltaTime * 10f;
		transform.localPosition = pos;
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if (Shared.Dead || Shared.OutOfFuel)
			return;
		if (other.tag != "Car")
			return;
		
		Shared.Instance.OnCoin(this);
		GetComponent<Collider2D>().enabled = false;
		Destroy(gameObject, 0.5f);
	}
}

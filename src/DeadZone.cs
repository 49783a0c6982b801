/*
 * Ends the run when the car enters this trigger, unless the car is already dead or out of fuel.
 */
using UnityEngine;

public class DeadZone : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
	{
		if (Shared.Dead || Shared.OutOfFuel)
			return;
		if (other.tag != "Car")
			return;
		
		Shared.Dead = true;
		Shared.Instance.ShowResults();
	}
}

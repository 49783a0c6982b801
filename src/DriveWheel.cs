/*
 * Reports this wheel's contact to Shared.Car. Any Ground or Bridge collision changes
 * WheelsOnGround, while only Ground sets DriveWheelOnGround.
 */
using UnityEngine;

public class DriveWheel : MonoBehaviour
{
	private bool OnGround;

	void OnCollisionEnter2D(Collision2D coll)
	{
		if (coll.collider.tag == "Ground" || coll.collider.tag == "Bridge")
		{
			if (coll.collider.tag == "Ground")
				Shared.Car.DriveWheelOnGround = true;
			// The OnGround flag stops a second touching collider from counting this wheel twice.
			if (OnGround == false)
			{
				OnGround = true;
				Shared.Car.WheelsOnGround++;
			}
		}
	}
	
	void OnCollisionExit2D(Collision2D coll)
	{
		if (coll.collider.tag == "Ground" || coll.collider.tag == "Bridge")
		{
			if (coll.collider.tag == "Ground")
				Shared.Car.DriveWheelOnGround = false;
			if (OnGround)
			{
				OnGround = false;
				Shared.Car.WheelsOnGround--;
			}
		}
	}
}

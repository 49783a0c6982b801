/*
 * Plays the clip named Replay on this object's Animation component when Play is called.
 */
using UnityEngine;

public class CarReplay : MonoBehaviour
{
	public Transform HeadTransform;
	public Transform[] Wheels;

	public void Play()
	{
		GetComponent<Animation>().Play("Replay");
	}
}

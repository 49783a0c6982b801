/*
 * When the head hits Ground or Bridge during play, the driver is marked dead, the neck sound
 * plays, and results appear 1.75 s later.
 */
using UnityEngine;
using System.Collections;

public class Head : MonoBehaviour {
	void OnCollisionEnter2D (Collision2D coll)
	{
		if (Shared.Dead || Shared.OutOfFuel) {
			return;
		}
		if (coll.collider.tag == "Ground" || coll.collider.tag == "Bridge"){
			Shared.Dead = true;
			Shared.Instance.PlayNeck();
			StartCoroutine(End());
		}
	}

	IEnumerator End(){
		yield return new WaitForSeconds(1.75f);
		Shared.Instance.ShowResults();
	}
}

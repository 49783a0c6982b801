/*
 * Shatters the boulder after a hard hit. The first collision faster than 5 units records its time.
 * From 0.15 seconds later, Update turns off the collider and releases every child as a free
 * physics body pushed away from the centre.
 */
using UnityEngine;

public class Boulder : MonoBehaviour
{
	private float ImpactTime;
	
	void Update()
	{
		if (ImpactTime == 0)
			return;
		if (ImpactTime + 0.15f > Time.time)
			return;
		GetComponent<Collider2D>().enabled = false;
		// The loop ends because each child moved to the parent leaves this transform, so index 0
		// always holds the next remaining child.
		while (transform.childCount > 0)
		{
			Transform child = transform.GetChild(0);
			child.transform.parent = transform.parent;
			child.GetComponent<Rigidbody2D>().isKinematic = false;
			Vector3 dir = child.transform.position - transform.position;
			// The impulse grows with the child's distance from the centre, so outer pieces fly
			// hardest.
			child.GetComponent<Rigidbody2D>().AddForce(dir * 60000f, ForceMode2D.Impulse);
		}
	}
	
	void OnCollisionEnter2D(Collision2D coll)
	{
		if (ImpactTime != 0)
			return;
		
		if (coll.relativeVelocity.magnitude > 5)
			ImpactTime = Time.time;
	}
}

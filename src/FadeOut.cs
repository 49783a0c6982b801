/*
 * Fades every SpriteRenderer and TextMesh on this object and its children toward zero alpha at one
 * unit per second. Once all of them reach zero, it deactivates the object.
 */
using UnityEngine;

public class FadeOut : MonoBehaviour
{
	void Update()
	{
		bool done = true;
		SpriteRenderer sr = GetComponent<SpriteRenderer>();
		if (sr != null)
			DoFadeOut(sr, ref done);

		TextMesh tm = GetComponent<TextMesh>();
		
		if (tm != null)
			DoFadeOut(tm, ref done);
		
		SpriteRenderer[] srList = GetComponentsInChildren<SpriteRenderer>();
		foreach (SpriteRenderer s in srList)
			DoFadeOut(s, ref done);
			
		TextMesh[] tmList = GetComponentsInChildren<TextMesh>();
		foreach (TextMesh t in tmList)
			DoFadeOut(t, ref done);
	
		// done stays true only when no renderer or text had any alpha left this frame.
		if (done)
			gameObject.SetActive(false);
	}
	
	private void DoFadeOut(SpriteRenderer sr, ref bool done)
	{
		Color c = sr.color;
		
		// Already transparent components leave done untouched.
		if (c.a == 0)
			return;
			
		// Example: alpha 1 reaches 0 after one second of frames.
		c.a = Mathf.MoveTowards(c.a, 0, Time.deltaTime);
		sr.color = c;
		
		done = false;
	}
	
	private void DoFadeOut(TextMesh tm, ref bool done)
	{
		Color c = tm.color;
		
		if (c.a == 0)
			return;
			
		c.a = Mathf.MoveTowards(c.a, 0, Time.deltaTime);
		tm.color = c;
		
		done = false;
	}
}

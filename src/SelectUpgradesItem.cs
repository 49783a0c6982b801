/*
 * Shows an upgrade level out of 10 with a sliding thumb and a label.
 */
using UnityEngine;

public class SelectUpgradesItem : MonoBehaviour
{
	public TextMesh LevelText;
	
	public Transform Thumb;
	
	public int Level = 1;
	
	
	
	public void SetLevel(int level)
	{
		// Level 4 puts the thumb at x = 0.4 × 7.5 = 3.
		float pos = level / 10f;
		
		Vector3 tp = this.Thumb.localPosition;
		tp.x = pos * 7.5f;
		this.Thumb.localPosition = tp;
		this.Level = level;
		this.LevelText.text = level + " / " + 10;
	}
}

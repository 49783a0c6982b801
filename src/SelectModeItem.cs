/*
 * Inspector data for a mode entry: its lock marker and price.
 */
using UnityEngine;

public class SelectModeItem : MonoBehaviour
{
	public GameObject Lock;
	
	public int Price;
}

/*
 * Inspector data for a vehicle entry: lock, price, name and best time.
 */
using UnityEngine;

public class SelectVehicleItem : MonoBehaviour
{
	public GameObject Lock;
	
	public int Price;
	
	public TextMesh Name;
		
	public TextMesh BestTimeText;
	public float BestTime = 0;
}

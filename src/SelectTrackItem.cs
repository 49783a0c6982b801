/*
 * Inspector data for a track entry: lock and trophy markers, best-distance texts, stored records
 * and price.
 */
using UnityEngine;

public class SelectTrackItem : MonoBehaviour
{
	public GameObject Lock;
	public GameObject Trophy;
	public GameObject TrophyThisVehicle;
	
	public TextMesh BestDistanceText;
	public TextMesh BestThisVehicleText;
	
	public int BestDistance = 0;
	public int BestDistanceThisVehicle = 0;
	public float BestTime = 0;
	
	public int Price;
}

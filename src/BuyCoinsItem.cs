using UnityEngine;

/// <summary>
/// Data for one coin pack in the store; Available stays false until billing gives its price.
/// </summary>
public class BuyCoinsItem : MonoBehaviour
{
	public int Amount;
	
	public TextMesh PriceText;
	
	public GameObject Sale;
	public bool Available;
}

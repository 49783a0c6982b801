/*
 * Fuel pickup: when an object tagged "Car" enters it while the player is neither dead nor out of
 * fuel, it reports itself to Shared, floats upward and is destroyed half a second later.
 */
using UnityEngine;

public class FuelCan : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        // A disabled collider marks a can already collected; it then rises 10 units per second.
        if (GetComponent<Collider2D>().enabled == false)
        {
            Vector3 localposition = transform.localPosition;
            localposition.y += Time.deltaTime * 10f;
            transform.localPosition = localposition;
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (Shared.Dead || Shared.OutOfFuel)
            return;

        if (other.tag != "Car")
            return;

        Shared.Instance.OnFuelCan(this);
        // Disabling the collider stops a second pickup and starts the upward float in Update.
        GetComponent<Collider2D>().enabled = false;
        Destroy(gameObject, 0.5f);
    }
}

/*
 * Follows the car each physics step, zooming between orthographic sizes 5 and 8 by the car's
 * CameraZoomOut and shifting the view with the zoom: at size 5 the camera sits 3.2 ahead and 1
 * below the car, at size 8 it sits 6.2 ahead and 2 above.
 */
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    // Update is called once per frame
    void FixedUpdate()
    {
        // zoom
        float DesiredZoom = Mathf.Lerp(5f, 8f, Shared.Car.CameraZoomOut);

        // The zoom eases at 3 units per second instead of jumping to the target.
        GetComponent<Camera>().orthographicSize = Mathf.MoveTowards(GetComponent<Camera>().orthographicSize, DesiredZoom, 3f * Time.deltaTime);

        // position
        float NewCameraX = GetComponent<Camera>().orthographicSize / 1f - 1.8f;
        float NewCameraY = GetComponent<Camera>().orthographicSize - 6f;

        Vector3 campos = transform.position;
        campos.x = Shared.Car.transform.position.x + NewCameraX;
        campos.y = Shared.Car.transform.position.y + NewCameraY;
        transform.position = campos;
    }
}

/*
 * Fixes the visible width at 10 units, since half-width equals orthographicSize times aspect,
 * which is 5. Cameras not named "UI Camera" are also moved to x 5.
 */
using UnityEngine;

public class SameWidthCamera : MonoBehaviour 
{

    void Start ()
    {
        GetComponent<Camera>().orthographicSize = 5.0f / Screen.width * Screen.height;

		if (this.gameObject.name != "UI Camera") {

			transform.localPosition = new Vector3 (5.0f, 0, -10.0f);
		}
    }
}

/*
 * Turns its object 360/m_stepCount degrees each time unscaled time exceeds m_timePerStep, so it
 * still animates at zero timeScale.
 */
using UnityEngine;

public class loadingSwirlRotate : MonoBehaviour {
    [SerializeField]
    float m_timePerStep;

    [SerializeField]
    int m_stepCount;

    float time;

	// Update is called once per frame
	void Update ()
    {
        time += Time.unscaledDeltaTime;

        if(time > m_timePerStep)
        {
            transform.Rotate(Vector3.back, (360f / m_stepCount));
            time = 0;
        }
	}
}

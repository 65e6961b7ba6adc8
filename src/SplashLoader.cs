/*
 * Once the accumulated time passes one second, enables the first child's Animator, plus its
 * AudioSource unless the game is muted.
 */
using UnityEngine;

public class SplashLoader : MonoBehaviour {

    private float m_time = 0;

	void Update ()
    {
        if(m_time < 1.0f)
        {
            m_time += Time.deltaTime;
            if(m_time > 1.0f)
            {
                transform.GetChild(0).GetComponent<Animator>().enabled = true;
				if (!Game.Instance.Muted) {
					transform.GetChild(0).GetComponent<AudioSource>().enabled = true;
				}
            }
        }
	}
}

/*
 * Counts m_time down each frame and destroys its own GameObject once the count reaches zero or
 * less.
 */
using UnityEngine;

public class SelfDestroy : MonoBehaviour {
    [SerializeField] private float m_time = 1;

    void Start () { }
	
	void Update () {
        m_time -= Time.deltaTime;
        if(m_time <= 0)
        {
            Destroy(this.gameObject);
        }
	}
}

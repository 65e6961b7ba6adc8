/*
 * While a Player-tagged object is in this trigger, adds this physics material to the milkshake
 * and, on exit, removes it by the index returned from adding. The flag keeps enter and exit
 * paired, and a milkshake recreate clears it.
 */
using UnityEngine;

public class PhysicsMaterialObject : MonoBehaviour
{
    public PhysicsMaterial2D m_physicsMaterial;

    private int m_index;
    private bool m_triggered;

    void Awake()
    {
        // The event is static, so it is unsubscribed in OnDestroy to hold no destroyed instance.
        Game.OnMilkshakeRecreate += ResetTriggered;
    }

    void OnDestroy()
    {
        Game.OnMilkshakeRecreate -= ResetTriggered;
    }

    void ResetTriggered()
    {
        m_triggered = false;
    }
    
	void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.tag == "Player")
        {
            if (m_triggered)
                return;

            m_triggered = true;
            m_index = Game.Instance.Milkshake.AddPhysicsMaterial(m_physicsMaterial);
        }
    }

	void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.tag == "Player")
        {
            if (!m_triggered)
                return;

            m_triggered = false;
            Game.Instance.Milkshake.RemovePhysicsMaterial(m_index);
        }
    }
}

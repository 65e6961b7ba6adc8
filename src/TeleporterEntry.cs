/*
 * Starts the milkshake's teleport when an object tagged PlayerCollision enters this trigger; the
 * curves, events and timing fields are not read in this class.
 */
using UnityEngine;
using UnityEngine.Events;
using DarkTonic.MasterAudio;

public class TeleporterEntry : MonoBehaviour
{
    public AnimationCurve m_enterCurve;
    public AnimationCurve m_exitCurve;

    public UnityEvent m_onTeleportStart;
    public UnityEvent m_onTeleportThrow;

    public float m_shrinkDownTime = 1.0f;
    public float m_shrinkDownScale = 0.1f;
    public float m_growUpTime = 0.3f;

    public float m_subobjectForce = 0.05f;

    void OnTriggerEnter2D(Collider2D other)
    {
        // Uses PlayerCollision, not the Player tag the other triggers check.
        if (other.gameObject.tag == "PlayerCollision")
        {
            Debug.Log("Entry!");
            Game.Instance.Milkshake.StartTeleport();
        }
    }
}

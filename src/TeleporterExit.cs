/*
 * Exposes an Inspector-wired exit event and has no behavior of its own.
 */
using UnityEngine;
using UnityEngine.Events;

public class TeleporterExit : MonoBehaviour
{
    public UnityEvent m_onExit;
}

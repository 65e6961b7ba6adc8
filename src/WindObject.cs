/*
 * Holds one MasterAudio sound group variation reference and has no behavior of its own.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class WindObject : MonoBehaviour
{
    public SoundGroupVariation m_variation;
}

/*
 * Holds one serialized flag that marks this bar as curved.
 */
using UnityEngine;

public class Bar : MonoBehaviour {
    [SerializeField]
    public bool m_isCurved = false;
}

/*
 * Applies a serialized local offset as the Rigidbody2D center of mass at start and, when selected
 * in the editor, draws it as a red sphere in local space.
 */
using UnityEngine;

public class CenterOfMass : MonoBehaviour
{
    [SerializeField]
    Vector3 m_position;
    
    // Use this for initialization
    void Start()
    {
        Rigidbody2D rb2d = gameObject.GetComponent<Rigidbody2D>();
        rb2d.centerOfMass = m_position;
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawSphere(m_position, 0.1f);
    }
}

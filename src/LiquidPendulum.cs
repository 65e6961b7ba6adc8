using UnityEngine;

/// <summary>
/// The liquid in the cup. Its surface swings like a pendulum that hangs level under gravity and
/// leans against the cup's acceleration. When the surface, measured against the tilted cup, rises
/// past the rim for the current fill, some liquid is lost on that frame.
/// </summary>
public class LiquidPendulum : MonoBehaviour
{
    private const float k_gravity = 9.81f;

    [SerializeField] private float m_cupWidth = 0.6f;
    [SerializeField] private float m_cupHeight = 1.0f;
    [Tooltip("How hard the surface swings back towards level")]
    [SerializeField] private float m_stiffness = 60.0f;
    [SerializeField] private float m_damping = 4.0f;
    [Tooltip("Fill lost per second while spilling")]
    [SerializeField] private float m_drainSpeed = 0.2f;

    private float m_fillLevel = 0.0f;
    private float m_surfaceAngle = 0.0f;
    private float m_surfaceSpeed = 0.0f;
    private bool m_drained = false;
    private bool m_hasLastPosition = false;
    private Vector2 m_lastPosition;
    private Vector2 m_lastVelocity;

    public void SetFillLevel(float level)
    {
        m_fillLevel = Mathf.Clamp01(level);
    }

    public bool DrainedThisFrame()
    {
        return m_drained;
    }

    void Update()
    {
        m_drained = false;
        float dt = Time.deltaTime;
        if (dt <= 0.0f)
        {
            return;
        }

        Vector2 position = transform.position;
        Vector2 velocity = m_hasLastPosition ? (position - m_lastPosition) / dt : Vector2.zero;
        Vector2 acceleration = m_hasLastPosition ? (velocity - m_lastVelocity) / dt : Vector2.zero;
        m_lastPosition = position;
        m_lastVelocity = velocity;
        m_hasLastPosition = true;

        // The surface leans back against the acceleration, as a hanging pendulum would.
        float targetAngle = Mathf.Atan2(-acceleration.x, k_gravity) * 180.0f / Mathf.PI;
        m_surfaceSpeed += ((targetAngle - m_surfaceAngle) * m_stiffness - m_surfaceSpeed * m_damping) * dt;
        m_surfaceAngle += m_surfaceSpeed * dt;

        float cupAngle = transform.eulerAngles.z;
        if (cupAngle > 180.0f)
        {
            cupAngle -= 360.0f;
        }

        // Against the cup's walls the surface rises by half the width times the tangent of the
        // angle between them; past the free height above the liquid it spills over the rim.
        float relativeAngle = Mathf.Min(Mathf.Abs(m_surfaceAngle - cupAngle), 89.0f);
        float rise = m_cupWidth / 2.0f * Mathf.Tan(relativeAngle * Mathf.PI / 180.0f);
        if (m_fillLevel > 0.0f && rise > (1.0f - m_fillLevel) * m_cupHeight)
        {
            m_drained = true;
            m_fillLevel = Mathf.Max(0.0f, m_fillLevel - m_drainSpeed * dt);
        }
    }
}

/// <summary>
/// Gives the animator a random playback speed between m_minSpeed and m_maxSpeed each time the
/// object is enabled.
/// </summary>
public class RandomizeAnimationSpeed : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    private UnityEngine.Animator m_animator;
    [UnityEngine.SerializeField]
    private float m_minSpeed;
    [UnityEngine.SerializeField]
    private float m_maxSpeed;

    private void OnEnable ()
    {
        m_animator.speed = UnityEngine.Random.Range(m_minSpeed, m_maxSpeed);
    }
}

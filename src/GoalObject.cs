/*
 * Highlights this goal while a Player-tagged object is in its trigger. Entering reports it to the
 * milkshake and ramps alpha along the highlight curve over the animation time, sending it to the
 * level manager by object name each frame. Leaving reports it, keeps the alpha reached and resets
 * the timer so Update can fade that alpha out.
 */
using UnityEngine;

public class GoalObject : MonoBehaviour
{
    private float m_goalTime;
    private float m_currentTime;
    private float m_alphaAtLeave;

    public AnimationCurve m_goalHighlightCurve;
    public float m_animationTime = 1.0f;

    [SerializeField]
    private float m_fadeOutPercentage = 0.75f;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.tag == "Player")
        {
            Game.Instance.Milkshake.InGoal(this);
            m_goalTime = m_animationTime;
            m_alphaAtLeave = 0.0f;
        }
    }

    public void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.tag == "Player")
        {
            Game.Instance.Milkshake.OutOfGoal(this);

            m_alphaAtLeave = m_goalHighlightCurve.Evaluate(m_currentTime / m_animationTime);
            m_goalTime = 0.0f;
            m_currentTime = 0.0f;
        }
    }
    
    // Update is called once per frame
    void Update()
    {
        if (m_goalTime > m_currentTime)
        {
            m_currentTime = Mathf.Min(m_goalTime, m_currentTime + Time.deltaTime);
            Game.Instance.LevelManager.HighlightGoal(gameObject.name);
            Game.Instance.LevelManager.SetGoalAlpha(gameObject.name, m_goalHighlightCurve.Evaluate(m_currentTime / m_animationTime));
        }
        else if (m_alphaAtLeave > 0.0f)
        {
            // The fade is geometric: with the default 0.75 and a starting alpha of 1, it first
            // falls below 0.01 on the 17th frame.
            m_alphaAtLeave *= m_fadeOutPercentage;
            Game.Instance.LevelManager.SetGoalAlpha(gameObject.name, m_alphaAtLeave);

            if (m_alphaAtLeave < 0.01f)
            {
                Game.Instance.LevelManager.UnhighlightGoal(gameObject.name);
            }
        }
    }
}

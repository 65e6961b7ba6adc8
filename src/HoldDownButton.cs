/*
 * Fills an image while the button is held. Once the accumulated time passes m_resetTime, it
 * restarts the timer and fires m_reset. downState, fed by the press and release, sets the held
 * flag and clears progress on release.
 */
using UnityEngine;


public class HoldDownButton : MonoBehaviour
{
    [SerializeField]
    private UnityEngine.UI.Image m_filledImage;
    [SerializeField]
    private float m_resetTime;
    [SerializeField]
    private float m_startingTime;
    [SerializeField]
    private UnityEngine.Events.UnityEvent m_reset = new UnityEngine.Events.UnityEvent();

    public bool isDown;
    private float currentTime = 0.3f;

    private void Update () 
    {
        if (isDown)
        {
            currentTime += UnityEngine.Time.unscaledDeltaTime;
            // With m_resetTime 2 and the time starting at 0, one second held gives a fill of 0.5.
            m_filledImage.fillAmount = currentTime / m_resetTime;
        }
        if(currentTime > m_resetTime)
        {
            currentTime = m_startingTime;
            isDown = false;
            m_filledImage.fillAmount = 0;
            m_reset.Invoke();
        }
    }

    public void downState (bool isDownMessage)
    {
        isDown = isDownMessage;
        if(!isDown)
        {
            currentTime = m_startingTime;
            isDown = false;
            m_filledImage.fillAmount = 0;
        }
    }
}

/*
 * Decides when to show a localized rate-the-app dialog and keeps the outcome in PlayerPrefs. Start
 * restores a stored remind time, or reuses a stored pop-up level, or pushes the pop-up level past
 * the player's saved level. AttemptRateItNow shows the dialog only while no remind time is set and
 * the active level has reached that level. Pressing either button then raises the remind time to
 * its maximum.
 */
using UnityEngine;
using I2.Loc;

public class UIRateItNow : MonoBehaviour
{
    /// <summary>
    /// Zero means the dialog may still be shown; SetRemindTime only ever raises it in memory.
    /// </summary>
    public long m_timeToRemind;
    public int m_timesPresented;
    public int m_levelToPopAt = 14;

    public void SetRemindTime(long value)
    {
        // Memory keeps the larger value, but PlayerPrefs always receives the new value, cast to
        // int.
        if (m_timeToRemind < value)
        {
            m_timeToRemind = value;
        }
        PlayerPrefs.SetInt("rateTime11", (int)value);
    }

    void Start()
    {
        if (PlayerPrefs.HasKey("rateTime11"))
        {
            m_timeToRemind = PlayerPrefs.GetInt("rateTime11");
        }
        else if (PlayerPrefs.HasKey("rateTime"))
        {
            if (!PlayerPrefs.HasKey("RateNowUpgrade11"))
            {
                // Written once: the later of the default level and seven past the saved level,
                // e.g. saved level 10 gives 17.
                PlayerPrefs.SetInt("RateNowUpgrade11", Mathf.Max(m_levelToPopAt, SaveManager.GetInt("Level") + 7));
            }
            m_levelToPopAt = PlayerPrefs.GetInt("RateNowUpgrade11");
        }
        else
        {
            // Only players past level 14 get a later level, e.g. level 20 gives 27, capped one
            // below the infinity level.
            if (SaveManager.HasKey("Level") && SaveManager.GetInt("Level") > 14)
            {
                m_levelToPopAt = Mathf.Max(m_levelToPopAt, SaveManager.GetInt("Level") + 7);
                m_levelToPopAt = Mathf.Min(m_levelToPopAt, Game.Instance.LevelManager.m_properties.m_levelForInfinity - 1);
                Debug.Log("Popping at " + m_levelToPopAt);

                PlayerPrefs.SetInt("rateTime", 1);
                PlayerPrefs.SetInt("RateNowUpgrade11", m_levelToPopAt);
            }
        }
    }

    public void AttemptRateItNow()
    {
        if (m_timeToRemind == 0 && Game.Instance.LevelManager.ActiveLevelIndex >= m_levelToPopAt)
        {
            RateItNow();
        }
    }

    public void OnDialogButtonPressed(string message)
    {
        // Throws on a non-numeric message; index 0 also opens the store page, and other indices
        // change nothing.
        int buttonIndex = int.Parse(message);
        Debug.Log("Pressed " + buttonIndex);
        if (buttonIndex == 0)
        {
            Application.OpenURL("market://details?id=com.drasatec.slidetheshakes2");
            SetRemindTime(long.MaxValue);
        }
        if (buttonIndex == 1)
        {
            SetRemindTime(long.MaxValue);
        }
    }

    public void RateItNow()
    {
        // Set before the dialog opens, so the prompt stays suppressed even if no button is ever
        // pressed.
        SetRemindTime((System.DateTime.Now.AddDays(2d)).Ticks);

        NPBinding.UI.ShowAlertDialogWithMultipleButtons(ScriptLocalization.Get("Rate It Now Title"), ScriptLocalization.Get("Rate It Now Message"), new string[] { ScriptLocalization.Get("Rate It Now Ok"), ScriptLocalization.Get("Rate It Now Later") }, delegate(string _buttonPressed)
         {
             // Matches the returned label against the localized OK text, so any other label counts
             // as later.
             if (_buttonPressed == ScriptLocalization.Get("Rate It Now Ok"))
             {
                 Application.OpenURL("market://details?id=com.drasatec.slidetheshakes2");
                 SetRemindTime(long.MaxValue);
             }
             else
             {
                 SetRemindTime(long.MaxValue);
             }
         });
    }
}

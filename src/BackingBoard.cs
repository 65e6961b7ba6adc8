/*
 * Polls Game.Instance every frame and redraws the board only when the level, challenge,
 * extra-correct count or infinite-mode scores it last drew have changed. For a normal level,
 * UpdateLevelInfo rebuilds one dot per challenge by cloning a template dot, and
 * UpdateChallengeInfo colours each dot as finished or unfinished. For the infinite level,
 * UpdateInfinite copies the current and best scores into text fields. The wind display state is
 * shared by UpdateWind, UpdateLevelInfo and Update, which spins the wind-speed graphic each frame.
 * Lock stops all further polling, and the ad-assist images are shown, marked as used and hidden
 * through an animator.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BackingBoard : MonoBehaviour
{
    [SerializeField]
    private Text m_levelText;
    [SerializeField]
    private GameObject m_dotPrefab;
    [SerializeField]
    private Material m_unfinishedChallengeMaterial;
    [SerializeField]
    private Color m_unfinishedChallengeColor;
    [SerializeField]
    private Material m_finishedChallengeMaterial;
    [SerializeField]
    private Color m_finishedChallengeColor;

    [SerializeField]
    private Color m_unusedAdAssistColor;
    [SerializeField]
    private Color m_usedAdAssistColor;

    [SerializeField]
    private Animator m_adAssistedAnimator;
    [SerializeField]
    private Image[] m_adAssistedImages;

    [SerializeField]
    private GameObject m_nextUpObject;

    [SerializeField]
    private Text m_currentInfiniteScoreText;
    [SerializeField]
    private Text m_bestInfiniteScoreText;

    [SerializeField]
    private string m_adAssistShowTrigger = "showExtras";
    [SerializeField]
    private string m_adAssistHideTrigger = "hideExtras";

    /// <summary>
    /// Extra dots to count as finished beyond the active challenge index. m_oldExtra holds the
    /// value last drawn, so a change makes Update redraw the dots.
    /// </summary>
    private int m_extraCorrect = 0;
    private int m_oldExtra = 0;

    private int m_currentInfiniteScore = 0;
    private int m_bestInfiniteScore = 0;

    /// <summary>
    /// Once Lock sets this, Update returns at once and the board stays frozen. Nothing in this
    /// class clears it.
    /// </summary>
    private bool m_locked = false;

    public void Awake()
    {
		// Draws the board once straight away rather than waiting for the first frame.
		Update();
        Game.Instance.OnLanguageChange += LanguageChange;
    }

    public void OnDestroy()
    {
        Game.Instance.OnLanguageChange -= LanguageChange;
    }

    public void LanguageChange()
    {
		// Fills the localized "Level" format with the 1-based level number, so m_level 0 shows as
		// level 1.
		m_levelText.text = string.Format(I2.Loc.ScriptLocalization.Get("Level"), m_level + 1);
    }

    /// <summary>
    /// -1 means nothing has been drawn yet, so the first Update sees a mismatch with any valid
    /// index and redraws.
    /// </summary>
    private int m_level = -1;
    private int m_challenge = -1;
    private List<GameObject> m_dots = new List<GameObject>();

	public Vector3 GetWorldPositionForDot(int dot)
    {
        // The index must be below the number of challenges in the active level, because one dot is
        // built per challenge.
        return m_dots[dot].transform.position;
    }

	public Vector3 GetWorldPositionForAssist(int dot)
	{
		return m_adAssistedImages[dot].transform.position;
	}

	public void SetExtraCorrect(int extra)
    {
        m_extraCorrect = extra;
    }

    public void Lock()
    {
        m_locked = true;
    }

    public void ShowAdAssist()
    {
        foreach(Image im in m_adAssistedImages)
        {
            im.color = m_unusedAdAssistColor;
        }

        m_adAssistedAnimator.SetTrigger(m_adAssistShowTrigger);
    }

    public void UseAdAssist(int index)
    {
        m_adAssistedImages[index].color = m_usedAdAssistColor;
    }

    public void HideAdAssist()
    {
        m_adAssistedAnimator.SetTrigger(m_adAssistHideTrigger);
    }

    public void OpenURL(string url)
    {
        Application.OpenURL(url);
    }

    [SerializeField]
    private GameObject m_windDisplay = null;
    [SerializeField]
    private GameObject m_windSpeed = null;
    [SerializeField]
    private GameObject m_windDirection = null;
    [SerializeField]
    public AnimationCurve m_spinSpeedCurve;
    [SerializeField]
    public float m_maxSpinInputVel = 3.0f;
    [SerializeField]
    public float m_windSpinFactor = 1.0f;

    private float m_windSpinSpeed = 0.0f;
    private bool m_windShowing = false;
    public void UpdateWind()
    {
        // Acts only on a change between zero and non-zero wind. Showing wind creates a "Wind"
        // child under the background if it is missing, and hiding wind destroys that child.
        if(Game.Instance.LevelManager.GetWindDirection().magnitude != 0.0f && !m_windShowing)
        {
            m_windDisplay.GetComponent<Animator>().SetTrigger("show");
            m_windShowing = true;
            if(Game.Instance.GetBackground().transform.FindChild("Wind") == null)
            {
                Game.Instance.CreateWindObject();
            }
        }
        else if(Game.Instance.LevelManager.GetWindDirection().magnitude == 0.0f && m_windShowing)
        {
            m_windDisplay.GetComponent<Animator>().SetTrigger("hide");
            m_windShowing = false;
            if(Game.Instance.GetBackground().transform.FindChild("Wind") != null)
            {
                GameObject.Destroy(Game.Instance.GetBackground().transform.FindChild("Wind").gameObject);
            }
        }
        

        Vector2 windDir = Game.Instance.LevelManager.GetWindDirection();
        // Vector2.Angle gives an unsigned angle from 0 to 180, and the sign comes from the z of
        // the cross product. For example, wind (1,0) gives 90 with cross z -1, so the arrow
        // rotates to -90 degrees and points right.
        m_windDirection.transform.localRotation = Quaternion.Euler(0, 0, (Vector2.Angle(Vector2.up, windDir) * Mathf.Sign(Vector3.Cross((Vector3)Vector2.up, (Vector3)(windDir)).z)));
        // Speed is normalised and clamped to 1 before the curve is read. For example, a magnitude
        // of 1.5 with a maximum of 3 evaluates the curve at 0.5.
        float spinFactor = windDir.magnitude / m_maxSpinInputVel;
        spinFactor = Mathf.Min(spinFactor, 1.0f);
        m_windSpinSpeed = m_windSpinFactor * m_spinSpeedCurve.Evaluate(spinFactor);

        Game.Instance.AdjustWind();
    }

    private void Update()
    {
        if (m_locked)
            return;

        if (Game.Instance == null || Game.Instance.LevelManager == null)
            return;

        if (Game.Instance.LevelManager.IsInfiniteLevel())
        {
            UpdateInfinite();
        }
        else
        {
            // A level change resets m_challenge to -1, so the challenge redraw below also runs in
            // the same frame.
            if(Game.Instance.LevelManager.ActiveLevelIndex != m_level)
            {
                UpdateLevelInfo();
            }
            if(Game.Instance.LevelManager.ActiveChallengeIndex != m_challenge || m_oldExtra != m_extraCorrect)
            {
                UpdateChallengeInfo();
            }
        }

        // Rotates by a fixed number of degrees each frame. m_windSpinFactor is applied here as
        // well as when m_windSpinSpeed was computed.
        if(m_windSpinSpeed != 0.0f)
            m_windSpeed.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, m_windSpeed.transform.localRotation.eulerAngles.z - m_windSpinSpeed * m_windSpinFactor);

    }

    private void UpdateLevelInfo()
    {
        m_level = Game.Instance.LevelManager.ActiveLevelIndex;
        // Forces UpdateChallengeInfo to recolour the freshly built dots.
        m_challenge = -1;

        m_levelText.text = string.Format(I2.Loc.ScriptLocalization.Get("Level"), m_level + 1);

        foreach (var obj in m_dots)
        {
            // Destroy takes effect at the end of the frame, and clearing the list means only the
            // new dots are tracked.
            GameObject.Destroy(obj);   
        }
        m_dots.Clear();

        for (int i = 0; i < Game.Instance.LevelManager.ActiveLevel.m_challenges.Count; ++i)
        {
            GameObject obj = GameObject.Instantiate(m_dotPrefab);
            // Clones sit under the template's own parent without keeping world position. Sibling
            // index 2+i keeps them in challenge order after the first two children.
            obj.transform.SetParent(m_dotPrefab.transform.parent, false);
            obj.transform.SetSiblingIndex(2 + i);

            obj.SetActive(true);
            m_dots.Add(obj);
        }

        // Shown on level indices 4, 9, 14 and so on (displayed levels 5, 10, 15), except the last
        // level before the infinite level index.
        bool shouldShowNextUp = m_level % 5 == 4;
        if(Game.Instance.LevelManager.ActiveLevelIndex == Game.Instance.InfiniteLevelIndex - 1) //Final level
        {
            shouldShowNextUp = false;
        }
        m_nextUpObject.SetActive(shouldShowNextUp);

        // m_windShowing is set before the call, so UpdateWind skips its show branch and only
        // refreshes direction and spin.
        if (Game.Instance.LevelManager.GetWindDirection().magnitude != 0.0f)
        {
            m_windDisplay.GetComponent<Animator>().SetTrigger("show");
            m_windShowing = true;
            UpdateWind();
        }
    }

    private void UpdateChallengeInfo()
    {    
        m_challenge = Game.Instance.LevelManager.ActiveChallengeIndex;
        m_oldExtra = m_extraCorrect;

        for (int i = 0; i < m_dots.Count; ++i)
        {
            Image im = m_dots[i].GetComponent<Image>();
            // Dot i counts as finished when i is below challenge + extra. For example, challenge 2
            // and extra 1 mark dots 0 to 2 as finished and the rest as unfinished.
            if (i >= m_challenge + m_extraCorrect)
            {
                im.material = m_unfinishedChallengeMaterial;
                im.color = m_unfinishedChallengeColor;
            }
            else
            {
                im.material = m_finishedChallengeMaterial;
                im.color = m_finishedChallengeColor;
            }
        }

        UpdateWind();
    }

    private void UpdateInfinite()
    {
        // Text is rewritten only when a score changes, and missing text fields are skipped.
        if(Game.Instance.GetCurrentInfiniteScore() != m_currentInfiniteScore)
        {
            m_currentInfiniteScore = Game.Instance.GetCurrentInfiniteScore();
            if(m_currentInfiniteScoreText != null)
            {
                m_currentInfiniteScoreText.text = m_currentInfiniteScore.ToString();
            }
        }

        if(Game.Instance.GetBestInfiniteScore() != m_bestInfiniteScore)
        {
            m_bestInfiniteScore = Game.Instance.GetBestInfiniteScore();
            if(m_bestInfiniteScoreText != null)
            {
                m_bestInfiniteScoreText.text = m_bestInfiniteScore.ToString();
            }
        }
    }
}

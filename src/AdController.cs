using UnityEngine;
using AudienceNetwork;



public class AdController : MonoBehaviour {

    [SerializeField]
    private string m_supersonicAppKey = "YOUR_SUPERSONIC_APP_KEY";
    [SerializeField]
    private string m_supersonicAppKeyAndroid = "YOUR_SUPERSONIC_APP_KEY_ANDROID";

    [SerializeField]
    [Tooltip("First level at which ads are shown (1-indexed)")]
    private int m_minLevel = 6;

    [SerializeField]
    [Tooltip("Sliding first challenge is worth this many points")]
    private float m_slideFirstChallenge = 1;
    [SerializeField]
    [Tooltip("Each challenge slide is worth this many points more than the previous challenge")]
    private float m_slidePtsIncrementPerChallenge = 1;
    [SerializeField]
    [Tooltip("Last challenge is worth this many bonus points")]
    private float m_slideBonusPtsLastChallenge = 2;
    [SerializeField]
    [Tooltip("Slide points are multiplied by this times number of challenges")]
    private float m_slideChallengeLengthMultiplier;

    [SerializeField]
    [Tooltip("Failing first challenge is worth this many points")]
    private float m_failFirstChallenge = 1;
    [SerializeField]
    [Tooltip("Each challenge fail is worth this many points more than the previous challenge")]
    private float m_failPtsIncrementPerChallenge = 1;
    [SerializeField]
    [Tooltip("Last fail is worth this many bonus points")]
    private float m_failBonusPtsLastChallenge = 2;
    [SerializeField]
    [Tooltip("Fail points are multiplied by this times number of challenges")]
    private float m_failChallengeLengthMultiplier;

    [SerializeField]
    [Tooltip("You need at least this many points to show an ad")]
    private int m_minPointsForAd = 30;
    [SerializeField]
    private float m_currentPoints;
    
    [SerializeField]
    private string m_facebookPlacement = "YOUR_PLACEMENT_ID";
    [SerializeField]
    private string m_facebookPlacementAndroid = "YOUR_PLACEMENT_ID_ANDROID";

    private bool m_success = false;
    private bool m_faceboookInterstialLoaded = false;
    public delegate void AdCallback(bool success);
    private AdCallback m_callback;

    private InterstitialAd interstitialAd;

    // Use this for initialization
    void Start () {
        Supersonic.Agent.start();
        string appKey = m_supersonicAppKey;
#if UNITY_ANDROID
        appKey = m_supersonicAppKeyAndroid;
#endif
        string userId = SystemInfo.deviceUniqueIdentifier;

        SupersonicEvents.onRewardedVideoInitSuccessEvent += new System.Action(RewardedVideoInitSuccessEvent);
        SupersonicEvents.onRewardedVideoInitFailEvent += new System.Action<SupersonicError>(RewardedVideoInitFailEvent);
        SupersonicEvents.onRewardedVideoAdOpenedEvent += new System.Action(RewardedVideoAdOpenedEvent);
        SupersonicEvents.onRewardedVideoAdRewardedEvent += new System.Action<SupersonicPlacement>(RewardedVideoAdRewardedEvent);
        SupersonicEvents.onRewardedVideoAdClosedEvent += new System.Action(RewardedVideoAdClosedEvent);

        Supersonic.Agent.initRewardedVideo(appKey, userId);
    }

    void RewardedVideoInitSuccessEvent()
    {
    }

    void RewardedVideoInitFailEvent(SupersonicError error)
    {
        Debug.Log("Init rewarded video error " + error.getDescription());
    }

    void RewardedVideoAdOpenedEvent()
    {
        m_success = false;
    }

    void RewardedVideoAdClosedEvent()
    {
        ResumeApp();
        // m_success is false if user didn't watch enough
        m_callback(m_success);
    }

    void RewardedVideoAdRewardedEvent(SupersonicPlacement placement)
    {
        m_success = true;
    }

    public void Show(AdCallback callback)
    {
        m_callback = callback;
        if (IsReadyAd())
        {
            PauseApp();
            Supersonic.Agent.showRewardedVideo();
        }
    }

    public void DebugResetNewLevel()
    {
        m_currentPoints = 0;
    }

    public void HalvePoints()
    {
        m_currentPoints /= 2.0f;
    }

    public void SubtractPoints()
    {
        m_currentPoints -= m_minPointsForAd;
        if (m_currentPoints < 0)
            m_currentPoints = 0;
    }

    public void AddSlide()
    {
        int challengeIndex = Game.Instance.LevelManager.ActiveChallengeIndex;
        float pts = m_slideFirstChallenge + (challengeIndex * m_slidePtsIncrementPerChallenge);
        if (challengeIndex == Game.Instance.LevelManager.GetChallengeCount - 1)
        {
            pts += m_slideBonusPtsLastChallenge;
        }
        pts *= 1 + (m_slideChallengeLengthMultiplier * Game.Instance.LevelManager.GetChallengeCount);
        m_currentPoints += pts;
    }

    public void AddFail()
    {
        int challengeIndex = Game.Instance.LevelManager.ActiveChallengeIndex;
        float pts = m_failFirstChallenge + (challengeIndex * m_failPtsIncrementPerChallenge);
        if (challengeIndex == Game.Instance.LevelManager.GetChallengeCount - 1)
        {
            pts += m_failBonusPtsLastChallenge;
        }
        pts *= 1 + (m_failChallengeLengthMultiplier * Game.Instance.LevelManager.GetChallengeCount);
        m_currentPoints += pts;
    }

    public bool SuggestAd()
    {
        if (Game.Instance.GetAdAssistChances() != 0) return false;
        

        if (Application.internetReachability == NetworkReachability.NotReachable) return false;

        if (!IsReadyAd())
            return false;

        if(Game.Instance.LevelManager.IsInfiniteLevel())
        {
            if (Game.Instance.GetCurrentInfiniteScore() <= 2)
                return false;
            else
                return true;
        }

        // never on first challenge
        if (Game.Instance.LevelManager.ActiveChallengeIndex == 0) return false;
        // never before minimum level
        if ((Game.Instance.LevelManager.ActiveLevelIndex+1) < m_minLevel) return false;
        

        
        return (m_currentPoints >= m_minPointsForAd);
    }

    public bool InterstitialLoaded
    {
        get { return m_faceboookInterstialLoaded; }
    }
    public void LoadFacebookInterstitialAd()
    {
        m_faceboookInterstialLoaded = false;

        string placement = m_facebookPlacement;
#if UNITY_ANDROID
        placement = m_facebookPlacementAndroid;
#endif
        var ad = new InterstitialAd(placement);

        // If this instance of interstitial ad was created previously then also there is no problem,
        // because the call Dispose() automatically delete the old instance
        if (interstitialAd != null)
            interstitialAd.Dispose();
        interstitialAd = ad;

        // Register the ad instance to this game object,
        // so the callback can execute in the Unity main thread
        interstitialAd.Register(this.gameObject);

        // Set delegates to get notified on changes or when the user interacts with the ad.
        interstitialAd.InterstitialAdDidLoad = delegate ()
        {
            Debug.Log("Interstitial ad loaded.");
            m_faceboookInterstialLoaded = true;
        };
        ad.InterstitialAdDidFailWithError = delegate (string error)
        {
            Debug.Log("Interstitial ad failed to load with error: " + error);
        };
        ad.InterstitialAdWillLogImpression = delegate ()
        {
            Debug.Log("Interstitial ad logged impression.");
        };
        ad.InterstitialAdDidClick = delegate ()
        {
            Debug.Log("Interstitial ad clicked.");
        };

        // Initiate the request to load the ad.
        interstitialAd.LoadAd();
    }

    public void ShowFacebookInterstitial()
    {
        if (m_faceboookInterstialLoaded)
        {
            interstitialAd.Show();
            PlayerPrefs.SetInt("Replay", 0);
            m_faceboookInterstialLoaded = false;
        }
    }

    public bool IsReadyAd()
    {
        return Supersonic.Agent.isRewardedVideoAvailable();
    }

    void PauseApp()
    {
        Game.Instance.IsMutedFromAdShowing = true;
    }
    void ResumeApp()
    {
        Game.Instance.IsMutedFromAdShowing = false;
    }

}

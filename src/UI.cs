/*
 * Drives the game's interface: level selection with press-and-hold auto-repeat, pausing and
 * resuming game time, the ad and in-app-purchase skip offers, screenshot sharing, Play Games
 * achievements and leaderboards, and the level-complete popup. Many public methods only forward to
 * the Game singleton, which owns the game state. Update advances the hold-to-scroll timer that
 * StartLeftTimer or StartRightTimer start and StopTimer clears. Billing data flows one way: Start
 * requests products, OnDidFinishProductsRequest caches them and sets m_gotProducts, and PauseTime
 * and PurchaseSkipLevel read the first cached product only after that flag is set. PauseTime and
 * ResumeTime change Time.timeScale, the camera blur and m_isPaused together, so IsPaused stays
 * accurate only when pausing goes through them.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using VoxelBusters.NativePlugins;
using I2.Loc;
using UnityStandardAssets.ImageEffects;
using System.Collections.Generic;
using GooglePlayGames;
using UnityEngine.UI;
using UnityEngine.Events;

using AlertDialogCompletion = VoxelBusters.NativePlugins.UI.AlertDialogCompletion;
using GameAnalyticsSDK;

public class UI : MonoBehaviour
{
    [SerializeField] private Animator m_tutorialHand;
    [SerializeField] private Animator m_watchAdAnimator;
    [SerializeField] private string m_tutorialStateName;
    [SerializeField] private Animator m_popupParent;
    [SerializeField] private string m_popupState;
    [SerializeField] private Canvas m_canvas;
    [SerializeField] private Animator m_pauseAnimator;
    [SerializeField] private GameObject[] m_shakeImages;
    [SerializeField] private GameObject m_newShakeImageParent;
    /// <summary>
    /// ShowNewShake destroys any object held here and clears the field before it refills the shake
    /// card.
    /// </summary>
    private GameObject m_newShakeShake;
    [SerializeField] private Text m_currentLevelText;
    [SerializeField] private UnityEvent m_onCelebrate;
    [SerializeField] private UnityEvent m_onShakeUnlock;
    [SerializeField] private UnityEvent m_onChallengeComplete;
    [SerializeField] private UnityEvent m_onFailChallengePop;
    [SerializeField] private GameObject m_tutorialExtra;
    [SerializeField] private GameObject m_blocker;
    [SerializeField] private GameObject m_menuButton;
    [SerializeField] private GameObject m_shareButton;
    [SerializeField] private Text m_adPriceText;
    [SerializeField] private Text m_buyPriceText;
    [SerializeField] private GameObject m_adIAPButton;
    [SerializeField] private Button m_pauseIAPButton;
    [SerializeField] private GameObject m_audioToggleImage;
    [SerializeField] private GameObject m_watchAdContainer;
    [SerializeField] private ShakeCard m_shakeCard;
    [SerializeField] private GameObject m_levelPerfectStar;
    [SerializeField] private GameObject m_levelPerfectStarNotComplete;
    [SerializeField] private Text m_popupDefaultText;
    [SerializeField] private Text m_popupPerfectText;
    [SerializeField] private GameObject m_popupPerfectStar;
    [SerializeField] public UnityEngine.UI.Image m_image;

    [SerializeField] public GameObject m_perfectObject;

    private bool m_isPaused;

    /// <summary>
    /// Zero-based index shown in the level selector, while the label shows it plus one.
    /// Previous/NextLevelSelect keep it between 0 and Game.Instance.GetMaxLevelVisited(), wrapping
    /// at both ends.
    /// </summary>
    private int m_currentLevelSelection;

    /// <summary>
    /// Hold-to-scroll state. Update checks left first, so left wins if both flags are set.
    /// m_levelsMoved counts the steps taken in the current hold and sets the repeat delay.
    /// </summary>
    private bool m_levelsGoingLeft;
    private bool m_levelsGoingRight;
    private int m_levelsMoved;
    /// <summary>
    /// Delay before the first automatic step. Both start methods reset it to this value.
    /// </summary>
    private float m_levelsGoingTimer = .7f;

    /// <summary>
    /// Becomes true only after a successful product request. m_regProductsList stays null until
    /// then, so every reader checks this flag first.
    /// </summary>
    private bool m_gotProducts = false;
    /// <summary>
    /// Each counter records how many times OptionsEntered or ShakeEntered has run.
    /// </summary>
    private int m_optionsEntered;
    private int m_shakeEntered;

    private BillingProduct[] m_regProductsList = null;

    public void DoTutorial()
    {
        m_tutorialHand.SetTrigger(m_tutorialStateName);
    }

    /// <summary>
    /// Starts a hold that steps backward. Update waits 0.7 seconds of unscaled time before the
    /// first step, so a short press that reaches StopTimer sooner produces no automatic step.
    /// </summary>
    public void StartLeftTimer()
    {
        m_levelsGoingLeft = true;
        m_levelsMoved = 0;
        m_levelsGoingTimer = .7f;
    }

    public void StartRightTimer()
    {
        m_levelsGoingRight = true;
        m_levelsMoved = 0;
        m_levelsGoingTimer = .7f;
    }

    public void StopTimer()
    {
        m_levelsGoingLeft = false;
        m_levelsGoingRight = false;
    }

    public void DoExtraTutorial()
    {
        m_tutorialExtra.SetActive(true);
        PauseTime();
    }

    public void ShowFacebookInterstitial()
    {
        Game.Instance.AdController.ShowFacebookInterstitial();
    }

    /// <summary>
    /// Syncs the selector to the active level. m_perfectObject is shown only when the saved
    /// "Perfect" string has exactly m_levelForInfinity characters and every one is '1'. For
    /// example, with m_levelForInfinity of 3, "111" shows it, while "101", "11" or a missing key
    /// leave it hidden.
    /// </summary>
    public void SetupCurrentLevel()
    {
        m_currentLevelSelection = Game.Instance.LevelManager.ActiveLevelIndex;
        UpdateLevelSelectText();

        bool allPerfected = false;

        //check perfect
        if (SaveManager.HasKey("Perfect"))
        {
            string perfectBoard = SaveManager.GetString("Perfect");
            if(perfectBoard.Length == Game.Instance.LevelManager.m_properties.m_levelForInfinity)
            {
                allPerfected = true;
                foreach(var c in perfectBoard)
                {
                    if(c != '1')
                    {
                        allPerfected = false;
                        break;
                    }
                }
            }
        }

        m_perfectObject.SetActive(allPerfected);
    }

    /// <summary>
    /// Index 4 displays "5". Exactly one of the two star objects is active, depending on whether
    /// that level was perfected.
    /// </summary>
    private void UpdateLevelSelectText()
    {
        m_currentLevelText.text = (m_currentLevelSelection+1).ToString();

        if(Game.Instance.LevelManager.HasUserPerfectedLevel(m_currentLevelSelection))
        {
            m_levelPerfectStar.SetActive(true);
            m_levelPerfectStarNotComplete.SetActive(false);
        }
        else
        {
            m_levelPerfectStar.SetActive(false);
            m_levelPerfectStarNotComplete.SetActive(true);
        }
    }

    /// <summary>
    /// Uses unscaled time so auto-repeat keeps working while PauseTime has set timeScale to 0.
    /// </summary>
    public void Update()
    {
        if(m_levelsGoingLeft || m_levelsGoingRight)
        {
            m_levelsGoingTimer -= Time.unscaledDeltaTime;
            if(m_levelsGoingTimer <= 0)
            {
                m_levelsMoved++;
                // The delay shrinks with each step and the divisor is capped at ten: step 1 waits
                // 0.2s, step 2 waits 0.1s, step 4 waits 0.05s, and step 10 onward waits 0.02s.
                // m_levelsMoved is incremented first, so the divisor is never zero.
                m_levelsGoingTimer = .2f / (m_levelsMoved > 10 ? 10 : m_levelsMoved);

                if(m_levelsGoingLeft)
                {
                    PreviousLevelSelect();
                }
                else
                {
                    NextLevelSelect();
                }
            }
        }
    }

    #region Level Select
    /// <summary>
    /// Wraps from the first level to the highest visited level instead of going negative.
    /// </summary>
    public void PreviousLevelSelect()
    {
        if (m_currentLevelSelection == 0)
        {
            m_currentLevelSelection = Game.Instance.GetMaxLevelVisited();
        }
        else
        {
            m_currentLevelSelection--;
        }

        UpdateLevelSelectText();
    }

    /// <summary>
    /// Wraps to 0 after the highest visited level, so the selector cycles only through levels the
    /// player has reached.
    /// </summary>
    public void NextLevelSelect()
    {
        if (m_currentLevelSelection == Game.Instance.GetMaxLevelVisited())
        {
            m_currentLevelSelection = 0;
        }
        else
        {
            m_currentLevelSelection++;
        }

        UpdateLevelSelectText();
    }

    /// <summary>
    /// Jumps to the chosen level and clears the ad-assist chances held by Game.
    /// </summary>
    public void ApplyLevelSelect()
    {
        Game.Instance.GoToLevel(m_currentLevelSelection);
        Game.Instance.ClearAdAssistChances();
    }
    #endregion

    #region Util
    public void ResetProgress()
    {
        Game.Instance.ResetProgress();
    }

    public void PlayFailSound()
    {
        m_onFailChallengePop.Invoke();
    }

    public void ShowMenuButton()
    {
        m_menuButton.SetActive(true);
    }

    public void HideMenuButton()
    {
        m_menuButton.SetActive(false);
    }

    public void GoToPublisherPage()
    {
        OpenURL("https://play.google.com/store/search?q=pub:Drasatec");
    }

    /// <summary>
    /// Does nothing when m_pauseAnimator is unassigned. Otherwise it hides the popup, triggers the
    /// newShake animation and pauses time before filling the card.
    /// </summary>
    public void ShowNewShake()
    {
        if(m_pauseAnimator != null)
        {
            HidePopup();
            m_pauseAnimator.SetTrigger("newShake");
            PauseTime();

            m_onShakeUnlock.Invoke();

            m_shakeCard.ClearImages();

            // Integer division groups levels into shakes, plus one. With a divisor of 10, level
            // index 19 gives 1 + 1 = 2. The result also indexes m_shakeImages, so that array needs
            // an entry at that position.
            int currentShake = Game.Instance.LevelManager.ActiveLevelIndex / Game.Instance.LevelManager.GetGroupDivisor() + 1;

            if(m_newShakeShake != null)
            {
                Destroy(m_newShakeShake);
                m_newShakeShake = null;
            }

            // The second argument is the active index plus two, so index 19 passes 21.
            m_shakeCard.Fill(currentShake, Game.Instance.LevelManager.ActiveLevelIndex+1+1, GetShakeImages()[currentShake]);
        }

    }

    public GameObject[] GetShakeImages()
    {
        return m_shakeImages;
    }
    #endregion
    #region LeaderBoards/Achievements
    //Screenshot
    IEnumerator TakeScreenshotInternal()
    {
        // Waits through two end-of-frame points so that a full frame rendered with the UI camera
        // disabled is complete before ReadPixels copies it.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        ShareSheet _shareSheet = new ShareSheet();
        // Picks one of four localized share texts. Random.Range with int arguments excludes the
        // upper bound, so the keys end in 1 to 4.
        _shareSheet.Text = ScriptLocalization.Get("Social Share " + UnityEngine.Random.Range(1, 5)) + " " + ScriptLocalization.Get("Social Hashtag");
        _shareSheet.URL = "http://bit.ly/1ULOhDp";

        Rect rect = new Rect(0, 0, Screen.width, Screen.height);

        // Crops the capture to a centered 16:9 region. At 1440x1080 the aspect is below 16:9, so
        // topBottom = 1080 - 810 = 270 and the rows kept run from 135 to 945. At 2400x1080 the
        // aspect is above 16:9, so leftRight = 2400 - 1920 = 480 and the columns kept run from 240
        // to 2160. An exact 16:9 screen keeps the whole frame.
        float sixteenByNine = 16f / 9f;
        float ourAspect = (float)Screen.width / Screen.height;

        if (ourAspect < sixteenByNine)
        {
            Debug.Log("Crop top and bottom");
            float topBottom = Screen.height - Screen.width / sixteenByNine;
            rect.min = new Vector2(0, topBottom/2f);
            rect.max = new Vector2(Screen.width, Screen.height - topBottom/2f);
        }
        else if (ourAspect > sixteenByNine)
        {
            Debug.Log("Crop left and right");
            float leftRight = Screen.width - Screen.height * sixteenByNine;

            rect.min = new Vector2(leftRight/2f, 0);
            rect.max = new Vector2(Screen.width-leftRight/2f, Screen.height);
        }

        Debug.Log(rect);

        // The float rectangle is truncated to integer texture dimensions, and the texture is RGB24
        // without mipmaps.
        Texture2D snapShot = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
        //Create a Rect the size of the Lassoed Region
        Rect lassoRectSS = new Rect(rect.xMin, rect.yMin, rect.width, rect.height);
        //Read the pixels from the current render, starting from the bottom left
        snapShot.ReadPixels(lassoRectSS, 0,0);
        //apply pixel changes
        snapShot.Apply();

        // Turns the UI camera back on right after the read, so the interface is missing only from
        // the captured frames.
        Game.Instance.UICamera.enabled = true;

        if (snapShot == null)
            yield break;

        _shareSheet.AttachImage(snapShot);

        GameAnalytics.NewDesignEvent("Share:Level");

        NPBinding.UI.SetPopoverPointAtLastTouchPosition();
        NPBinding.Sharing.ShowView(_shareSheet, FinishedSharing);
        Destroy(snapShot);
    }

    /// <summary>
    /// Completion callback that ShowView requires. The share result is ignored.
    /// </summary>
    void FinishedSharing(eShareResult _result)
    {

    }



    /// <summary>
    /// Hides the UI camera so the screenshot shows only the game view. The coroutine turns the
    /// camera back on after capturing.
    /// </summary>
    public void TakeScreenshot()
    {
        Game.Instance.UICamera.enabled = false;
        StartCoroutine(TakeScreenshotInternal());
    }
    #endregion

    #region Ads
    /// <summary>
    /// The ad/IAP button is hidden on the infinite level. The menu button stays hidden until
    /// AdWatched or a purchase turns it back on.
    /// </summary>
    public void ShowAd()
    {
        m_adIAPButton.SetActive(!Game.Instance.LevelManager.IsInfiniteLevel());
        m_menuButton.SetActive(false);

        if (m_pauseAnimator != null)
        {
            m_pauseAnimator.SetTrigger("showAd");
            PauseTime();
        }
    }

    public void WatchAd()
    {
        Game.Instance.AdController.Show(AdWatched);
    }

    /// <summary>
    /// Grants the assist only on success, but it always restores the menu button and dismisses the
    /// ad panel, so a failed or skipped ad still closes the offer.
    /// </summary>
    void AdWatched(bool success)
    {
        if (success)
        {
            Game.Instance.GiveAdAssist();
        }

        m_menuButton.SetActive(true);

        m_watchAdAnimator.SetTrigger("dismissAd");
    }
    #endregion

    #region Pause
    public bool IsPaused()
    {
        return m_isPaused;
    }
    #endregion

    #region Authentication

    /// <summary>
    /// Authentication callback. On success it clears the stored cancellation flag before opening
    /// the UI; on failure it does nothing.
    /// </summary>
    public void OpenAchievementsAfterAuthenticate(bool success)
    {
        if (success)
        {
            PlayerPrefs.DeleteKey("cancelledAuthentication");
            Social.ShowAchievementsUI();
        }
    }

    public void OpenLeaderboardsAfterAuthenticate(bool success)
    {
        if (success)
        {
            PlayerPrefs.DeleteKey("cancelledAuthentication");
            Social.ShowLeaderboardUI();
        }
    }
    #endregion

    #region Show leaderboard / achievements
    /// <summary>
    /// Authenticates first when needed, and the callback then opens the UI.
    /// </summary>
    public void OpenAchievements()
    {
        if(PlayGamesPlatform.Instance.IsAuthenticated())
        {
            Social.ShowAchievementsUI();
        }
        else
        {
            PlayGamesPlatform.Instance.Authenticate(OpenAchievementsAfterAuthenticate);
        }
    }

    public void OpenLeaderboards()
    {
        if(PlayGamesPlatform.Instance.IsAuthenticated())
        {
            Social.ShowLeaderboardUI();
        }
        else
        {
            PlayGamesPlatform.Instance.Authenticate(OpenLeaderboardsAfterAuthenticate);
        }
    }
    #endregion

    /// <summary>
    /// Asks for confirmation and, on Yes, sends the Android activity to the background with
    /// moveTaskToBack instead of ending the process. The pressed button is matched by its localized
    /// label, so both sides use the same localization key.
    /// </summary>
    public void AndroidQuit()
    {
        NPBinding.UI.ShowAlertDialogWithMultipleButtons(ScriptLocalization.Get("Exit"), ScriptLocalization.Get("Are you sure you want to quit the game?"), new string[] { ScriptLocalization.Get("Yes"), ScriptLocalization.Get("No") }, (string _buttonPressed) => {
            if (_buttonPressed == ScriptLocalization.Get("Yes"))
            {
                using (var unityPlayerActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    var currentActivity = unityPlayerActivity.GetStatic<AndroidJavaObject>("currentActivity");
                    currentActivity.Call<bool>("moveTaskToBack", true);
                }
            }
        });
    }

    public void SetLanguage(string language)
    {
        Game.Instance.SetLanguage(language);
    }

    #region Time
    /// <summary>
    /// Besides stopping time and enabling the camera blur, refreshes the pause screen: the audio
    /// icon, both price labels and whether the skip-level purchase button can be used.
    /// </summary>
    public void PauseTime()
    {
        m_isPaused = true;
        Time.timeScale = 0;
        Game.Instance.Camera.GetComponent<UnityStandardAssets.ImageEffects.BlurOptimized>().enabled = true;

        m_audioToggleImage.SetActive(Game.Instance.Muted);

        // Checks m_gotProducts first because m_regProductsList stays null until a product request
        // succeeds. An empty list leaves the price labels unchanged.
        if(m_gotProducts && m_regProductsList.Length > 0)
        {
            m_adPriceText.text = m_regProductsList[0].LocalizedPrice;
            m_buyPriceText.text = m_regProductsList[0].LocalizedPrice;
        }

        // The skip button is disabled on the infinite level and when the saved "Level" is above
        // the active index. A saved 7 with active index 5 disables it, and a saved 5 with active
        // index 5 enables it.
        if(Game.Instance.LevelManager.IsInfiniteLevel())
        {
            m_pauseIAPButton.interactable = false;
        }
        else if(SaveManager.HasKey("Level") && SaveManager.GetInt("Level") > Game.Instance.LevelManager.ActiveLevelIndex)
        {
            m_pauseIAPButton.interactable = false;
        }
        else
        {
            m_pauseIAPButton.interactable = true;
        }
    }

    public void DisableMenuButton()
    {
        m_menuButton.GetComponent<Button>().interactable = false;
        m_shareButton.GetComponent<Button>().interactable = false;
    }

    public void EnableMenuButton()
    {
        m_menuButton.GetComponent<Button>().interactable = true;
        m_shareButton.GetComponent<Button>().interactable = true;
    }

    /// <summary>
    /// Stores the new mute state as 1 or 0 under "Muted" and updates the icon to match.
    /// </summary>
    public void ToggleAudio()
    {
        Game.Instance.Muted = !Game.Instance.Muted;
        PlayerPrefs.SetInt("Muted", Game.Instance.Muted ? 1 : 0);
        m_audioToggleImage.SetActive(Game.Instance.Muted);
    }

    /// <summary>
    /// Undoes PauseTime. It also unloads unused assets and sets the UI camera viewport to 0.99 of
    /// the screen width and height.
    /// </summary>
    public void ResumeTime()
    {
        m_isPaused = false;
        Time.timeScale = 1;
        Game.Instance.Camera.GetComponent<UnityStandardAssets.ImageEffects.BlurOptimized>().enabled = false;

        Resources.UnloadUnusedAssets();

        Game.Instance.UICamera.rect = new Rect(0, 0, .99f, .99f);
    }
    #endregion
    public void RequestBillingProducts()
    {
        Debug.Log("Request billing!");
        NPBinding.Billing.RequestForBillingProducts(NPSettings.Billing.Products);
    }

    #region Billing
    /// <summary>
    /// These subscriptions are paired with the ones in OnDisable, so a disabled UI receives no
    /// billing callbacks.
    /// </summary>
    void OnEnable()
    {
        Debug.Log("Register for callbacks");
        Billing.DidFinishProductsRequestEvent += OnDidFinishProductsRequest;
        Billing.DidReceiveTransactionInfoEvent += OnDidFinishTransaction;
    }

    void OnDisable()
    {
        Debug.Log("Remove for callbacks");
        Billing.DidFinishProductsRequestEvent -= OnDidFinishProductsRequest;
        Billing.DidReceiveTransactionInfoEvent -= OnDidFinishTransaction;
    }

    /// <summary>
    /// Products are requested once, at Start. Until the callback arrives, prices are not refreshed
    /// and PurchaseSkipLevel does nothing.
    /// </summary>
    public void Start()
    {
        RequestBillingProducts();
    }

    public int GetOptionsEntered()
    {
        return m_optionsEntered;
    }

    /// <summary>
    /// The counter is never reset here, so the Game debug call runs on the third call and on every
    /// call after it.
    /// </summary>
    public void OptionsEntered()
    {
        m_optionsEntered++;
        if(m_optionsEntered >= 3)
        {
            Game.Instance.DebugRemove();
        }
    }
    public int GetShakeEntered()
    {
        return m_shakeEntered;
    }
    public void ShakeEntered()
    {
        m_shakeEntered++;
        if(m_shakeEntered >= 3)
        {
            Game.Instance.DebugRemoveBB();
        }
    }

    /// <summary>
    /// Raises the did finish transaction event.
    /// </summary>
    /// <param name="_transactionList">_transaction list.</param>
    /// <param name="_error">_error.</param>
    void OnDidFinishTransaction(BillingTransaction[] _transactionList, string _error)
    {
        // A transaction counts when its verification succeeded or was not checked. A purchase
        // hides the blocker, dismisses the ad panel if its container is active (otherwise the
        // pause panel), restores the menu button and completes the level. Restored transactions
        // are skipped, while failed transactions and failed verification show a localized failure
        // dialog.
        if(_transactionList != null)
        {
            foreach(var transaction in _transactionList)
            {
                if(transaction.VerificationState == eBillingTransactionVerificationState.SUCCESS || transaction.VerificationState == eBillingTransactionVerificationState.NOT_CHECKED)
                {
                    if(transaction.TransactionState == eBillingTransactionState.PURCHASED)
                    {
                        Debug.Log("Bought!");
                        m_blocker.SetActive(false);

                        if(m_watchAdContainer.gameObject.activeSelf)
                        {
                            m_watchAdAnimator.SetTrigger("dismissAd");
                        }
                        else
                        {
                            m_watchAdAnimator.SetTrigger("dismissPause");
                        }

                        if(m_menuButton != null)
                        {
                            m_menuButton.SetActive(true);
                        }

                        Game.Instance.LevelComplete();

                        continue;
                    }
                    else if(transaction.TransactionState == eBillingTransactionState.RESTORED)
                    {
                        continue;
                    }
                    else if(transaction.TransactionState == eBillingTransactionState.FAILED)
                    {
                        NativeDialog.ShowDialog("Slide the Shakes", ScriptLocalization.Get("Purchase Failed"), ScriptLocalization.Get("OK"));
                    }
                }
                else if(transaction.VerificationState == eBillingTransactionVerificationState.FAILED)
                {
                    NativeDialog.ShowDialog("Slide the Shakes", ScriptLocalization.Get("Purchase Failed"), ScriptLocalization.Get("OK"));
                }
            }
        }

        // Runs even for a null list, so the blocker raised by PurchaseSkipLevel is cleared
        // whatever the outcome.
        m_blocker.SetActive(false);
    }

    /// <summary>
    /// Raises the did finish products request event.
    /// </summary>
    /// <param name="_regProductsList">_reg products list.</param>
    /// <param name="_error">_error.</param>
    void OnDidFinishProductsRequest(BillingProduct[] _regProductsList, string _error)
    {
        // On error the earlier cache and flag are left as they were. On success even an empty list
        // sets m_gotProducts, which is why readers also check Length > 0.
        if(_error == null)
        {
            Debug.Log("Got " + _regProductsList.Length + " products!");

            if(_regProductsList.Length > 0)
            {
                Debug.Log("It's " + _regProductsList[0].Name);
            }

            m_regProductsList = _regProductsList;
            m_gotProducts = true;
        }
        else
        {
            Debug.Log("Error getting products");
        }
    }

    /// <summary>
    /// Buys only the first cached product and raises the blocker, which OnDidFinishTransaction
    /// clears.
    /// </summary>
    public void PurchaseSkipLevel()
    {
        if(m_gotProducts && m_regProductsList.Length > 0)
        {
            m_blocker.SetActive(true);
            NPBinding.Billing.BuyProduct(m_regProductsList[0].ProductIdentifier);
        }
    }
    #endregion


    #region Challenges
    public void HidePopup()
    {
        // Looks up the child by the exact name "PopUp" under m_popupParent.
        m_popupParent.transform.FindChild("PopUp").gameObject.SetActive(false);
    }

    public void FinishChallenge()
    {
        m_onChallengeComplete.Invoke();
    }

    /// <summary>
    /// Shows the completion popup with either the perfect text and star or the default text, then
    /// places it over worldPos.
    /// </summary>
    public void ShowPopup(Vector3 worldPos)
    {
        m_popupParent.SetTrigger(m_popupState);

        m_popupDefaultText.gameObject.SetActive(!Game.Instance.LevelManager.IsCurrentLevelPerfect());
        m_popupPerfectText.gameObject.SetActive(Game.Instance.LevelManager.IsCurrentLevelPerfect());
        m_popupPerfectStar.gameObject.SetActive(Game.Instance.LevelManager.IsCurrentLevelPerfect());

        var CanvasRect = m_canvas.GetComponent<RectTransform>();

        m_onCelebrate.Invoke();

        // Converts the world point to viewport space (0 to 1), then to canvas units measured from
        // the canvas center. This places the popup correctly when its anchors sit at the center.
        // On an 800x600 canvas, viewport point (0.75, 0.5) gives (200, 0).
        Vector2 ViewportPosition=Game.Instance.Camera.WorldToViewportPoint(worldPos);
        Vector2 WorldObject_ScreenPosition=new Vector2(
            ((ViewportPosition.x*CanvasRect.sizeDelta.x)-(CanvasRect.sizeDelta.x*0.5f)),
            ((ViewportPosition.y*CanvasRect.sizeDelta.y)-(CanvasRect.sizeDelta.y*0.5f)));
        m_popupParent.gameObject.GetComponent<RectTransform>().anchoredPosition = WorldObject_ScreenPosition;
    }
    #endregion

    public void OpenURL(string url)
    {
        Application.OpenURL(url);
    }
}

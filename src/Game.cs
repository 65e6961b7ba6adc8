/*
 * Runs the whole game loop of a slide-the-drink game as one Unity component. Awake removes stray
 * root objects, restores saved progress and settings, and builds the level manager, background,
 * backing board, UI, audio and ad objects. Each frame, Update turns a horizontal drag into a
 * launch force on the Milkshake. It then drives a State machine through sliding, retrying, losing
 * progress, moving to the next challenge, wiping one level's scenery off for the next, and showing
 * ads. Other components reach the shared objects through the static Instance. Progress is kept
 * through SaveManager and PlayerPrefs and reported through the Social API.
 */
using UnityEngine;
using System.Collections;
using VoxelBusters.NativePlugins;
using I2.Loc;
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using ArabicSupport;
using System;
using Supersonic;

public class Game : MonoBehaviour
{
	/// <summary>
	/// Level index used as the infinite mode. Awake compares the saved level against it.
	/// KickOffBackgroundLoader and Update treat the level just before it (174 with this value) as
	/// the entry point, which loads a random challenge.
	/// </summary>
	private int m_infiniteLevelIndex = 175;

	public int InfiniteLevelIndex
	{
		get { return m_infiniteLevelIndex; }
	}

	#region Achievements

	/// <summary>
	/// Declares a native entry point bound with DllImport("__Internal"), so the symbol is resolved
	/// from code linked into the app itself rather than from a separate library.
	/// </summary>
	public static class achievements
	{
		/// <summary>
		/// Report achievement progress based on its Global unique Identifier and progress value
		/// </summary>
		/// <param name="achievementID">Achievement Global unique Identifier</param>
		/// <param name="progress">Progress (100 = 100%)</param>
		[System.Runtime.InteropServices.DllImport("__Internal")]
		public static extern void _ReportAchievement( string achievementID, float progress );
	}

	#endregion

	/// <summary>
	/// Assigned in Awake and returned by Instance; if more than one Game runs Awake, the last one
	/// wins.
	/// </summary>
	private static Game m_instance;

	/// <summary>
	/// An empty string means no language has been chosen; SetLanguage stores any value here, even
	/// one the localization manager lacks.
	/// </summary>
	private string m_language = string.Empty;
	public delegate void LanguageChangeAction();
	/// <summary>
	/// Raised only when SetLanguage switches to a language that LocalizationManager reports it has.
	/// </summary>
	public event LanguageChangeAction OnLanguageChange;

	[SerializeField]
	private LevelManager m_levelManagerPrefab;
	/// <summary>
	/// Runtime copy of the prefab, made in Awake before any LevelManager call; every LevelManager
	/// access in this class goes through it.
	/// </summary>
	private LevelManager m_levelManager;
	[SerializeField]
	private Milkshake m_milkshake;
	[SerializeField]
	private UI m_UIPrefab;
	private UI m_UI;
	[SerializeField]
	private GameObject m_splashScreenPrefab;

	[SerializeField]
	private BackingBoard m_backingBoardPrefab;
	[SerializeField]
	private BackingBoard m_backingBoardInfinitePrefab;
	private BackingBoard m_backingBoard;

	/// <summary>
	/// While a level transition runs, the outgoing board is kept here and slid away beside the new
	/// m_backingBoard, then destroyed in NextLevelBackgroundOff.
	/// </summary>
	private BackingBoard m_previousBackingBoard;

	/// <summary>
	/// Rest position of the board; CheckInput adds the parallax shift to it and CheckZoomingBack
	/// eases back to it.
	/// </summary>
	private Vector3 m_backingBoardStart;

	[SerializeField]
	private GameObject m_masterAudioPrefab;

	[SerializeField]
	private GameObject m_rightArrowPrefab;
	private GameObject m_rightArrow;
	private Animator m_rightArrowAnimator;
	/// <summary>
	/// Sprite of the arrow's "PowerBacking" child; CheckInput tints it from m_arrowColorGradient by
	/// pull fraction.
	/// </summary>
	private SpriteRenderer m_hackRightArrowBackingSprite;
	/// <summary>
	/// Filled in Awake after the arrow is built; CheckInput moves every child to the same random
	/// offset to shake the arrow.
	/// </summary>
	private Transform[] m_rightArrowChildren;

	[SerializeField]
	private GameObject m_backgroundPrefab;

	/// <summary>
	/// Duration in seconds and vertical distance of the outgoing background and board slide in
	/// NextLevelBackgroundOff.
	/// </summary>
	[SerializeField]
	private float m_backgroundOffTime = 0.3f;
	[SerializeField]
	private float m_backgroundOffDistance = -15;

	/// <summary>
	/// The bar (the level manager's transform) waits m_barOffTimeOffset seconds, then slides
	/// m_barOffDistance along x over m_barOffTime. With the defaults the wipe ends 1 + 0.3 = 1.3
	/// seconds after it starts.
	/// </summary>
	[SerializeField]
	private float m_barOffTime = 0.3f;
	[SerializeField]
	private float m_barOffDistance = -15;
	[SerializeField]
	private float m_barOffTimeOffset = 1;

	/// <summary>
	/// Props drop by m_propsOffDistance over m_propsOffTime, counted from the start of
	/// NextLevelBarOff and so overlapping the bar's delay.
	/// </summary>
	[SerializeField]
	private float m_propsOffDistance = 10;
	[SerializeField]
	private float m_propsOffTime = 0.3f;

	private GameObject m_background;
	private GameObject m_previousBackground;
	private Vector3 m_backgroundStart;

	[SerializeField]
	private AudioController m_audioControllerPrefab;
	private AudioController m_audioController;

	[SerializeField]
	private UIRateItNow m_rateItNowPrefab;
	private UIRateItNow m_rateItNow;

	[SerializeField]
	private AdController m_adControllerPrefab;
	private AdController m_adController;

	/// <summary>
	/// Seconds MilkshakeResetting takes to glide the drink back to m_milkshakeStart.
	/// </summary>
	[SerializeField]
	private float m_milkshakeChallengeResetTime = 1f;

	/// <summary>
	/// Drag length in world units that counts as full power. Pull divided by this value is the 0 to
	/// 1 input to every curve and gradient in CheckInput.
	/// </summary>
	[SerializeField]
	private float m_maxWorldPull = 5f;
	/// <summary>
	/// A release whose touch began left of m_leftTutorialZone, and within half of
	/// m_topTutorialZoneSize above or below the drink, opens the tutorial instead of launching.
	/// </summary>
	[SerializeField]
	private float m_leftTutorialZone = 1f;
	[SerializeField]
	private float m_topTutorialZoneSize = 1f;
	/// <summary>
	/// Launch force at full pull; the actual force is this times m_powerCurve at the pull fraction.
	/// </summary>
	[SerializeField]
	private float m_maxForce = 800f;
	/// <summary>
	/// Camera x shift when m_cameraMoveCurve returns 1; the background and board move by this shift
	/// times m_backgroundParallax.
	/// </summary>
	[SerializeField]
	private float m_maxCamera = 1f;
	/// <summary>
	/// Fraction of the remaining gap closed each frame in CheckZoomingBack; with 0.3 one frame
	/// leaves 70% of the gap.
	/// </summary>
	[SerializeField]
	private float m_cameraSnapBack = 0.3f;
	/// <summary>
	/// Extra orthographic size at full curve value; with 1.1 the view grows to 2.1 times its rest
	/// size.
	/// </summary>
	[SerializeField]
	private float m_maxCameraZoom = 1.1f;
	/// <summary>
	/// Releases whose absolute pull is below this count as taps; every third tap opens the
	/// tutorial.
	/// </summary>
	[SerializeField]
	private float m_deadZoneSize = 0.05f;
	/// <summary>
	/// Published to every shader as the global texture _ShadowTex in Awake.
	/// </summary>
	[SerializeField]
	private Texture2D m_shadowTexture;
	[SerializeField]
	private float m_backgroundParallax = 1f;
	[SerializeField]
	private float m_foregroundParallax = 1f;
	[SerializeField]
	private AnimationCurve m_backgroundOffCurve;
	[SerializeField]
	private AnimationCurve m_barOffCurve;
	[SerializeField]
	private AnimationCurve m_propsOffCurve;
	/// <summary>
	/// Seconds elapsed in the current MilkshakeResetting glide, clamped to
	/// m_milkshakeChallengeResetTime and zeroed when the glide ends.
	/// </summary>
	private float m_milkshakeCurrentResetTime;
	/// <summary>
	/// Where the drink rests for the current challenge; set by RecreateMilkshake and
	/// UpdateMilkshakeStart, and used as the end point of the reset glide.
	/// </summary>
	private Vector3 m_milkshakeStart;

	/// <summary>
	/// Position recorded by TurnOffMilkshakeCollision or LevelComplete. It is where the reset glide
	/// starts and what the bar wipe offsets the drink from.
	/// </summary>
	private Vector3 m_milkshakeResetStart;
	private float m_milkshakeResetAngleStart;
	/// <summary>
	/// True when the glide leads into the next challenge (LevelManager.NextLevel at the end), false
	/// when it retries the same challenge.
	/// </summary>
	private bool m_milkshakeResetIsNew;
	[SerializeField]
	private AnimationCurve m_milkshakeResetCurve;
	[SerializeField]
	private GameObject m_popEffect;
	[SerializeField]
	private GameObject m_failEffect;
	[SerializeField]
	private AnimationCurve m_cameraMoveCurve;
	[SerializeField]
	private AnimationCurve m_powerCurve;
	[SerializeField]
	private Gradient m_arrowColorGradient;
	[SerializeField]
	private AnimationCurve m_rightArrowShakeCurve;
	/// <summary>
	/// Pull distance at which the arrow animator and power bar pop in; this happens once per drag.
	/// </summary>
	[SerializeField]
	private float m_rightArrowMinPopin = 0.1f;
	[SerializeField]
	private float m_rightArrowShakeForce = 0.5f;

	/// <summary>
	/// Dots still to remove in RemovingChallengeProgress; one goes every m_waitBeforeChallengeFail
	/// seconds.
	/// </summary>
	private int m_popsLeft;

	/// <summary>
	/// These delays are written into m_stateTimer, which holds back the state switch in Update
	/// until it reaches zero.
	/// </summary>
	[SerializeField]
	private float m_waitBeforeChallengeTransition = 0.7f;
	[SerializeField]
	private float m_waitAfterGlassSmash = 0.5f;
	[SerializeField]
	private float m_waitBeforeChallengeFinal = 1.5f;
	[SerializeField]
	private float m_waitBeforeChallengeFail = 0.7f;
	[SerializeField]
	private GameObject m_breakParticle;
	/// <summary>
	/// Counts down from m_screenShakeTime in DoScreenShake after a crash.
	/// </summary>
	private float m_currentShakeTime;
	[SerializeField]
	private float m_screenShakeTime = 1f;
	[SerializeField]
	private float m_screenShakeAmplitude = 1f;
	[SerializeField]
	private AnimationCurve m_screenShakeCurve;

	/// <summary>
	/// Achievements and the rate-it prompt only run when this is set.
	/// </summary>
	[SerializeField]
	private bool m_shippingBuild;
	/// <summary>
	/// Pull-back sound steps already played during the current drag; reset to 0 on release.
	/// </summary>
	private int m_currentPullbackBits;
	/// <summary>
	/// Set by LevelComplete when the finished level is below the furthest level reached. While set,
	/// the new-shake reveal is skipped when the timer expires.
	/// </summary>
	private bool m_supressNewShake;
	/// <summary>
	/// Incremented on each application pause; OpenSpecialURLInternal compares it to tell whether
	/// the first URL left the app.
	/// </summary>
	private int m_leftAppCount = 0;

	/// <summary>
	/// Number of ResetProgress calls, persisted under "Reset".
	/// </summary>
	private int m_resetCount = 0;
	/// <summary>
	/// Set on a real crash so the next RecreateMilkshake plays the spawn effect even though a drink
	/// already existed.
	/// </summary>
	private bool m_needSpawn;
	/// <summary>
	/// One-shot flag: the next RecreateMilkshake that builds a drink calls FillUp and clears it.
	/// </summary>
	private bool m_dontFillup;
	/// <summary>
	/// Retries granted after an ad. While above zero, a crash spends one and retries instead of
	/// losing progress.
	/// </summary>
	private int m_adAssistChances = 0;

	/// <summary>
	/// Lifetime slide count, persisted under "Slides" and reported to a leaderboard.
	/// </summary>
	private int m_totalSlides = 0;

	private DarkTonic.MasterAudio.PlaySoundResult m_windAudio;
	/// <summary>
	/// Tracks whether this class started the wind sound; AdjustWind also checks the variation's
	/// IsPlaying, so a sound that ended on its own is restarted.
	/// </summary>
	private bool m_windAudioPlaying;

	/// <summary>
	/// Flow: WaitingForDrop goes to Idle once the drink lands, and Idle goes to Sliding on launch.
	/// Sliding leads to MilkshakeResetting (retry), NextChallenge, NextLevelBarOff, ShowAd or
	/// RemovingChallengeProgress. ShowAd goes to WaitForAd. NextChallenge goes to
	/// MilkshakeResetting. NextLevelBarOff goes to NextLevelBackgroundOff through
	/// KickOffBackgroundLoader. The rest end in WaitingForDrop.
	/// </summary>
	private enum State
	{
		WaitingForDrop,
		Idle,
		Sliding,
		RemovingChallengeProgress,
		MilkshakeResetting,
		NextChallenge,
		NextLevelBarOff,
		NextLevelBackgroundOff,
		ShowAd,
		WaitForAd,
	};

	private State m_state;
	/// <summary>
	/// While positive, Update only counts this down and skips the state switch, debug keys
	/// included. That is how every pause between states is timed.
	/// </summary>
	private float m_stateTimer;

	private int m_currentInfiniteScoreAmount;
	private int m_bestInfiniteScoreAmount;

	public int GetCurrentInfiniteScore()
	{
		return m_currentInfiniteScoreAmount;
	}

	public int GetBestInfiniteScore()
	{
		return m_bestInfiniteScoreAmount;
	}

	public void SetBestInfiniteScore(int value)
	{
		m_bestInfiniteScoreAmount = value;
	}

	/// <summary>
	/// Raises the run score and, when it passes the best, saves "infBest" and reports it if signed
	/// in. For example, current 4 and best 4 become 5 and 5, with 5 saved.
	/// </summary>
	public void AddInfiniteScore()
	{
		m_currentInfiniteScoreAmount++;

		if (m_bestInfiniteScoreAmount < m_currentInfiniteScoreAmount)
		{
			m_bestInfiniteScoreAmount = m_currentInfiniteScoreAmount;
			SaveManager.SetInt("infBest", m_bestInfiniteScoreAmount);
			if (Social.localUser.authenticated)
				Social.ReportScore(m_bestInfiniteScoreAmount, "LEADERBOARD_ID_INFINITE", null);
		}
	}

	/// <summary>
	/// Only the current run is cleared; the best score stays.
	/// </summary>
	public void ResetInfiniteScore()
	{
		m_currentInfiniteScoreAmount = 0;
	}

	public Camera Camera
	{
		get { return m_mainCamera; }
	}

	public Camera UICamera
	{
		get { return m_UICamera; }
	}

	public AudioController AudioController
	{
		get { return m_audioController; }
	}

	/// <summary>
	/// The order matters. At this point the Muted setter changes volumes only if a MasterAudio
	/// object already exists; the flag is applied by UpdateToDesiredVolume after the MasterAudio
	/// prefab is made. SaveManager.Initialise comes before any SaveManager read, and the level
	/// manager before any LevelManager call.
	/// </summary>
	void Awake()
	{
		m_instance = this;

		if (PlayerPrefs.HasKey("Language") && PlayerPrefs.GetString("Language") != string.Empty)
		{
			SetLanguage(PlayerPrefs.GetString("Language"));
		}

		if (PlayerPrefs.HasKey("Muted"))
		{
			Muted = PlayerPrefs.GetInt("Muted") == 1;
		}

		// Each pass looks up the cameras by name and destroys the first root object not on the
		// allowed list, then starts over. The loop ends only after a full pass destroys nothing.
		while (true)
		{
			var everythingFine = true;
			foreach (GameObject gameObject in FindObjectsOfType(typeof(GameObject)))
			{
				if (gameObject.transform.root == gameObject.transform && gameObject.name == "Main Camera")
				{
					m_mainCamera = gameObject.GetComponent<Camera>();
				}

				if (gameObject.transform.root == gameObject.transform && gameObject.name == "UI Camera")
				{
					m_UICamera = gameObject.GetComponent<Camera>();
				}

				if (gameObject.transform.root == gameObject.transform &&
				    gameObject.name != "Game" &&
				    gameObject.name != "Main Camera" &&
				    gameObject.name != "SupersonicEvents" &&
				    gameObject.name != "UI Camera" &&
				    gameObject.name != "Directional light" &&
				    gameObject.name != "GameAnalytics")
				{
					DestroyImmediate(gameObject);
					everythingFine = false;
					break;
				}
			}
			if (everythingFine) break;
		}
		Application.targetFrameRate = 60;

		SaveManager.Initialise();

		if (SaveManager.HasKey("Reset"))
		{
			m_resetCount = SaveManager.GetInt("Reset");
		}

		Shader.SetGlobalTexture("_ShadowTex", m_shadowTexture);

		m_levelManager = Instantiate(m_levelManagerPrefab);

		if (SaveManager.HasKey("Perfect"))
		{
			LevelManager.MergePerfects(SaveManager.GetString("Perfect"));
		}

		// The saved level is clamped to the last index; for example, a saved 200 with 176 levels
		// becomes 175.
		if (SaveManager.HasKey("Level"))
		{
			m_maxLevelVisited = SaveManager.GetInt("Level");
			if (m_maxLevelVisited >= LevelManager.m_levels.Count)
			{
				m_maxLevelVisited = LevelManager.m_levels.Count - 1;
			}
		}

		if (SaveManager.HasKey("Slides"))
		{
			m_totalSlides = SaveManager.GetInt("Slides");
		}

		m_rateItNow = Instantiate(m_rateItNowPrefab);

		m_adController = Instantiate(m_adControllerPrefab);

		// The infinite level is loaded with a random challenge rather than in order.
		if (m_maxLevelVisited == m_infiniteLevelIndex)
		{
			LevelManager.PickRandomChallenge();
			LevelManager.LoadLevel(m_maxLevelVisited, LevelManager.NextRandomLevel());
		}
		else
		{
			LevelManager.LoadLevel(m_maxLevelVisited);
		}
		LevelManager.SetColors(true);

		m_background = Instantiate(LevelManager.GetBackgroundPrefab(m_backgroundPrefab));
		m_background.transform.rotation = Quaternion.Euler(0, 0, LevelManager.GetCameraAngle());
		Instantiate(m_masterAudioPrefab);

		// The audio controller must exist before CreateWindObject, because AdjustWind asks it for
		// the wind pitch.
		m_audioController = Instantiate(m_audioControllerPrefab);

		CreateWindObject();

		LevelManager.CreateBackgroundProps(m_background);
		m_backgroundStart = m_background.transform.localPosition;

		// The best infinite score is read from "infBest" only when the loaded level is the
		// infinite one.
		if (Instance.LevelManager.IsInfiniteLevel() && SaveManager.HasKey("infBest"))
		{
			m_bestInfiniteScoreAmount = SaveManager.GetInt("infBest");
		}

		if (LevelManager.IsInfiniteLevel())
		{
			m_backingBoard = Instantiate(m_backingBoardInfinitePrefab);
		}
		else
		{
			m_backingBoard = Instantiate(m_backingBoardPrefab);
		}
		m_backingBoard.transform.rotation = Quaternion.Euler(0, 0, LevelManager.GetCameraAngle());
		m_backingBoardStart = m_backingBoard.transform.localPosition;

		m_UI = Instantiate(m_UIPrefab);
		m_UI.GetComponent<Canvas>().worldCamera = m_UICamera;

		m_rightArrow = Instantiate(m_rightArrowPrefab);
		m_rightArrowAnimator = m_rightArrow.GetComponent<Animator>();
		m_hackRightArrowBackingSprite = m_rightArrow.transform.FindChild("PowerBacking").GetComponent<SpriteRenderer>();
		// The array is only sized here; it is filled at the end of Awake from the arrow's children
		// in order.
		m_rightArrowChildren = new Transform[m_rightArrow.transform.childCount];

		// Applies the mute and ad-mute flags now that the MasterAudio prefab exists.
		UpdateToDesiredVolume();

		Instantiate(m_splashScreenPrefab);

		for (int i = 0; i < m_rightArrowChildren.Length; i++)
		{
			m_rightArrowChildren[i] = m_rightArrow.transform.GetChild(i);
		}
	}

	/// <summary>
	/// Points the background's "Wind" child along the wind. The angle from +x is unsigned, so the
	/// sign comes from the z of the cross product. For example, wind (0,-1) gives an angle of 90
	/// and z = -1, so a rotation of -90. Zero wind stops the sound; otherwise the pitch follows the
	/// wind's magnitude.
	/// </summary>
	public void AdjustWind()
	{
		Vector2 currentWind = Instance.LevelManager.GetWindDirection();

		if (GetBackground().transform.FindChild("Wind") != null)
			GetBackground().transform.FindChild("Wind").transform.localRotation = Quaternion.Euler(0,0,Mathf.Sign(Vector3.Cross(Vector2.right, currentWind).z) * Vector2.Angle(Vector2.right, currentWind));


		if (currentWind.magnitude == 0)
		{
			StopWindSound();
		}
		else
		{

			
			if (!m_windAudioPlaying || !m_windAudio.ActingVariation.IsPlaying)
			{
				m_windAudio = DarkTonic.MasterAudio.MasterAudio.PlaySound(AudioController.m_windSoundName);
				m_windAudioPlaying = true;
			}
			
			m_windAudio.ActingVariation.VarAudio.pitch = Instance.AudioController.GetPitchForWind(currentWind.magnitude);

		}
	}

	/// <summary>
	/// Stops the sound only when this class started it and it is still playing.
	/// </summary>
	public void StopWindSound()
	{
		if (m_windAudioPlaying && m_windAudio.ActingVariation.IsPlaying)
		{
			m_windAudio.ActingVariation.Stop();
			m_windAudioPlaying = false;
		}
	}

	[SerializeField]
	private float m_maxVisualWind = 10;
	[SerializeField]
	private AnimationCurve m_visualWindFactor;

	/// <summary>
	/// A wind object is made only when the level has a wind prefab and a nonzero wind. It is named
	/// "Wind" so AdjustWind can find it, and parented to the background so it is destroyed with it.
	/// </summary>
	public void CreateWindObject()
	{
		if (LevelManager.GetWindPrefab() != null)
		{

			if (LevelManager.GetWindDirection().magnitude != 0)
			{
				GameObject go = Instantiate(LevelManager.GetWindPrefab());

				go.name = "Wind";
				go.transform.SetParent(m_background.transform);

				AdjustWind();
			}
			else
			{
				StopWindSound();
			}
			
		}
		else
		{
			StopWindSound();
		}
	}

	/// <summary>
	/// Rebuilds background, wind and backing board at once, with no transition, and moves the bar
	/// back to (0, 0, 20). The logo is hidden once UI.GetShakeEntered() reaches 3, and the board's
	/// first child once UI.GetOptionsEntered() does. Used by GoToLevel and the debug keys.
	/// </summary>
	public void RecreateDebugBackingBoards()
	{
		Debug.Log("Recreating!");
		m_levelManager.transform.localPosition = new Vector3(0, 0, 20);
		Destroy(m_background.gameObject);
		m_background = Instantiate(LevelManager.GetBackgroundPrefab(m_backgroundPrefab));
		CreateWindObject();
		if (UI.GetShakeEntered() >= 3)
		{
			m_background.transform.FindChild("Logo").gameObject.SetActive(false);
		}
		m_background.transform.rotation = Quaternion.Euler(0, 0, LevelManager.GetCameraAngle());
		LevelManager.CreateBackgroundProps(m_background);
		m_backgroundStart = m_background.transform.localPosition;

		Destroy(m_backingBoard.gameObject);
		if (LevelManager.IsInfiniteLevel())
		{
			m_backingBoard = Instantiate(m_backingBoardInfinitePrefab);
			if (UI.GetOptionsEntered() >= 3)
			{
				m_backingBoard.transform.GetChild(0).gameObject.SetActive(false);
			}
		}
		else
		{
			m_backingBoard = Instantiate(m_backingBoardPrefab);
			if (UI.GetOptionsEntered() >= 3)
			{
				m_backingBoard.transform.GetChild(0).gameObject.SetActive(false);
			}
		}
		m_backingBoard.transform.rotation = Quaternion.Euler(0, 0, LevelManager.GetCameraAngle());
		m_backingBoardStart = m_backingBoard.transform.localPosition;
	}

	/// <summary>
	/// On success, loads the cloud save and reports the infinite best and perfect count. On
	/// failure, sets "cancelledAuthentication" so CallTutorial stops asking to sign in.
	/// </summary>
	private void AuthenticationFinished(bool success)
	{
		if (success)
		{
			CloudAndroid.LoadFromCloud("Game");
		}
		else
		{
			PlayerPrefs.SetInt("cancelledAuthentication", 1);
		}

		if (success)
		{
			Social.ReportScore(m_bestInfiniteScoreAmount, "LEADERBOARD_ID_INFINITE", null);
			Social.ReportScore(LevelManager.GetPerfectCount(), "LEADERBOARD_ID_PERFECTS", null);
		}
	}

	private bool m_tutorialCalled = false;

	/// <summary>
	/// Update does nothing until this sets m_tutorialCalled. It activates Google Play Games with
	/// saved games and signs in unless a past attempt was cancelled. On first play, while the
	/// furthest level is below 15, it pauses time and runs the extra tutorial.
	/// </summary>
	public void CallTutorial()
	{
		m_tutorialCalled = true;
		GooglePlayGames.BasicApi.PlayGamesClientConfiguration config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder().EnableSavedGames().Build();
		GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
		GooglePlayGames.PlayGamesPlatform.Activate();

		if (!PlayerPrefs.HasKey("cancelledAuthentication"))
		{
			GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(AuthenticationFinished);
		}
		UI.ShowMenuButton();

		if (!PlayerPrefs.HasKey("seenTutorial") && m_maxLevelVisited < 15)
		{
			m_UI.PauseTime();
			m_UI.DoExtraTutorial();
			UI.HideMenuButton();
		}
	}

	public static Game Instance
	{
		get { return m_instance; }
	}

	public LevelManager LevelManager
	{
		get { return m_levelManager; }
	}

	public Milkshake Milkshake
	{
		get { return m_milkshake; }
	}

	public AdController AdController
	{
		get { return m_adController; }
	}

	public GameObject PreviousBackground 
	{
		get { return m_previousBackground; }
	}

	public bool ShippingBuild
	{
		get { return m_shippingBuild; }
	}

	/// <summary>
	/// Finds the drink's rest point for the given challenge by raycasting at the prefab's x. It
	/// then shifts the drink's linked objects by the change in height; for example, an old start y
	/// of 1.0 and a new one of 1.5 give OffsetObjects(0.5).
	/// </summary>
	public void UpdateMilkshakeStart(int challengeIndex)
	{
		Vector3 desiredStart = LevelManager.GetMilkshake().transform.localPosition;
		desiredStart.y += LevelManager.RayCast(desiredStart.x, challengeIndex);
		float changeOffset = desiredStart.y - m_milkshakeStart.y;
		if (Milkshake)
		{
			Milkshake.OffsetObjects(changeOffset);
		}
		m_milkshakeStart = desiredStart;
	}

	public Vector3 GetMilkshakeResetStart()
	{
		return m_milkshakeResetStart;
	}

	/// <summary>
	/// An achievement is only reported in a shipping build, and only once per ID. The PlayerPrefs
	/// flag is set once a report succeeds, so a report that fails is tried again.
	/// </summary>
	public void GiveAchievement(string ID)
	{
		if (m_shippingBuild && !PlayerPrefs.HasKey(ID))
		{
			Social.ReportProgress(ID, 100.0, (bool success) =>
			{
				if (success)
					PlayerPrefs.SetInt(ID, 1);
			});
		}
	}

	/// <summary>
	/// 1 unless audio is muted for an ad, else 0.
	/// </summary>
	private float ExpectedGlobalVolume
	{
		get
		{
			var returnValue = 0f;
			if (!m_isMutedFromAdShowing)
			{
				returnValue = 1f;
			}
			return returnValue;
		}
	}

	private bool m_isMutedFromAdShowing;

	/// <summary>
	/// Volumes are recomputed only when the value actually changes.
	/// </summary>
	public bool IsMutedFromAdShowing
	{
		get { return m_isMutedFromAdShowing; }
		set
		{
			if (m_isMutedFromAdShowing != value)
			{
				m_isMutedFromAdShowing = value;
				UpdateToDesiredVolume();
			}
		}
	}

	private bool m_muted;

	/// <summary>
	/// The setter does not write PlayerPrefs; Awake only reads the "Muted" key.
	/// </summary>
	public bool Muted
	{
		get { return m_muted; }
		set
		{
			m_muted = value;
			if (FindObjectOfType(typeof(DarkTonic.MasterAudio.MasterAudio)) != null)
			{
				UpdateToDesiredVolume();
			}
		}
	}

	/// <summary>
	/// Both the master and playlist volumes are 0 when muted or when an ad is muting, and 1
	/// otherwise.
	/// </summary>
	private void UpdateToDesiredVolume()
	{
		float desiredGlobalVolume = 0;
		float desiredMusicVolume = 0;
		if (m_muted == false)
			desiredGlobalVolume = ExpectedGlobalVolume;
		if (m_muted == false)
			desiredMusicVolume = ExpectedGlobalVolume;

		DarkTonic.MasterAudio.MasterAudio.MasterVolumeLevel = desiredGlobalVolume;
		DarkTonic.MasterAudio.MasterAudio.PlaylistMasterVolume = desiredMusicVolume;
	}

	/// <summary>
	/// m_needsJump is consumed in WaitingForDrop, once the player has slid at least once this
	/// session.
	/// </summary>
	public void DoJump(int level)
	{
		// The new target is taken first and then stored under "OverrideSave", so a jump left
		// pending when the app closes is applied at the next start.
		m_levelToJumpTo = level;
		PlayerPrefs.SetInt("OverrideSave", m_levelToJumpTo);
		m_needsJump = true;
	}

	/// <summary>
	/// Raises the furthest level in memory only: unlike SetMaxLevelVisited, it neither saves nor
	/// reports. The caller in Update saves "Level" itself.
	/// </summary>
	public void SetMaxLevelVisitedViaOverride(int level)
	{
		if (m_maxLevelVisited < level)
		{
			m_maxLevelVisited = level;
		}

		
	}

	/// <summary>
	/// Saves only when the level rises, but when signed in it reports level + 1 on every call.
	/// Achievements fire on exactly the indices 5, 20, 40, 60 and 80.
	/// </summary>
	public void SetMaxLevelVisited(int level)
	{
		if (m_maxLevelVisited < level)
		{
			m_maxLevelVisited = level;
			SaveManager.SetInt("Level", m_maxLevelVisited);
			SaveManager.Save();
		}
		if (Social.localUser.authenticated)
		{
			Social.ReportScore(level + 1, "LEADERBOARD_ID_LEVEL", null);
			switch (level)
			{
				case 5:
					GiveAchievement("ACHIEVEMENT_ID_LEVEL_5");
					break;
				case 20:
					GiveAchievement("ACHIEVEMENT_ID_LEVEL_20");
					break;
				case 40:
					GiveAchievement("ACHIEVEMENT_ID_LEVEL_40");
					break;
				case 60:
					GiveAchievement("ACHIEVEMENT_ID_LEVEL_60");
					break;
				case 80:
					GiveAchievement("ACHIEVEMENT_ID_LEVEL_80");
					break;
			}
		}
	}

	/// <summary>
	/// Preloads an interstitial ad in two cases, unless one is already loaded and never for the
	/// level before infinity. The first is the first challenge of a level at or past the furthest
	/// one, with an index of 4, 9, 14 and so on. The second is a first challenge while replaying
	/// below the furthest level once "Replay" has reached 7.
	/// </summary>
	public void LevelLoadCallback(int level)
	{
		if (!Instance.AdController.InterstitialLoaded && level >= m_maxLevelVisited && LevelManager.ActiveLevelIndex % 5 == 4 && LevelManager.ActiveChallengeIndex == 0
			&& LevelManager.ActiveLevelIndex != LevelManager.m_properties.m_levelForInfinity - 1)
		{
			Debug.Log("Request FB ad");
			Instance.AdController.LoadFacebookInterstitialAd();
		}

		if (!Instance.AdController.InterstitialLoaded && PlayerPrefs.GetInt("Replay") >= 7 && level < m_maxLevelVisited && LevelManager.ActiveChallengeIndex == 0
			&& LevelManager.ActiveLevelIndex != LevelManager.m_properties.m_levelForInfinity - 1)
		{
			Debug.Log("Request FB ad");
			Instance.AdController.LoadFacebookInterstitialAd();
		}
		
		SetMaxLevelVisited(level);
	}

	/// <summary>
	/// Clears the level, perfects and any pending jump, in memory and in storage, and forces a
	/// save. It also bumps the reset count and deletes "seenTutorial" so the tutorial shows again,
	/// then loads level 0 at once.
	/// </summary>
	public void ResetProgress()
	{
		m_maxLevelVisited = 0;
		m_resetCount++;

		m_needsJump = false;
		
		SaveManager.SetInt("Level", m_maxLevelVisited);
		SaveManager.SetInt("Reset", m_resetCount);
		SaveManager.SetString("Perfect", string.Empty);
		if (PlayerPrefs.HasKey("OverrideSave"))
		{
			PlayerPrefs.DeleteKey("OverrideSave");
		}
		SaveManager.Save(true);
		
		PlayerPrefs.DeleteKey("seenTutorial");
		
		GoToLevel(0);
	}

	public int GetMaxLevelVisited()
	{
		return m_maxLevelVisited;
	}

	public delegate void RecreateAction();
	
	/// <summary>
	/// Raised just before a new drink is instantiated.
	/// </summary>
	public static event RecreateAction OnMilkshakeRecreate;

	/// <summary>
	/// Returns early with no drink while the level is still moving, so EnsureMilkshakeExists tries
	/// again next frame. The drink's height comes from a raycast at its x with challenge index -1.
	/// firstRecreate holds whether a drink existed. The spawn effect plays when none did or
	/// m_needSpawn is set, except on the first successful call, which m_suppressFirstSpawn blocks.
	/// </summary>
	public void RecreateMilkshake()
	{
		bool firstRecreate = m_milkshake != null;
		if (m_milkshake != null)
		{
			Destroy(m_milkshake.gameObject);
			m_milkshake = null;
		}

		if (!LevelManager.LevelMoveFinished())
		{
			return;
		}

		if (OnMilkshakeRecreate != null)
		{
			OnMilkshakeRecreate();
		}
		m_milkshake = Instantiate(LevelManager.GetMilkshake());
		if (m_dontFillup)
		{
			m_dontFillup = false;
			m_milkshake.FillUp();
		}
		Vector3 desiredStart = m_milkshake.transform.localPosition;
		desiredStart.y += LevelManager.RayCast(desiredStart.x, -1);
		m_milkshake.transform.localPosition = desiredStart;
		m_milkshakeStart = m_milkshake.transform.position;

		if (!firstRecreate || m_needSpawn)
		{
			if (!m_suppressFirstSpawn)
			{
				m_needSpawn = false;
				m_milkshake.PlaySpawnEffect();
				LevelManager.MilkshakeSpawn();
			}
		}

		// This is cleared only after a drink is really built, so an early return keeps the first
		// spawn suppressed.
		m_suppressFirstSpawn = false;
	}

	private bool m_suppressFirstSpawn = true;

	/// <summary>
	/// While true, CheckZoomingBack eases the camera, background, board and foreground back to rest
	/// each frame.
	/// </summary>
	private bool m_zoomingBack;
	/// <summary>
	/// Unclamped pull from the last held frame; a negative value means the drag went the wrong way.
	/// </summary>
	private float m_attemptedWorldPull;
	private float m_currentWorldPull;
	/// <summary>
	/// World point of the press, taken in Update with the camera rotation cleared.
	/// </summary>
	private Vector3 m_startTouch;

	/// <summary>
	/// True from pop-in until release; while set, the arrow animation is scrubbed by pull.
	/// </summary>
	bool m_inPopinPhase = false;

	public GameObject GetBackground()
	{
		return m_background;
	}
	/// <summary>
	/// Smoothed drag x carried between frames.
	/// </summary>
	private float m_oldScreenPos = 0;
	
	/// <summary>
	/// Starts the level transition. The old background and board are kept, locked and given fixed z
	/// values, and the drink is destroyed. Perfection is tested before the next level loads; the
	/// level before infinity loads with a random challenge. New scenery is built and the state
	/// moves to NextLevelBackgroundOff.
	/// </summary>
	public void KickOffBackgroundLoader()
	{
		m_levelManager.transform.localPosition = new Vector3(0, 0, 20);
		DarkTonic.MasterAudio.MasterAudio.PlaySound("LevelSwooshBG");
		Vector3 startPosition = LevelManager.GetBackgroundPrefab(m_backgroundPrefab).transform.localPosition;
		startPosition.z = -5;
		m_backgroundWipe = 0;
		m_previousBackground = m_background;
		m_previousBackground.transform.position = startPosition;
		Destroy(m_milkshake.gameObject);
		m_milkshake = null;
		
		m_previousBackingBoard = m_backingBoard;
		m_previousBackingBoard.Lock();
		startPosition = m_previousBackingBoard.transform.localPosition;
		startPosition.z = -15;
		m_previousBackingBoard.transform.localPosition = startPosition;
		
		LevelManager.TestForPerfectLevel();

		if(LevelManager.ActiveLevelIndex == InfiniteLevelIndex - 1)
		{
			LevelManager.LoadLevel(LevelManager.ActiveLevelIndex + 1, LevelManager.NextRandomLevel());
		}
		else
		{
			LevelManager.LoadLevel(LevelManager.ActiveLevelIndex + 1);
		}
		LevelManager.SetColors(false);
		m_background = Instantiate(LevelManager.GetBackgroundPrefab(m_backgroundPrefab));
		CreateWindObject();
		if (UI.GetShakeEntered() >= 3)
		{
			m_background.transform.FindChild("Logo").gameObject.SetActive(false);
		}
		m_background.transform.rotation = Quaternion.Euler(0, 0, LevelManager.GetCameraAngle());
		LevelManager.CreateBackgroundProps(m_background);
		if (LevelManager.IsInfiniteLevel())
		{
			m_backingBoard = Instantiate(m_backingBoardInfinitePrefab);
			if (UI.GetOptionsEntered() >= 3)
			{
				m_backingBoard.transform.GetChild(0).gameObject.SetActive(false);
			}
		}
		else
		{
			m_backingBoard = Instantiate(m_backingBoardPrefab);
			if (UI.GetOptionsEntered() >= 3)
			{
				m_backingBoard.transform.GetChild(0).gameObject.SetActive(false);
			}
		}
		m_backingBoard.transform.rotation = Quaternion.Euler(0, 0, LevelManager.GetCameraAngle());
		m_state = State.NextLevelBackgroundOff;
	}

	public void EnsureMilkshakeExists()
	{
		if (m_milkshake == null)
		{
			RecreateMilkshake();
		}
	}

	/// <summary>
	/// Returns true only on the frame a launch force is applied. There are four paths: a held drag
	/// aims, a release launches or opens the tutorial, a debug force previews or launches, and
	/// simulation launches every call.
	/// </summary>
	public bool CheckInput()
	{
		if (Input.GetMouseButton(0))
		{
			// The camera is put back at rest before reading the point, and its rotation is
			// restored right after, so the view keeps the level's angle.
			m_mainCamera.transform.localPosition = new Vector3(5, 0, -10);
			//This only needed to get the pixel position of the mouseclick in the pitch black
			Quaternion camRotation = m_mainCamera.transform.rotation;
			m_mainCamera.transform.rotation = Quaternion.identity;
			Vector3 screenClick = m_mainCamera.ScreenToWorldPoint(Input.mousePosition);
			m_mainCamera.transform.rotation = camRotation;

			// Moves 30% of the way toward the new x each frame; for example, an old value of 2.0
			// and a raw value of 1.0 give 1.7.
			screenClick.x  = m_oldScreenPos + (screenClick.x - m_oldScreenPos)* 0.3f;

			m_oldScreenPos = screenClick.x;


			float oldWorldPull = m_currentWorldPull;
			//See where the swipe has progressed to
			m_currentWorldPull = m_startTouch.x - screenClick.x;


			m_attemptedWorldPull = m_currentWorldPull;
			//Soft limit the swipe
			m_currentWorldPull = Mathf.Min(m_currentWorldPull , m_maxWorldPull);
			m_currentWorldPull = Mathf.Max(0, m_currentWorldPull);

			if (oldWorldPull < m_rightArrowMinPopin && m_currentWorldPull >= m_rightArrowMinPopin && !m_inPopinPhase)
			{
				m_rightArrowAnimator.SetTrigger("PopIn");
				Milkshake.PopInPowerBar();
				m_inPopinPhase = true;
			}


			// One sound plays per step crossed, pitched by the step's fraction. For example, with
			// 10 steps and a maximum of 5, a pull of 2.5 gives step 5. Moving from 2 to 5 plays
			// steps 3, 4 and 5 at 0.3, 0.4 and 0.5; falling from 5 to 3 plays 4 and then 3.
			int desiredPullbackBits = (int)((m_currentWorldPull / m_maxWorldPull) * LevelManager.m_properties.m_pullbackSoundBits);
			if (desiredPullbackBits != m_currentPullbackBits)
			{
				for (int i = 0; i < Mathf.Abs(desiredPullbackBits - m_currentPullbackBits); i++)
				{
					int trueBit = (int)(m_currentPullbackBits + (i + 1) * Mathf.Sign(desiredPullbackBits - m_currentPullbackBits));
					DarkTonic.MasterAudio.MasterAudio.PlaySound(LevelManager.m_properties.m_pullbackSound, 1, LevelManager.m_properties.m_pullbackPitch.Evaluate((float)trueBit / LevelManager.m_properties.m_pullbackSoundBits));
				}
				m_currentPullbackBits = desiredPullbackBits;
			}

			//push the screen based on the curve
			float zoom = m_maxCamera * m_cameraMoveCurve.Evaluate(m_currentWorldPull / m_maxWorldPull);
			
			// The background and board move with the camera by the parallax factor, and the
			// foreground moves the other way.
			m_mainCamera.transform.localPosition = new Vector3(5 + zoom, 0, -10);
			m_background.transform.localPosition = m_backgroundStart + new Vector3(m_backgroundParallax * zoom , 0,0 );

			m_backingBoard.transform.localPosition = m_backingBoardStart + new Vector3(m_backgroundParallax * zoom, 0, 0 );

			LevelManager.SetForegroundX(-m_foregroundParallax * zoom);

			//we want the game screen to be the same width regardless of manufacturer
			m_mainCamera.orthographicSize = 5.0f / Screen.width * Screen.height * (1 + m_maxCameraZoom * m_cameraMoveCurve.Evaluate(m_currentWorldPull / m_maxWorldPull));

			if(m_inPopinPhase)
			{
				m_rightArrowAnimator.Play("powerUp", 0, m_currentWorldPull / m_maxWorldPull);
			}

			Milkshake.SetPowerbarSpeed(m_currentWorldPull / m_maxWorldPull);
			m_hackRightArrowBackingSprite.color = m_arrowColorGradient.Evaluate(m_currentWorldPull / m_maxWorldPull);
			Milkshake.SetPowerBarColor(m_arrowColorGradient.Evaluate(m_currentWorldPull / m_maxWorldPull));

			// Every arrow child gets the same random offset from 0 to the shake amount, so the
			// arrow jitters as a whole.
			float arrowShakeAmount = m_rightArrowShakeCurve.Evaluate(m_currentWorldPull / m_maxWorldPull) * m_rightArrowShakeForce;
			var randomX = UnityEngine.Random.Range(0f, arrowShakeAmount);
			var randomY= UnityEngine.Random.Range(0f, arrowShakeAmount);
			foreach (var child in m_rightArrowChildren)
			{
				child.localPosition = new Vector3(randomX, randomY, 0f);
			}


		}
		else if (Input.GetMouseButtonUp(0))
		{
			if(m_inPopinPhase)
			{
				m_rightArrowAnimator.SetTrigger("PopOut");
				Milkshake.PopOutPowerBar();
			}

			m_currentPullbackBits = 0;			
			m_inPopinPhase = false;

			// A backward drag opens the tutorial. A drag under the dead zone counts as a tap, and
			// the third tap opens it. Otherwise, a touch that began in the tutorial zone opens it
			// and zooms back. Any other release plays the whoosh and launches.
			if (m_attemptedWorldPull < 0)
				m_UI.DoTutorial();
			else if (Mathf.Abs(m_attemptedWorldPull) < m_deadZoneSize)
			{
				m_tapCounter++;
				if (m_tapCounter == 3)
				{
					m_UI.DoTutorial();
					m_tapCounter = 0;
				}
			}
			else
			{
				float downPos = m_startTouch.y - Milkshake.transform.position.y;
				Debug.Log("Touch down zone values: " + m_startTouch.x + "," + downPos);
				if (m_startTouch.x < m_leftTutorialZone && downPos > - m_topTutorialZoneSize/2 && downPos < m_topTutorialZoneSize/2)
				{
					m_UI.DoTutorial();
					m_zoomingBack = true;
				}
				else
				{
					LevelManager.PlayWhoosh(m_currentWorldPull / m_maxWorldPull);

					//add the force to the milkshake, based on distance	
					Milkshake.AddForce(m_maxForce * m_powerCurve.Evaluate(m_currentWorldPull / m_maxWorldPull));
					
					return true;
				}
			}
			
			
		}
		else if (Milkshake != null && Milkshake.DebugForce() != 0)
		{
			m_currentWorldPull = Milkshake.DebugForce();
			m_mainCamera.transform.localPosition = new Vector3(5 + m_maxCamera * m_cameraMoveCurve.Evaluate(m_currentWorldPull / m_maxWorldPull), 0, -10);
			m_mainCamera.orthographicSize = 5.0f / Screen.width * Screen.height * (1 + m_maxCameraZoom * m_cameraMoveCurve.Evaluate(m_currentWorldPull / m_maxWorldPull));
			if (Milkshake.DebugForce() >= 1)
			{
				Milkshake.AddForce(m_maxForce  * m_powerCurve.Evaluate(m_currentWorldPull / m_maxWorldPull));
				return true;
			}
		}
		else if (m_simulating)
		{
			m_currentWorldPull = m_currentSimulate;
			Milkshake.AddForce(m_maxForce  * m_powerCurve.Evaluate(m_currentWorldPull / m_maxWorldPull));
			m_currentSimulate += 0.05f;
			return true;
		}

		return false;
	}
	
	public UI UI 
	{
		get { return m_UI; }
	}

	/// <summary>
	/// Freezes the drink and disables its "ZoneCollider" child, then records its position and z
	/// angle. MilkshakeResetting glides from the recorded values, so this must run first.
	/// </summary>
	public void TurnOffMilkshakeCollision()
	{
		m_milkshake.Lock();
		m_milkshake.GetComponent<Rigidbody2D>().isKinematic = true;
		m_milkshake.transform.FindChild("ZoneCollider").gameObject.SetActive(false);
		m_milkshakeResetStart = m_milkshake.transform.localPosition;
		m_milkshakeResetAngleStart = m_milkshake.transform.rotation.eulerAngles.z;
	}

	/// <summary>
	/// Sends the drink back to the current challenge; with newWind, a new wind is picked and shown
	/// on the board.
	/// </summary>
	public void RestartChallenge(bool newWind)
	{
		TurnOffMilkshakeCollision();
		m_state = State.MilkshakeResetting;
		m_milkshakeResetIsNew = false;
		if (newWind)
		{
			LevelManager.RepickWind();
			m_backingBoard.UpdateWind();
		}
	}

	/// <summary>
	/// Moves the camera to a random point within half the amplitude, scaled by the curve at the
	/// fraction of shake time left. For example, with an amplitude of 1 and a curve value of 0.5,
	/// the offset is within ±0.25 on x and y.
	/// </summary>
	public void DoScreenShake()
	{
		if (m_currentShakeTime > 0)
		{
			m_currentShakeTime = Mathf.Max(0, m_currentShakeTime - Time.deltaTime);
			float lerpValue = m_screenShakeCurve.Evaluate(m_currentShakeTime / m_screenShakeTime);
			
			m_mainCamera.transform.localPosition = new Vector3(5, 0, -10) + new Vector3(UnityEngine.Random.Range(-lerpValue * m_screenShakeAmplitude / 2,
				lerpValue * m_screenShakeAmplitude / 2),
			                                    UnityEngine.Random.Range(-lerpValue * m_screenShakeAmplitude / 2,
			                                                                     lerpValue * m_screenShakeAmplitude / 2), 0);
		}
	}

	/// <summary>
	/// Sets the chances to 3, replacing any chances left rather than adding to them.
	/// </summary>
	public void GiveAdAssist()
	{
		m_backingBoard.ShowAdAssist();
		GiveAdAssistChances(3);
	}

	public int GetAdAssistChances()
	{
		return m_adAssistChances;
	}

	public void ClearAdAssistChances()
	{
		m_adAssistChances = 0;
	}

	public void GiveAdAssistChances(int amount)
	{
		m_adAssistChances = amount;
	}

	/// <summary>
	/// The effect spawns at the marker for the new count; for example, 3 drops to 2 and the effect
	/// appears at marker 2. The assist display hides at 0.
	/// </summary>
	public void UseAdAssistChance()
	{
		m_adAssistChances--;
		m_backingBoard.UseAdAssist(m_adAssistChances);

		Vector3 desiredPos = m_backingBoard.GetWorldPositionForAssist(m_adAssistChances);
		desiredPos.z = 10;
		var effect = Instantiate(m_failEffect, desiredPos, Quaternion.identity) as GameObject;
		effect.transform.SetParent(this.transform);

		if (m_adAssistChances == 0)
		{
			m_backingBoard.HideAdAssist();
		}
	}


	/// <summary>
	/// Runs whenever m_stateTimer is not counting. A shows an ad; L, K and J move +1, +10 and -10
	/// levels, clamped to the list. The arrows step a challenge, R resets progress and G toggles
	/// simulation. Each jump rebuilds the scenery and returns to WaitingForDrop.
	/// </summary>
	public void CheckDebugKeys()
	{
		if (Input.GetKeyUp(KeyCode.A))
		{
			m_UI.ShowAd();
		}

		if (Input.GetKeyUp(KeyCode.L))
		{
			int newLevel = LevelManager.ActiveLevelIndex + 1;
			if (newLevel > LevelManager.m_levels.Count - 1)
			{
				newLevel = LevelManager.m_levels.Count - 1;
			}
		
			LevelManager.LoadLevel(newLevel);
			LevelManager.SetColors(true);

			m_adController.DebugResetNewLevel();
			RecreateDebugBackingBoards();
			RecreateMilkshake();
			m_state = State.WaitingForDrop;
		}
		if (Input.GetKeyUp(KeyCode.K))
		{
			int newLevel = LevelManager.ActiveLevelIndex + 10;
			if (newLevel > LevelManager.m_levels.Count - 1)
			{
				newLevel = LevelManager.m_levels.Count - 1;
			}
			// Steps back past levels with no challenges; for example, if index 175 has none, it
			// lands on 174.
			while(LevelManager.m_levels[newLevel].m_challenges.Count == 0)
			{
				newLevel--;
			}
			LevelManager.LoadLevel(newLevel);
			m_adController.DebugResetNewLevel();
			LevelManager.SetColors(true);
			RecreateDebugBackingBoards();
			RecreateMilkshake();
			m_state = State.WaitingForDrop;
		}
		if (Input.GetKeyUp(KeyCode.J))
		{
			int newLevel = LevelManager.ActiveLevelIndex - 10;
			if (newLevel < 0)
			{
				newLevel = 0;
			}

			LevelManager.LoadLevel(newLevel);
			
			m_adController.DebugResetNewLevel();
			LevelManager.SetColors(true);
			RecreateDebugBackingBoards();
			RecreateMilkshake();
			m_state = State.WaitingForDrop;
		}
		// Unlike the other keys, this one does not rebuild the drink.
		if (Input.GetKeyUp(KeyCode.LeftArrow))
		{
			LevelManager.PreviousLevel();
			if (LevelManager.ActiveChallengeIndex == LevelManager.GetChallengeCount - 1)
			{
				m_adController.DebugResetNewLevel();
			}
			LevelManager.SetColors(true);
			RecreateDebugBackingBoards();
			m_state = State.WaitingForDrop;
		}
		if (Input.GetKeyUp(KeyCode.RightArrow))
		{
			if (LevelManager.ActiveChallengeIndex == 0)
			{
				m_adController.DebugResetNewLevel();
			}

			if (!LevelManager.IsInfiniteLevel())
			{
				LevelManager.NextLevel();
			}
			else
			{
				LevelManager.PickRandomChallenge();
				LevelManager.LoadLevel(LevelManager.ActiveLevelIndex, LevelManager.NextRandomLevel());
			}

			RecreateDebugBackingBoards();
			LevelManager.SetColors(true);
			RecreateMilkshake();
			m_state = State.WaitingForDrop;
		}

		if (Input.GetKeyUp(KeyCode.R))
		{
			ResetProgress();
		}

		// Turning simulation off prints the results; the stored data is cleared either way.
		if (Input.GetKeyUp(KeyCode.G))
		{
			m_simulating = !m_simulating;
			m_currentSimulate = 0;
			if (!m_simulating)
			{
				DumpSimulate();
			}
			m_simData.Clear();
		}
	}

	/// <summary>
	/// Outcome of each simulated launch ("Fall", "Success" or "Stop"), keyed by the pull value when
	/// it was recorded.
	/// </summary>
	private Dictionary<float, string> m_simData = new Dictionary<float, string>();

	/// <summary>
	/// Prints each outcome as a share of all entries; for example, 3 "Stop" out of 10 gives "30.00%
	/// stopped".
	/// </summary>
	public void DumpSimulate()
	{
		float count = 0;
		float fell = 0;
		float goal = 0;
		float stopped = 0;
		foreach (var item in m_simData)
		{
			count++;
			if(item.Value == "Stop")
			{
				stopped++;
			}
			if(item.Value == "Fall")
			{
				fell++;
			}
			if(item.Value == "Success")
			{
				goal++;
			}
		}
		Debug.Log(((stopped / count) * 100).ToString("F2") + "% stopped, " + ((fell / count) * 100).ToString("F2") + "% fell, " + ((goal / count) * 100).ToString("F2") + "% goal, ");
	}

	public void DebugRemove()
	{
		if (m_backingBoard != null)
		{
			Debug.Log("removing");
			m_backingBoard.transform.GetChild(0).gameObject.SetActive(false);
		}
	}

	public void DebugRemoveBB()
	{
		if (m_background != null)
		{
			m_background.transform.FindChild("Logo").gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Loads the level and rebuilds the scenery and drink at once, with no transition; used by
	/// ResetProgress and the jump dialog.
	/// </summary>
	public void GoToLevel(int level)
	{
		LevelManager.LoadLevel(level);
		RecreateDebugBackingBoards();
		LevelManager.SetColors(true);
		RecreateMilkshake();
		m_state = State.WaitingForDrop;
	}

	/// <summary>
	/// A known language is applied, stored under "Language" and announced; an unknown one only logs
	/// an error. An empty string does neither.
	/// </summary>
	public void SetLanguage(string language)
	{
		m_language = language;

		if (m_language != string.Empty && LocalizationManager.HasLanguage(m_language))
		{
			LocalizationManager.CurrentLanguage = m_language;
			PlayerPrefs.SetString("Language", language);
			if (OnLanguageChange != null)
			{
				OnLanguageChange();
			}
		}
		else if (m_language != string.Empty)
		{
			Debug.LogError("Unable to find language: " + m_language);
		}
	}

	/// <summary>
	/// Each pause is counted for OpenSpecialURLInternal; pause and resume are also passed on to
	/// Agent.
	/// </summary>
	private void OnApplicationPause(bool isPaused)
	{
		if (isPaused)
		{
			m_leftAppCount++;
			Agent.onPause();
		}
		else
		{
			Agent.onResume();
		}
	}

	public void OpenSpecialURL(string specialUrl, string backupURL)
	{
		StartCoroutine(OpenSpecialURLInternal(specialUrl, backupURL));
	}

	/// <summary>
	/// Opens the first URL and waits one second. If no pause was counted in that time, the app did
	/// not leave, so the backup URL is opened.
	/// </summary>
	private IEnumerator OpenSpecialURLInternal(string specialUrl, string backupURL)
	{
		int oldLeftAppCount = m_leftAppCount;
		Application.OpenURL(specialUrl);

		yield return new WaitForSeconds(1);

		if (m_leftAppCount <= oldLeftAppCount)
		{
			Application.OpenURL(backupURL);
		}
	}

	/// <summary>
	/// Each frame closes m_cameraSnapBack of every gap. Once the camera size is within 0.01 of its
	/// rest value, everything snaps to rest and the zoom-back ends.
	/// </summary>
	public void CheckZoomingBack()
	{
		if (m_zoomingBack)
		{
			m_mainCamera.transform.localPosition += (new Vector3(5, 0, -10) - m_mainCamera.transform.localPosition) * m_cameraSnapBack;
			//we want the game screen to be the same width regardless of manufacturer
			m_mainCamera.orthographicSize += ((5.0f / Screen.width * Screen.height) - m_mainCamera.orthographicSize) * m_cameraSnapBack;
			m_background.transform.localPosition += (m_backgroundStart - m_background.transform.localPosition) * m_cameraSnapBack;
			m_backingBoard.transform.localPosition += (m_backingBoardStart - m_backingBoard.transform.localPosition) * m_cameraSnapBack;

			LevelManager.SmoothBackForeground(m_cameraSnapBack);

			if (Mathf.Abs((5.0f / Screen.width * Screen.height) - m_mainCamera.orthographicSize) < 0.01f)
			{
				m_mainCamera.transform.localPosition = new Vector3(5, 0, -10);
				//we want the game screen to be the same width regardless of manufacturer
				m_mainCamera.orthographicSize = (5.0f / Screen.width * Screen.height);
				m_background.transform.localPosition = m_backgroundStart;
				m_backingBoard.transform.localPosition = m_backingBoardStart;
				LevelManager.ResetForeground();
				m_zoomingBack = false;
			}
		}
	}

	/// <summary>
	/// Starts the end-of-level sequence: the timer waits m_waitBeforeChallengeFinal before the bar
	/// wipe. Replaying a level below the furthest one counts toward "Replay", and from 7 onward an
	/// interstitial is shown when the transition ends.
	/// </summary>
	public void LevelComplete()
	{
		m_adAssistChances = 0;
		m_adController.HalvePoints();
		m_milkshakeResetStart = m_milkshake.transform.localPosition;
		m_UI.ShowPopup(Milkshake.transform.position);

		m_milkshake.Celebrate();
		m_stateTimer = m_waitBeforeChallengeFinal;
		m_supressNewShake = m_maxLevelVisited > LevelManager.ActiveLevelIndex;

		replayFBAd = false;
		if(m_supressNewShake)
		{
			PlayerPrefs.SetInt("Replay", PlayerPrefs.GetInt("Replay") + 1);
			if(PlayerPrefs.GetInt("Replay") >= 7)
			{
				replayFBAd = true;
			}
		}


		m_state = State.NextLevelBarOff;
		m_UI.DisableMenuButton();
		m_barWipe = 0;
		m_propsWipe = 0;
	}

	public bool replayFBAd = false;
	
	/// <summary>
	/// Does nothing while the UI is paused or before CallTutorial. Portrait orientations are forced
	/// to LandscapeLeft. A press records the start of the drag.
	/// </summary>
	public void Update()
	{
		if(m_UI.IsPaused() || !m_tutorialCalled)
		{
			return;
		}

		//ensure landscape
		if (Screen.orientation == ScreenOrientation.Portrait)
		{
			Screen.orientation = ScreenOrientation.LandscapeLeft;
		}

		if (Screen.orientation == ScreenOrientation.PortraitUpsideDown)
		{
			Screen.orientation = ScreenOrientation.LandscapeLeft;
		}

		DoScreenShake();

		if (Input.GetMouseButtonDown(0))
		{
			//This only needed to get the pixel position of the mouseclick in the pitch black
			Quaternion camRotation = m_mainCamera.transform.rotation;
			m_mainCamera.transform.rotation = Quaternion.identity;
			m_startTouch = m_mainCamera.ScreenToWorldPoint(Input.mousePosition);
			m_mainCamera.transform.rotation = camRotation;
			m_oldScreenPos = m_startTouch.x;
			m_currentWorldPull = 0;
		}

		if (m_stateTimer > 0)
		{		
			m_stateTimer = Mathf.Max(0, m_stateTimer - Time.deltaTime);
			// When the end-of-level delay runs out, a newly finished level with an index of 4, 9,
			// 14 and so on reveals a new shake, unless it is the level before infinity. groupIndex
			// is index / divisor + 2 in integer maths; with a divisor of 5, index 9 gives 3.
			if (m_stateTimer == 0)
			{
				if (m_state == State.NextLevelBarOff)
				{
					
					TurnOffMilkshakeCollision();
					
					if (!m_supressNewShake && LevelManager.ActiveLevelIndex % 5 == 4 && LevelManager.ActiveLevelIndex != LevelManager.m_properties.m_levelForInfinity - 1)
					{
						LevelManager.SetColorsNewShake();
						m_UI.ShowNewShake();
						m_UI.GetComponent<Canvas>().planeDistance = 3;
						
						int groupIndex = LevelManager.ActiveLevelIndex / LevelManager.GetGroupDivisor() + 2;
						
						if (groupIndex == LevelManager.GetGroupCount())
						{
							GiveAchievement("ACHIEVEMENT_ID_ALL_GROUPS");
						}
						SetMaxLevelVisited(LevelManager.ActiveLevelIndex + 1);
						
					}
					// Finishing the level before infinity prepares the first random challenge and
					// grants the unlock achievement.
					if (LevelManager.ActiveLevelIndex == InfiniteLevelIndex - 1)
					{
						LevelManager.PickRandomChallenge();
						GiveAchievement("ACHIEVEMENT_ID_INFINITE_UNLOCKED");
					}
					m_supressNewShake = false;
				}
			}
		}
		else
		{
			CheckDebugKeys();
			switch (m_state)
			{
				// Moves to Idle once the drink has landed and not yet acted. A pending jump asks
				// the player only after a slide this session. Either answer saves the target as
				// "Level" and clears "OverrideSave"; only "change" loads the target.
				case State.WaitingForDrop:
					EnsureMilkshakeExists();
					if (m_milkshake != null && m_milkshake.HasDropped() && !m_milkshake.HasActed())
					{
						m_state = State.Idle;

						if (m_needsJump && m_slidCount > 0)
						{
							NPBinding.UI.ShowAlertDialogWithMultipleButtons("Slide the Shakes",
							                                                ScriptLocalization.Get("iCloud Sync"), 
							                                                new string[]{ScriptLocalization.Get("iCloud Change"), ScriptLocalization.Get("iCloud Cancel")},
							                                                (string _buttonPressed) => 
							                                                	{
								if (_buttonPressed == ScriptLocalization.Get("iCloud Change"))
								{
									SaveManager.SetInt("Level", m_levelToJumpTo);
									GoToLevel(m_levelToJumpTo);
									SaveManager.Save(true);
								}
								else
								{
									SaveManager.SetInt("Level", m_levelToJumpTo);
									SetMaxLevelVisitedViaOverride(m_levelToJumpTo);
									SaveManager.Save(true);
								}
								PlayerPrefs.DeleteKey("OverrideSave");
							});
							m_needsJump = false;
						}
					}
					break;
				// On launch, the camera zooms back and the taps reset. Slides are counted, saved
				// and reported, and every fifth slide in this session loads the cloud save.
				case State.Idle:
					
					CheckZoomingBack();
					
					if (CheckInput())
					{
						m_zoomingBack = true;
						m_tapCounter = 0;
						m_state = State.Sliding;

						m_slidCount++;
						m_totalSlides++;
						if (Social.localUser.authenticated)
						{
							Social.ReportScore(m_totalSlides, "LEADERBOARD_ID_SLIDES", null);
						}

						SaveManager.SetInt("Slides", m_totalSlides);
						
						m_slideLoadCount++;
						if (m_slideLoadCount % 5 == 0)
						{
							CloudAndroid.LoadFromCloud("Game");
						}
					}
					break;
				// In simulation, each outcome is recorded and the drink respawned. In real play
				// the outcome decides the next state.
				case State.Sliding:
					CheckZoomingBack();
					if (m_milkshake.FallenOffEdge() && m_simulating)
					{

						m_simData.Add(m_currentSimulate, "Fall");
						RecreateMilkshake();
						m_state = State.WaitingForDrop;

					}
					else if (m_milkshake.FallenOffEdge() && !m_simulating)
					{
						m_needSpawn = true;
						m_dontFillup = true;

						GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Slide:Crash:" + (LevelManager.ActiveLevelIndex + 1) + ":" + (LevelManager.ActiveChallengeIndex + 1));
						LevelManager.MilkshakeShatter();
						m_currentShakeTime = m_screenShakeTime;
						
						Vector3 location = m_milkshake.GetSmashLocation();
						
						Instantiate(m_breakParticle, location, Quaternion.identity);
						
						m_stateTimer = m_waitAfterGlassSmash;


						if (LevelManager.IsInfiniteLevel())
						{
							if (GetAdAssistChances() != 0)
							{
								UseAdAssistChance();
								m_dontFillup = true;
								RestartChallenge(false);
							}
							else if (!m_infiniteSeenAd && m_adController.SuggestAd())
							{
								m_infiniteSeenAd = true;
								m_state = State.ShowAd;
							}
							else
							{
								
								m_infiniteSeenAd = false;
								ResetInfiniteScore();
								LevelManager.PickRandomChallenge();
								m_state = State.NextChallenge;
								m_dontFillup = true;
							}
						}
						else
						{
							if (GetAdAssistChances() == 0)
							{
								m_adController.AddFail();
								if (m_adController.SuggestAd())
								{
									m_state = State.ShowAd;
								}
								else
								{
									
									m_popsLeft = LevelManager.ActiveChallengeIndex;
									m_state = State.RemovingChallengeProgress;
									
								}
							}
							else
							{
								UseAdAssistChance();
								m_dontFillup = true;
								RestartChallenge(true);
							}
						}
					}
					
					if (m_milkshake.StoppedOnGoal() && m_simulating)
					{
						m_simData.Add(m_currentSimulate, "Success");
						RecreateMilkshake();
						m_state = State.WaitingForDrop;
					}
					else if (m_milkshake.StoppedOnGoal() && !m_simulating)
					{
						m_milkshakeResetIsNew = false;
						SaveManager.Save();
						if (!LevelManager.IsInfiniteLevel())
						{
							Vector3 targetLocation = m_backingBoard.GetWorldPositionForDot(LevelManager.ActiveChallengeIndex);
							targetLocation.z = 10;
							var effect = Instantiate(m_popEffect, targetLocation, Quaternion.identity) as GameObject;
							effect.transform.SetParent(this.transform, true);
							m_backingBoard.SetExtraCorrect(1);
						}
						
						if (!LevelManager.IsInfiniteLevel() && LevelManager.IsLastChallenge())
						{
							LevelComplete();

							GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Slide:LevelFinished:" + (LevelManager.ActiveLevelIndex + 1) + ":" + (LevelManager.ActiveChallengeIndex + 1));
						}
						else
						{
							GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Slide:Target:" + (LevelManager.ActiveLevelIndex + 1) + ":" + (LevelManager.ActiveChallengeIndex + 1));
							if (LevelManager.IsInfiniteLevel())
							{
								AddInfiniteScore();
								LevelManager.PickRandomChallenge();
							}
							m_UI.FinishChallenge();
							m_stateTimer = m_waitBeforeChallengeTransition;
							m_state = State.NextChallenge;
							m_dontFillup = true;
						}
					}

					if (m_milkshake.StoppedOutOfGoal() && m_simulating)
					{
						m_simData.Add(m_currentSimulate, "Stop");
						RecreateMilkshake();
						m_state = State.WaitingForDrop;
					}
					else if (m_milkshake.StoppedOutOfGoal() && !m_simulating)
					{
						GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Slide:Missed:" + (LevelManager.ActiveLevelIndex + 1) + ":" + (LevelManager.ActiveChallengeIndex + 1));
						
						m_adController.AddSlide();

						m_dontFillup = true;
						LevelManager.NotPerfectLevel();
						RestartChallenge(false);
					}

					// Simulation ends once the pull passes full power.
					if (m_currentSimulate > m_maxWorldPull && m_simulating)
					{
						m_simulating = false;
						m_currentSimulate = 0;
						DumpSimulate();
						m_simData.Clear();
					}

					break;
				// Removes one dot per m_waitBeforeChallengeFail seconds, then restarts the level.
				// For example, from challenge 3 it pops dots 2, 1 and 0 with SetExtraCorrect at
				// -1, -2 and -3.
				case State.RemovingChallengeProgress:
					if (m_popsLeft == 0)
					{
						LevelManager.RestartLevel();
						RecreateMilkshake();
						m_backingBoard.SetExtraCorrect(0);
						m_backingBoard.UpdateWind();
						m_state = State.WaitingForDrop;
					}
					else
					{
						--m_popsLeft;
						m_stateTimer = m_waitBeforeChallengeFail;
						if (!LevelManager.IsInfiniteLevel())
						{
							Vector3 targetLocation = m_backingBoard.GetWorldPositionForDot(m_popsLeft);
							targetLocation.z = 10;
							var effect = Instantiate(m_failEffect, targetLocation, Quaternion.identity) as GameObject;
							effect.transform.SetParent(this.transform, true);
						}
						UI.PlayFailSound();
						m_backingBoard.SetExtraCorrect(m_popsLeft - LevelManager.ActiveChallengeIndex);
					}
					
					break;
				// Eases position, rotation to upright and linked objects by the same curve value.
				// The end test can use exact equality because Min clamps the time to the reset
				// length.
				case State.MilkshakeResetting:
					
					m_milkshakeCurrentResetTime = Mathf.Min(m_milkshakeChallengeResetTime, m_milkshakeCurrentResetTime + Time.deltaTime);
					m_milkshake.transform.localPosition = m_milkshakeResetStart + (m_milkshakeStart - m_milkshakeResetStart) * m_milkshakeResetCurve.Evaluate(m_milkshakeCurrentResetTime / m_milkshakeChallengeResetTime);
					
					Quaternion startRot = Quaternion.AngleAxis(m_milkshakeResetAngleStart, new Vector3(0, 0, 1));
					m_milkshake.transform.rotation = Quaternion.Slerp(startRot, Quaternion.identity, m_milkshakeResetCurve.Evaluate(m_milkshakeCurrentResetTime / m_milkshakeChallengeResetTime));
					
					m_milkshake.LerpObjects(m_milkshakeResetCurve.Evaluate(m_milkshakeCurrentResetTime / m_milkshakeChallengeResetTime));
					
					if (m_milkshakeCurrentResetTime == m_milkshakeChallengeResetTime)
					{
						m_milkshakeCurrentResetTime = 0;
						
						m_state = State.WaitingForDrop;
						
						if (m_milkshakeResetIsNew)
						{
							m_backingBoard.SetExtraCorrect(0);
							LevelManager.NextLevel();
						}
						else
						{
							LevelManager.RestartChallenge();
						}
					}
					break;
				// The infinite level passes NextRandomLevel as the challenge index; other levels
				// use the next one. The glide is marked new so it ends with
				// LevelManager.NextLevel.
				case State.NextChallenge:
					if (LevelManager.IsInfiniteLevel())
					{
						UpdateMilkshakeStart(LevelManager.NextRandomLevel());
					}
					else
					{
						UpdateMilkshakeStart(LevelManager.ActiveChallengeIndex + 1);
					}
					TurnOffMilkshakeCollision();
					m_state = State.MilkshakeResetting;
					m_milkshakeResetIsNew = true;

					break;
				// Plane distance 100 replaces the 3 set when the new shake is shown. The swoosh
				// plays only on the frame m_barWipe is 0. Props take an x opposite to the bar's.
				// Once both wipes have run their time, the transition continues in
				// KickOffBackgroundLoader.
				case State.NextLevelBarOff:


					LevelManager.SetColors(true);
					m_UI.GetComponent<Canvas>().planeDistance = 100;
					
					if (m_barWipe == 0)
					{
						DarkTonic.MasterAudio.MasterAudio.PlaySound("LevelSwooshBar");
					}

					if (m_barWipe < m_barOffTimeOffset)
					{
						m_barWipe += Time.deltaTime;
					}
					else if (m_barWipe < m_barOffTime + m_barOffTimeOffset)
					{
						Vector3 desiredPos = new Vector3(m_barOffCurve.Evaluate((m_barWipe - m_barOffTimeOffset) / m_barOffTime) * m_barOffDistance, 0);
						
						m_levelManager.transform.localPosition = desiredPos + new Vector3(0, 0, 20);
						
						m_milkshake.transform.localPosition = m_milkshakeResetStart + desiredPos;
						
						m_milkshake.OffsetObjectsFromEnd(desiredPos);
						
						m_barWipe += Time.deltaTime;
						
						
					}
					if (m_propsWipe < m_propsOffTime)
					{
						Vector3 desiredPos = m_levelManager.GetForegroundStart() - new Vector3(0, m_propsOffCurve.Evaluate((m_propsWipe) / m_propsOffTime) * m_propsOffDistance);
						
						desiredPos.x = -m_levelManager.transform.localPosition.x;
						desiredPos.z = -10;
						
						m_levelManager.GetProps().transform.localPosition = desiredPos;
						
						m_propsWipe += Time.deltaTime;


					}

					if (m_barWipe >= m_barOffTime + m_barOffTimeOffset && m_propsWipe >= m_propsOffTime)
					{
						Instance.KickOffBackgroundLoader();
					}
					break;
				// Slides the outgoing background and board vertically by the curve. When the time
				// is up, it destroys them, returns to WaitingForDrop and enables the menu button.
				// It then shows any pending replay interstitial and, in shipping builds, tries the
				// rate prompt.
				case State.NextLevelBackgroundOff:
					if (m_previousBackground != null)
					{
						Vector3 desiredPos = m_backgroundStart + new Vector3(0, m_backgroundOffCurve.Evaluate(m_backgroundWipe / m_backgroundOffTime) * m_backgroundOffDistance, 0);
						
						desiredPos.z = -5;
						
						m_previousBackground.transform.localPosition = desiredPos;

						desiredPos = m_backingBoardStart + new Vector3(0, m_backgroundOffCurve.Evaluate((m_backgroundWipe) / m_backgroundOffTime) * m_backgroundOffDistance, 0);
						
						desiredPos.z = -15;
						
						m_previousBackingBoard.transform.localPosition = desiredPos;



						m_backgroundWipe += Time.deltaTime;
						
						if (m_backgroundWipe >= m_backgroundOffTime)
						{
							Destroy(m_previousBackground);
							Destroy(m_previousBackingBoard.gameObject);
							LevelManager.SetColors(true);
							
							
							m_previousBackground = null;
							
							LevelManager.SetColors(true);
							
							m_state = State.WaitingForDrop;

							m_UI.EnableMenuButton();

							if (replayFBAd)
							{
								replayFBAd = false;
								Instance.AdController.ShowFacebookInterstitial();
							}

							if(m_shippingBuild)
							{
								m_rateItNow.AttemptRateItNow();
							}
						}
					}
					break;
				case State.ShowAd:
					m_adController.SubtractPoints();
					m_UI.ShowAd();
					m_state = State.WaitForAd;
					break;
				// Assist chances granted by the ad lead to a retry after a 1-second delay. Without
				// them, an infinite run resets, and other levels lose their challenge progress.
				case State.WaitForAd:
					if (GetAdAssistChances() != 0)
					{
						m_stateTimer = 1;
						m_dontFillup = true;
						RestartChallenge(false);
					}
					else if (LevelManager.IsInfiniteLevel())
					{
						m_infiniteSeenAd = false;
						ResetInfiniteScore();
						LevelManager.PickRandomChallenge();
						m_state = State.NextChallenge;
						m_dontFillup = true;
					}
					else
					{
						m_popsLeft = LevelManager.ActiveChallengeIndex;
						m_state = State.RemovingChallengeProgress;
					}
					break;
				default:
					break;
			}
		}
	}

	/// <summary>
	/// Elapsed seconds of the background, bar and props wipes; LevelComplete and
	/// KickOffBackgroundLoader zero them.
	/// </summary>
	private float m_backgroundWipe = 0f;
	private float m_barWipe = 0f;
	private float m_propsWipe = 0f;

	private bool m_simulating = false;
	private float m_currentSimulate = 0;

	/// <summary>
	/// Set when an ad was offered during the current infinite run, so a run gets at most one;
	/// cleared when the run resets.
	/// </summary>
	public bool m_infiniteSeenAd = false;

	/// <summary>
	/// Slides this session; the jump dialog waits until this is above 0.
	/// </summary>
	public int m_slidCount = 0;

	/// <summary>
	/// Slides this session; used to load the cloud save every fifth slide.
	/// </summary>
	private int m_slideLoadCount = 0;

	/// <summary>
	/// Furthest level reached, as an index into LevelManager.m_levels.
	/// </summary>
	private int m_maxLevelVisited;
	private int m_tapCounter = 0;

	/// <summary>
	/// Found by root object name in Awake's scan.
	/// </summary>
	private Camera m_mainCamera;
	private Camera m_UICamera;

	/// <summary>
	/// Target and pending flag set by DoJump; ResetProgress clears the flag.
	/// </summary>
	private int m_levelToJumpTo;
	private bool m_needsJump;
}

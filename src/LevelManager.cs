/*
 * Builds and runs the playing bar for the active level and challenge. Loading and challenge
 * changes set the active indices, pick a wind and call BuildBar, which replaces the previous bar
 * with one kinematic collider object per geometry group, adds each island from
 * Level.CreateGeometry to its group as a collider path and a renderer, and places a trigger prefab
 * over islands whose object type has one. Each frame, Update slides a freshly loaded bar in from
 * the right, oscillates the groups and teleporters through MovePlatforms, and samples the
 * teleporter exit's velocity. The other members read the active level and group for colours,
 * props, camera angle and sounds, and keep a per-level perfect string in SaveManager.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

/// <summary>
/// Loads a level and challenge and builds the bar: each island of Level.CreateGeometry becomes a
/// path of the polygon collider (layer 8) on its group's "Collider<n>" object, which moves per the
/// challenge's movements, and islands whose object type has a prefab (goal, ice, mud) get an
/// instance over them. It also tracks the active level and challenge, wind, teleporters, perfects,
/// level groups and their colours, background props, goal highlights, and the level's sounds and
/// events.
/// </summary>
public class LevelManager : MonoBehaviour
{
    private const int k_tableLayer = 8;

    [SerializeField] public List<Level> m_levels = new List<Level>();
    [SerializeField] public LevelManagerProperties m_properties;
    [SerializeField] public LevelObjectTypes m_objectTypesPrefab;
    [SerializeField] private LevelGroup m_levelGroup;
    [SerializeField] private Milkshake m_defaultMilkshake;
    [SerializeField] private GameObject m_defaultProps;
    [SerializeField] private GameObject m_defaultPropsBackground;
    [Tooltip("How far right of its place the bar starts when a level moves in")]
    [SerializeField] private float m_barMoveInDistance = 15.0f;

    /// <summary>
    /// Rendering state of one island; m_glow is set only for islands whose type has a prefab, and
    /// m_highlighted stops SetColors from overwriting a highlighted goal's front colour.
    /// </summary>
    private class IslandVisual
    {
        public MeshRenderer m_renderer;
        public SpriteRenderer m_glow;
        public LevelChallengeObjectType m_objectType;
        public bool m_highlighted;
    }

    private int m_activeLevel;
    private int m_activeChallenge;
    /// <summary>
    /// Challenge index chosen by PickRandomChallenge and used by NextLevel in the endless level; it
    /// stays 0 until the first pick.
    /// </summary>
    private int m_nextRandomChallenge;
    /// <summary>
    /// Set to true only by LoadLevel and RestartLevel, never by ChangeChallenge, so one miss in any
    /// challenge spoils the whole level.
    /// </summary>
    private bool m_levelPerfect = true;
    private Vector2 m_wind = Vector2.zero;

    private Transform m_bar;
    /// <summary>
    /// Move-in progress from 0 to 1; it starts at 1 so a bar that is not being loaded stays at its
    /// place.
    /// </summary>
    private float m_barMoveTime = 1.0f;
    private List<Transform> m_colliders = new List<Transform>();
    private List<IslandVisual> m_islands = new List<IslandVisual>();
    /// <summary>
    /// Keyed by the zone object's name, which is the type name followed by the island index, e.g.
    /// type "goal" on island 3 gives "goal3".
    /// </summary>
    private Dictionary<string, IslandVisual> m_goals = new Dictionary<string, IslandVisual>();

    private GameObject m_props;
    /// <summary>
    /// The props' resting local position: the prefab's x and y, with z forced to -10.
    /// </summary>
    private Vector3 m_foregroundStart;

    private TeleporterEntry m_teleporterEntry;
    private TeleporterExit m_teleporterExit;
    private Vector2 m_lastExitPosition;
    /// <summary>
    /// A rolling window of per-frame exit velocities, trimmed in Update to m_teleporterSmoothFrames
    /// entries.
    /// </summary>
    private Queue<Vector2> m_exitVelocities = new Queue<Vector2>();

    public int ActiveLevelIndex
    {
        get { return m_activeLevel; }
    }

    public int ActiveChallengeIndex
    {
        get { return m_activeChallenge; }
    }

    public Level ActiveLevel
    {
        get { return m_levels[m_activeLevel]; }
    }

    public int GetChallengeCount
    {
        get { return ActiveLevel.m_challenges.Count; }
    }

    private LevelChallenge ActiveChallenge
    {
        get { return ActiveLevel.m_challenges[m_activeChallenge]; }
    }

    public bool IsLastChallenge()
    {
        // With 5 challenges this is true only at index 4.
        return m_activeChallenge == GetChallengeCount - 1;
    }

    public bool IsInfiniteLevel()
    {
        return m_activeLevel == m_properties.m_levelForInfinity;
    }

    #region Loading

    public void LoadLevel(int level)
    {
        LoadLevel(level, 0);
    }

    /// <summary>
    /// Builds the level at that challenge off to the right and starts its move-in; the shake is
    /// recreated only once LevelMoveFinished.
    /// </summary>
    public void LoadLevel(int level, int challenge)
    {
        // The wind is picked before BuildBar, and m_levelPerfect is reset because a new level
        // starts here.
        m_activeLevel = level;
        m_activeChallenge = challenge;
        m_levelPerfect = true;
        RepickWind();
        BuildBar();
        m_barMoveTime = 0.0f;
        // Set after BuildBar because BuildBar copies the old bar's position onto the new one; with
        // m_barMoveTime at 0, Update then slides the bar back to x 0.
        m_bar.localPosition = new Vector3(m_barMoveInDistance, 0, 0);
        Game.Instance.LevelLoadCallback(level);
    }

    public bool LevelMoveFinished()
    {
        return m_barMoveTime >= 1.0f;
    }

    public void NextLevel()
    {
        // The endless level never advances: it jumps to the preselected challenge. Otherwise it
        // goes to the next challenge, then the next level; on the last challenge of the last level
        // nothing happens.
        if (IsInfiniteLevel())
        {
            ChangeChallenge(m_nextRandomChallenge);
        }
        else if (!IsLastChallenge())
        {
            ChangeChallenge(m_activeChallenge + 1);
        }
        else if (m_activeLevel < m_levels.Count - 1)
        {
            LoadLevel(m_activeLevel + 1);
            Game.Instance.RecreateMilkshake();
        }
    }

    public void PreviousLevel()
    {
        if (m_activeChallenge > 0)
        {
            ChangeChallenge(m_activeChallenge - 1);
        }
        else if (m_activeLevel > 0)
        {
            // Stepping back a level lands on that level's last challenge, e.g. from level 3
            // challenge 0, with level 2 holding 4 challenges, it loads level 2 challenge 3.
            LoadLevel(m_activeLevel - 1, m_levels[m_activeLevel - 1].m_challenges.Count - 1);
            Game.Instance.RecreateMilkshake();
        }
    }

    /// <summary>
    /// The same challenge again, with the same wind.
    /// </summary>
    public void RestartChallenge()
    {
        // No RepickWind and no reset of m_levelPerfect, so the wind and the perfect state carry
        // over.
        BuildBar();
        Game.Instance.RecreateMilkshake();
    }

    /// <summary>
    /// Back to the first challenge; Game recreates the shake itself.
    /// </summary>
    public void RestartLevel()
    {
        m_activeChallenge = 0;
        m_levelPerfect = true;
        RepickWind();
        // Neither the bar position nor m_barMoveTime is touched, so there is no move-in.
        BuildBar();
    }

    private void ChangeChallenge(int challenge)
    {
        // The bar keeps its position through BuildBar, so a challenge change does not slide in.
        m_activeChallenge = challenge;
        RepickWind();
        BuildBar();
        Game.Instance.RecreateMilkshake();
    }

    /// <summary>
    /// Picks any challenge of the endless level for its next load.
    /// </summary>
    public void PickRandomChallenge()
    {
        // The int Random.Range excludes its upper bound: with 6 challenges it gives 0 to 5.
        m_nextRandomChallenge = Random.Range(0, m_levels[m_properties.m_levelForInfinity].m_challenges.Count);
    }

    public int NextRandomLevel()
    {
        // Returns the challenge index picked by PickRandomChallenge.
        return m_nextRandomChallenge;
    }

    #endregion

    #region Bar

    public LevelChallengeObjectType GetObjectType(string name)
    {
        // List.Find gives null when no type has that name.
        return m_objectTypesPrefab.m_objectTypes.Find(type => type.m_name == name);
    }

    private void BuildBar()
    {
        Vector3 barPosition = Vector3.zero;
        if (m_bar != null)
        {
            // The old bar's position carries over, so a rebuild during the move-in keeps its
            // place.
            barPosition = m_bar.localPosition;
            // DestroyImmediate removes the old colliders and goal zones at once, rather than
            // leaving them alongside the new ones until the end of the frame.
            DestroyImmediate(m_bar.gameObject);
        }
        m_bar = new GameObject("Bar").transform;
        m_bar.SetParent(transform, false);
        m_bar.localPosition = barPosition;
        m_colliders.Clear();
        m_islands.Clear();
        m_goals.Clear();

        Level level = ActiveLevel;
        LevelChallenge challenge = ActiveChallenge;
        // MovePlatforms indexes m_movements by group number, so this runs with the group count
        // before any group is moved.
        challenge.EnsureMovement(level.GetGroupCount());
        for (int group = 0; group < level.GetGroupCount(); group++)
        {
            GameObject colliderObject = new GameObject("Collider" + group);
            colliderObject.layer = k_tableLayer;
            colliderObject.transform.SetParent(m_bar, false);
            // Kinematic, so the groups move only by having their localPosition set, not through
            // physics forces.
            colliderObject.AddComponent<Rigidbody2D>().isKinematic = true;
            // One collider a group, one path an island: a shake sliding from island to island
            // stays in one contact, so Milkshake keeps the platform it rides.
            colliderObject.AddComponent<PolygonCollider2D>().pathCount = 0;
            m_colliders.Add(colliderObject.transform);
        }

        // Each island's m_group must be below the group count, or the m_colliders lookup below
        // throws.
        GeometryResult geometry = level.CreateGeometry(this, m_activeChallenge);
        for (int i = 0; i < geometry.m_islands.Count; i++)
        {
            Island island = geometry.m_islands[i];
            Transform group = m_colliders[island.m_group];
            PolygonCollider2D groupCollider = group.GetComponent<PolygonCollider2D>();
            groupCollider.pathCount++;
            // The paths grow one at a time, so each island becomes the last path of its group's
            // collider.
            groupCollider.SetPath(groupCollider.pathCount - 1, island.GetFullPoints());

            IslandVisual visual = new IslandVisual();
            visual.m_objectType = island.m_objectType;
            GameObject visualObject = new GameObject("Island" + i);
            visualObject.transform.SetParent(group, false);
            visual.m_renderer = visualObject.AddComponent<MeshRenderer>();
            // Slot 0 is the front, coloured by SetColors and HighlightGoal; slot 1 is the top,
            // coloured from the object type or the highlight.
            visual.m_renderer.materials = new Material[] { new Material("Bar"), new Material("BarTop") };
            m_islands.Add(visual);

            // Only object types with a prefab get a zone, a glow and an entry in m_goals; other
            // islands are plain bar.
            if (island.m_objectType.m_gameObject != null)
            {
                Vector2 left = island.m_topPoints[0];
                Vector2 right = island.m_topPoints[island.m_topPoints.Count - 1];
                GameObject zone = Instantiate(island.m_objectType.m_gameObject);
                zone.name = island.m_objectType.m_name + i;
                zone.transform.SetParent(group, false);
                // The zone is centred between the first and last top points and is as wide as
                // their x span: left (2,1) and right (6,3) give position (4,2) and width 4, while
                // the prefab's BoxCollider2D keeps its height.
                zone.transform.localPosition = new Vector3((left.x + right.x) / 2.0f, (left.y + right.y) / 2.0f, 0);
                BoxCollider2D trigger = zone.GetComponent<BoxCollider2D>();
                trigger.size = new Vector2(right.x - left.x, trigger.size.y);

                GameObject glow = new GameObject("Glow");
                glow.transform.SetParent(visualObject.transform, false);
                visual.m_glow = glow.AddComponent<SpriteRenderer>();
                m_goals[zone.name] = visual;
                // This gives the fresh goal its type's top colour and a hidden glow.
                UnhighlightGoal(zone.name);
            }
        }

        // False leaves the shader globals alone, so the background keeps its colours.
        SetColors(false);
        CreateTeleporters();
        // Puts each group at its current oscillation offset at once instead of waiting for Update.
        MovePlatforms();
    }

    /// <summary>
    /// The bar's top height at x for that challenge (-1: the active one).
    /// </summary>
    public float RayCast(float x, int challenge)
    {
        // The geometry is rebuilt on every call. Group movements and the bar's x offset are
        // ignored: the first island in list order whose top edge covers x gives the height, plus
        // this object's world y, which is also the result when no island covers x.
        GeometryResult geometry = ActiveLevel.CreateGeometry(this, challenge == -1 ? m_activeChallenge : challenge);
        foreach (Island island in geometry.m_islands)
        {
            Edge top = island.GetMatchingTopX(x);
            if (top.a != top.b)
            {
                return top.LineIntersectionPoint(x).y + transform.position.y;
            }
        }
        return transform.position.y;
    }

    private static Vector2 Oscillate(Vector2 min, Vector2 max, float time, float timeOffset)
    {
        // A period of zero or less means no movement: the object stays at min, and the division
        // below is avoided.
        if (time <= 0.0f)
        {
            return min;
        }
        // The sine is mapped to 0..1, so the offset sweeps min, max, min once a period. With time
        // 4 and offset 0, t=1 gives max and t=3 gives min; Time.time is used, so a rebuild does
        // not restart the phase.
        return Vector2.Lerp(min, max, 0.5f + 0.5f * Mathf.Sin(2.0f * Mathf.PI * (Time.time + timeOffset) / time));
    }

    private void MovePlatforms()
    {
        LevelChallenge challenge = ActiveChallenge;
        for (int group = 0; group < m_colliders.Count; group++)
        {
            LevelChallengeMovement movement = challenge.m_movements[group];
            Vector2 offset = Oscillate(movement.m_min, movement.m_max, movement.m_time, movement.m_timeOffset);
            // The z offset is taken as is, without oscillation.
            m_colliders[group].localPosition = new Vector3(offset.x, offset.y, movement.m_zOffset);
        }

        // Entry and exit are created together, so checking the entry covers both.
        if (m_teleporterEntry != null)
        {
            // The challenge's base position plus its own oscillation, in the bar's local space.
            Vector2 entry = challenge.m_teleporterEntryPosition + Oscillate(challenge.m_teleporterEntryMinMovement, challenge.m_teleporterEntryMaxMovement, challenge.m_teleporterEntryMovementTime, challenge.m_teleporterEntryMovementTimeOffset);
            m_teleporterEntry.transform.localPosition = entry;
            Vector2 exit = challenge.m_teleporterExitPosition + Oscillate(challenge.m_teleporterExitMinMovement, challenge.m_teleporterExitMaxMovement, challenge.m_teleporterExitMovementTime, challenge.m_teleporterExitMovementTimeOffset);
            m_teleporterExit.transform.localPosition = exit;
        }
    }

    void Update()
    {
        if (m_bar == null)
        {
            return;
        }

        if (m_barMoveTime < 1.0f)
        {
            // The speed scales the progress: at speed 2 and a frame time of 0.1, progress grows
            // 0.2 a frame and ends after 5 frames.
            m_barMoveTime = Mathf.Min(1.0f, m_barMoveTime + Time.deltaTime * m_properties.m_barPositionTransitionSpeed);
            float x = Mathf.Lerp(m_barMoveInDistance, 0.0f, m_properties.m_barPositionTransition.Evaluate(m_barMoveTime));
            // The last frame snaps x to exactly 0, whatever the curve's end value is.
            m_bar.localPosition = new Vector3(m_barMoveTime >= 1.0f ? 0.0f : x, 0, 0);
        }

        MovePlatforms();

        // A zero frame time (paused) is skipped to avoid a division by zero. The velocity is in
        // world space, so the bar's move-in adds to it.
        if (m_teleporterExit != null && Time.deltaTime > 0.0f)
        {
            Vector2 exitPosition = m_teleporterExit.transform.position;
            m_exitVelocities.Enqueue((exitPosition - m_lastExitPosition) / Time.deltaTime);
            // Drops the oldest samples until at most m_teleporterSmoothFrames remain.
            while (m_exitVelocities.Count > m_properties.m_teleporterSmoothFrames)
            {
                m_exitVelocities.Dequeue();
            }
            m_lastExitPosition = exitPosition;
        }
    }

    #endregion

    #region Teleporters

    private void CreateTeleporters()
    {
        // Cleared first, so a challenge without teleporters leaves none; the old instances were
        // children of the destroyed bar.
        m_teleporterEntry = null;
        m_teleporterExit = null;
        m_exitVelocities.Clear();
        LevelChallenge challenge = ActiveChallenge;
        if (!challenge.m_teleportersEnabled)
        {
            return;
        }

        GameObject entry = Instantiate(m_properties.m_teleporterEntryPrefab);
        entry.transform.SetParent(m_bar, false);
        entry.transform.localRotation = Quaternion.Euler(0, 0, challenge.m_teleporterEntryAngle);
        m_teleporterEntry = entry.GetComponent<TeleporterEntry>();

        GameObject exit = Instantiate(m_properties.m_teleporterExitPrefab);
        exit.transform.SetParent(m_bar, false);
        exit.transform.localRotation = Quaternion.Euler(0, 0, challenge.m_teleporterExitAngle);
        m_teleporterExit = exit.GetComponent<TeleporterExit>();

        // Placed before m_lastExitPosition is taken, so the first velocity sample measures
        // movement, not the jump from the origin.
        MovePlatforms();
        m_lastExitPosition = m_teleporterExit.transform.position;
    }

    public float TeleporterShrinkDownTime
    {
        // These teleporter accessors need the active challenge to have teleporters enabled;
        // otherwise m_teleporterEntry and m_teleporterExit are null.
        get { return m_teleporterEntry.m_shrinkDownTime; }
    }

    public float TeleporterShrinkDownScale
    {
        get { return m_teleporterEntry.m_shrinkDownScale; }
    }

    public AnimationCurve TeleporterEntryCurve
    {
        get { return m_teleporterEntry.m_enterCurve; }
    }

    public Vector2 GetTeleporterEntryPosition()
    {
        return m_teleporterEntry.transform.position;
    }

    public Vector2 GetTeleporterExitPosition()
    {
        return m_teleporterExit.transform.position;
    }

    public float GetTeleporterExitAngle()
    {
        // Read from the challenge data; the exit's rotation is set from this same value once, when
        // it is created.
        return ActiveChallenge.m_teleporterExitAngle;
    }

    /// <summary>
    /// The exit's own velocity, averaged over the last m_teleporterSmoothFrames frames.
    /// </summary>
    public Vector2 GetTeleporterExitVelocity()
    {
        Vector2 sum = Vector2.zero;
        foreach (Vector2 velocity in m_exitVelocities)
        {
            sum += velocity;
        }
        // With no samples yet, for example right after CreateTeleporters, this gives zero.
        return m_exitVelocities.Count == 0 ? Vector2.zero : sum / m_exitVelocities.Count;
    }

    public void PlayTeleporterEnterStart()
    {
        m_teleporterEntry.m_onTeleportStart.Invoke();
    }

    public void PlayTeleporterEnterThrow()
    {
        m_teleporterEntry.m_onTeleportThrow.Invoke();
    }

    public void PlayTeleporterExit()
    {
        m_teleporterExit.m_onExit.Invoke();
    }

    #endregion

    #region Wind

    public Vector2 GetWindDirection()
    {
        return m_wind;
    }

    public void RepickWind()
    {
        List<Vector2> winds = ActiveChallenge.m_wind;
        // An empty list means no wind; otherwise each entry is equally likely, so a wind listed
        // twice comes up twice as often.
        m_wind = winds.Count == 0 ? Vector2.zero : winds[Random.Range(0, winds.Count)];
    }

    #endregion

    #region Perfects

    /// <summary>
    /// One character a level before the endless one, '1' when perfected.
    /// </summary>
    private char[] PerfectBoard()
    {
        // The board is m_levelForInfinity long; missing places and any character other than '1'
        // become '0', and longer saved strings are cut. With 5 levels, "1x1" gives "10100".
        string saved = SaveManager.HasKey("Perfect") ? SaveManager.GetString("Perfect") : string.Empty;
        char[] board = new char[m_properties.m_levelForInfinity];
        for (int i = 0; i < board.Length; i++)
        {
            board[i] = i < saved.Length && saved[i] == '1' ? '1' : '0';
        }
        return board;
    }

    public string MergePerfects(string perfects)
    {
        char[] board = PerfectBoard();
        // An OR merge that never clears a '1': board "10100" with perfects "011" gives "11100".
        // The result is returned, not saved.
        for (int i = 0; i < board.Length && i < perfects.Length; i++)
        {
            if (perfects[i] == '1')
            {
                board[i] = '1';
            }
        }
        return new string(board);
    }

    public void NotPerfectLevel()
    {
        m_levelPerfect = false;
    }

    public bool IsCurrentLevelPerfect()
    {
        return m_levelPerfect;
    }

    public void TestForPerfectLevel()
    {
        char[] board = PerfectBoard();
        // Saves only on a new perfect; the endless level's index equals the board length, so it is
        // never recorded.
        if (m_levelPerfect && m_activeLevel < board.Length && board[m_activeLevel] != '1')
        {
            board[m_activeLevel] = '1';
            SaveManager.SetString("Perfect", new string(board));
            SaveManager.Save();
        }
    }

    public bool HasUserPerfectedLevel(int level)
    {
        char[] board = PerfectBoard();
        return level < board.Length && board[level] == '1';
    }

    public int GetPerfectCount()
    {
        return System.Array.FindAll(PerfectBoard(), c => c == '1').Length;
    }

    #endregion

    #region Groups and colours

    public int GetGroupDivisor()
    {
        return m_levelGroup.m_levelsPerGroup;
    }

    public int GetGroupCount()
    {
        return m_levelGroup.m_groups.Count;
    }

    public LevelGroup.LevelGroupObject GetLevelGroup(int group)
    {
        return m_levelGroup.m_groups[group];
    }

    private LevelGroup.LevelGroupObject ActiveGroup
    {
        // Groups are levels divided by levels per group, clamped to the last group: with 5 per
        // group and 3 groups, level 17 gives 3, clamped to 2.
        get { return GetLevelGroup(Mathf.Min(m_activeLevel / GetGroupDivisor(), GetGroupCount() - 1)); }
    }

    public Color GetColor0ForGroup(int group)
    {
        return GetLevelGroup(group).m_color1;
    }

    public Color GetColor1ForGroup(int group)
    {
        return GetLevelGroup(group).m_color2;
    }

    public Color GetColor2ForGroup(int group)
    {
        return GetLevelGroup(group).m_color3;
    }

    private void SetGlobalColors(int group)
    {
        // _Color0 to _Color2 get the group's m_color1 to m_color3.
        Shader.SetGlobalColor("_Color0", GetColor0ForGroup(group));
        Shader.SetGlobalColor("_Color1", GetColor1ForGroup(group));
        Shader.SetGlobalColor("_Color2", GetColor2ForGroup(group));
    }

    /// <summary>
    /// The bar takes the active group's front colour; the shader globals (the background's
    /// colours) follow only when asked, so the old background keeps its own while it wipes away.
    /// </summary>
    public void SetColors(bool applyGlobals)
    {
        LevelGroup.LevelGroupObject group = ActiveGroup;
        // A group can override the bar's front colour; otherwise the shared default is used.
        Color front = group.m_overrideBarFrontColor ? group.m_barFrontColor : m_properties.m_barFrontColor;
        foreach (IslandVisual island in m_islands)
        {
            // Highlighted goals keep their highlight front colour.
            if (!island.m_highlighted)
            {
                island.m_renderer.materials[0].color = front;
            }
        }
        if (applyGlobals)
        {
            SetGlobalColors(Mathf.Min(m_activeLevel / GetGroupDivisor(), GetGroupCount() - 1));
        }
    }

    /// <summary>
    /// The colours of the group just unlocked, for the new-shake card.
    /// </summary>
    public void SetColorsNewShake()
    {
        // The group after the active level's, clamped to the last group.
        SetGlobalColors(Mathf.Min(m_activeLevel / GetGroupDivisor() + 1, GetGroupCount() - 1));
    }

    public Milkshake GetMilkshake()
    {
        return ActiveGroup.m_milkshake != null ? ActiveGroup.m_milkshake : m_defaultMilkshake;
    }

    public GameObject GetBackgroundPrefab(GameObject defaultBackground)
    {
        // The order is the level's override, then the group's prefab, then the default passed in.
        if (ActiveLevel.m_backgroundPrefabOverride != null)
        {
            return ActiveLevel.m_backgroundPrefabOverride;
        }
        return ActiveGroup.m_backgroundPrefab != null ? ActiveGroup.m_backgroundPrefab : defaultBackground;
    }

    public GameObject GetWindPrefab()
    {
        return ActiveGroup.m_wind != null ? ActiveGroup.m_wind : m_properties.m_windObject;
    }

    public float GetCameraAngle()
    {
        List<float> angles = ActiveGroup.m_angles;
        // Uses the level's place within its group, wrapped by the angle count: with 5 per group,
        // level 7 and 3 angles, index 2 % 3 gives 2.
        return angles.Count == 0 ? 0.0f : angles[(m_activeLevel % GetGroupDivisor()) % angles.Count];
    }

    #endregion

    #region Props

    public void CreateBackgroundProps(GameObject background)
    {
        Level level = ActiveLevel;
        // Same order as the background prefab, ending at m_defaultPropsBackground, which may be
        // null, and then no background props are made.
        GameObject propsBackground = level.m_propsBgPrefabOverride != null ? level.m_propsBgPrefabOverride : (ActiveGroup.m_propsBgPrefab != null ? ActiveGroup.m_propsBgPrefab : m_defaultPropsBackground);
        if (propsBackground != null)
        {
            Instantiate(propsBackground).transform.SetParent(background.transform, false);
        }

        // Only the foreground props are tracked and replaced here; the background props live under
        // the background object passed in.
        if (m_props != null)
        {
            Destroy(m_props);
        }
        GameObject props = level.m_propsPrefabOverride != null ? level.m_propsPrefabOverride : (ActiveGroup.m_propsPrefab != null ? ActiveGroup.m_propsPrefab : m_defaultProps);
        m_props = Instantiate(props);
        m_props.transform.SetParent(transform, false);
        // Read from the prefab, not from the instance, so the start is the prefab's own local
        // position.
        Vector3 start = props.transform.localPosition;
        m_foregroundStart = new Vector3(start.x, start.y, -10);
        m_props.transform.localPosition = m_foregroundStart;
    }

    public GameObject GetProps()
    {
        return m_props;
    }

    public Vector3 GetForegroundStart()
    {
        return m_foregroundStart;
    }

    public void SetForegroundX(float x)
    {
        // The props functions below need CreateBackgroundProps to have run first. This offsets x
        // from the start rather than adding to the current position.
        m_props.transform.localPosition = m_foregroundStart + new Vector3(x, 0, 0);
    }

    public void SmoothBackForeground(float amount)
    {
        // Closes the given fraction of the remaining gap: amount 0.25 with an offset of 8 leaves
        // 6.
        m_props.transform.localPosition += (m_foregroundStart - m_props.transform.localPosition) * amount;
    }

    public void ResetForeground()
    {
        m_props.transform.localPosition = m_foregroundStart;
    }

    #endregion

    #region Goal highlight

    public void HighlightGoal(string goalName)
    {
        IslandVisual goal;
        // Names that are not goals of the current bar are ignored.
        if (m_goals.TryGetValue(goalName, out goal))
        {
            goal.m_highlighted = true;
            // m_highlighted keeps SetColors from putting the normal front colour back.
            goal.m_renderer.materials[0].color = m_properties.m_goalHighlightBarColor;
            goal.m_renderer.materials[1].color = m_properties.m_goalHighlightBarTopColor;
        }
    }

    public void SetGoalAlpha(string goalName, float alpha)
    {
        IslandVisual goal;
        if (m_goals.TryGetValue(goalName, out goal))
        {
            Color glow = m_properties.m_goalHighlightEdgeColor;
            glow.a = alpha;
            goal.m_glow.color = glow;
        }
    }

    public void UnhighlightGoal(string goalName)
    {
        IslandVisual goal;
        if (m_goals.TryGetValue(goalName, out goal))
        {
            goal.m_highlighted = false;
            // The top colour comes back from the type; the front colour comes back through
            // SetColors, which recolours every island that is not highlighted.
            goal.m_renderer.materials[1].color = goal.m_objectType.m_barTopColor;
            SetGoalAlpha(goalName, 0.0f);
            SetColors(false);
        }
    }

    #endregion

    #region Sounds and events

    public void PlayWhoosh(float power)
    {
        // Medium is the default; any weight other than light or heavy uses it. The volume comes
        // from the curve at the given power.
        string sound = m_properties.m_whooshSoundMediumName;
        if (Game.Instance.Milkshake.m_weight == Milkshake.Weight.Light)
        {
            sound = m_properties.m_whooshSoundLightName;
        }
        else if (Game.Instance.Milkshake.m_weight == Milkshake.Weight.Heavy)
        {
            sound = m_properties.m_whooshSoundHeavyName;
        }
        MasterAudio.PlaySound(sound, m_properties.m_whooshCurve.Evaluate(power));
    }

    public void MilkshakeShatter()
    {
        // The event fires first. Metal and plastic containers pick their sound whatever the
        // weight; only other materials choose by weight.
        m_properties.m_onMilkshakeShatter.Invoke();

        Milkshake milkshake = Game.Instance.Milkshake;
        string sound = m_properties.m_smashMediumGlassName;
        if (milkshake.m_containerMaterial == Milkshake.ContainerMaterial.Metal)
        {
            sound = m_properties.m_smashMetalName;
        }
        else if (milkshake.m_containerMaterial == Milkshake.ContainerMaterial.Plastic)
        {
            sound = m_properties.m_smashPlasticName;
        }
        else if (milkshake.m_weight == Milkshake.Weight.Light)
        {
            sound = m_properties.m_smashLightGlassName;
        }
        else if (milkshake.m_weight == Milkshake.Weight.Heavy)
        {
            sound = m_properties.m_smashHeavyGlassName;
        }
        MasterAudio.PlaySound(sound);
    }

    public void MilkshakeSpawn()
    {
        m_properties.m_onMilkshakeSpawn.Invoke();
    }

    #endregion
}

/*
 * Holds Inspector-tuned settings for bar meshes, goal highlighting, position transitions,
 * milkshake events, sound names and special objects such as boost pads, springs, teleporters and
 * wind. Its Start and Update are empty, so the component does no work of its own and only carries
 * these values.
 */
using UnityEngine;
using UnityEngine.Events;

public class LevelManagerProperties : MonoBehaviour
{
    /// Mesh properties for rendering bar
    [SerializeField]
    public float m_barTopHeight = 0.25f;
    /// <summary>
    /// Unity serializes public fields anyway, so the SerializeField attribute on these public
    /// members changes nothing.
    /// </summary>
    [SerializeField]
    public float m_barTopTopHeight = 0.1f;
    [SerializeField]
    public float m_edgingWidth = 0.015f;
    [SerializeField]
    public float m_barOverhang = 0.25f;
    [SerializeField]
    public float m_chunkinessAmount = 0.5f;
    [SerializeField]
    public float m_chunkinessFrequency = 2.0f;

    /// Client Play Field Setting properties
    [SerializeField]
    public float m_barOffsetHugh = -0.415f;
    /// <summary>
    /// Initializers only set starting values; anything saved in a scene or prefab overrides them,
    /// so changing a default here does not alter existing scenes or prefabs.
    /// </summary>
    [SerializeField]
    public Color m_barFrontColor = new Color(0.7764706f, 0.0f, 0.0f, 1.0f);
    /// <summary>
    /// Color(r, g, b) sets alpha to 1, so this default is opaque like the front color.
    /// </summary>
    [SerializeField]
    public Color m_barFrontEdgeColor = new Color(0.9f, 0.0f, 0.0f);
    /// <summary>
    /// With no initializer this starts as (0, 0, 0, 0), transparent black, until set in the
    /// Inspector; the same holds for the other uninitialized colors.
    /// </summary>
    [SerializeField]
    public Color m_goalHighlightBarColor;
    [SerializeField]
    public Color m_goalHighlightBarTopColor;
    [SerializeField]
    public Color m_goalHighlightEdgeColor;
    [SerializeField]
    public float m_goalHighlightThickEdgeWidth = 0.04f;
    [SerializeField]
    public float m_goalHighlightGlowHeight = 0.3f;
    /// <summary>
    /// Defaults to 0, while the bottom value below defaults to 0.5.
    /// </summary>
    [SerializeField]
    public float m_goalHighlightGlowTopAlpha;
    [SerializeField]
    public float m_goalHighlightGlowBottomAlpha = 0.5f;
    [SerializeField]
    public float m_colliderOffset;
    [SerializeField]
    public AnimationCurve m_barPositionTransition;
    [SerializeField]
    public float m_barPositionTransitionSpeed = 1.0f;
    [SerializeField]
    public float m_platformPositionTransitionSpeed = 1.0f;

    // Events
    [SerializeField]
    public UnityEvent m_onMilkshakeSpawn;

    /// <summary>
    /// UnityEvent listeners are assigned in the Inspector and run only when some owner calls
    /// Invoke; nothing in this class invokes either event.
    /// </summary>
    [SerializeField]
    public UnityEvent m_onMilkshakeShatter;

    // Sound names
    [SerializeField]
    public string m_whooshSoundLightName;
    /// <summary>
    /// Sounds are referenced by name string, so a renamed sound is not caught here.
    /// </summary>
    [SerializeField]
    public string m_whooshSoundMediumName;
    [SerializeField]
    public string m_whooshSoundHeavyName;
    [SerializeField]
    public string m_smashMetalName;
    [SerializeField]
    public string m_smashPlasticName;
    [SerializeField]
    public string m_smashLightGlassName;
    [SerializeField]
    public string m_smashMediumGlassName;
    [SerializeField]
    public string m_smashHeavyGlassName;
    [SerializeField]
    public AnimationCurve m_whooshCurve;
    [SerializeField]
    public string m_pullbackSound;
    [SerializeField]
    public AnimationCurve m_pullbackPitch;
    [SerializeField]
    public int m_pullbackSoundBits = 20;

    // Special objects
    [SerializeField]
    public int m_levelForInfinity;

    [SerializeField]
    public float m_specialObjectMoveAmount = -0.05f;

    [SerializeField]
    public float m_boostHeight = 2.0f;
    [SerializeField]
    public AnimationCurve m_boostUpCurve;
    [SerializeField]
    public AnimationCurve m_boostReturnCurve;
    [SerializeField]
    public PhysicsMaterial2D m_boostMaterial;
    [SerializeField]
    public Color m_boostPadTopColor;
    [SerializeField]
    public Color m_boostPadBottomColor;
    [SerializeField]
    public Color m_boostPadEdgingColor;
    [SerializeField]
    public Color m_springHighlightColor = new Color(0.85f, 0.85f, 0.85f);
    [SerializeField]
    public Color m_springBackgroundColor;
    [SerializeField]
    public float m_springDistanceFromEdge = 0.1f;
    [SerializeField]
    public GameObject m_boostLightPrefab;
    /// <summary>
    /// Kept beside the plain boost light prefab; which of the two is spawned is decided outside
    /// this class.
    /// </summary>
    [SerializeField]
    public GameObject m_boostLightPrefabIce;
    [SerializeField]
    public string m_boostSoundName;

    [SerializeField]
    public GameObject m_teleporterEntryPrefab;
    [SerializeField]
    public GameObject m_teleporterExitPrefab;
    [SerializeField]
    public int m_teleporterSmoothFrames = 5;

    [SerializeField]
    public GameObject m_windObject;
    
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}

/*
 * Moves a cup through its play turn: it waits for its rigidbody to settle after spawning, takes a
 * single horizontal push through AddForce, and then watches each frame for the cup leaving the
 * play area or coming to rest inside or outside a goal, reporting these through FallenOffEdge,
 * StoppedOnGoal and StoppedOutOfGoal. Start detaches a "Straw" child and any extra bodies into the
 * scene root, records their start poses and applies wind. Lock freezes those bodies and records
 * their end poses, so LerpObjects and OffsetObjectsFromEnd can be used only after Lock.
 * StartTeleport begins a per-frame teleport sequence that UpdateTeleporting runs from Update.
 * UpdateAudio drives slide, impact and goal-hum sounds, and a physics-material list swaps the
 * collider's shared material.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using System.Collections.Generic;

public class Milkshake : MonoBehaviour
{
    /// <summary>
    /// Fetched in Start, so nothing that touches the body may run before Start.
    /// </summary>
    private Rigidbody2D								m_rigidBody				= null;
    private Collider2D								m_collider				= null;

    /// <summary>
    /// Set once AddForce applies the push, which blocks further pushes and turns on the rest and
    /// fail checks in Update; only ResetMilkshake clears it.
    /// </summary>
    private bool									m_haveActed				= false;
    /// <summary>
    /// Becomes true on the first counted Update where squared speed is 0.01 or less (speed 0.1);
    /// until then Update stops early, and AddForce and StartTeleport do nothing.
    /// </summary>
    private bool									m_haveFallen			= false;

    [SerializeField] public ContainerMaterial		m_containerMaterial		= ContainerMaterial.Glass;
    [SerializeField] public Weight					m_weight				= Weight.Medium;

    /// <summary>
    /// Seeds m_currentWaitTimeFail, which Update restores whenever the cup moves. m_waitTimeSucceed
    /// is counted down in place by Update while the cup rests in a goal and has no running copy
    /// that movement resets.
    /// </summary>
    [SerializeField] private float					m_waitTimeFail			= 1.0f;
    [SerializeField] private float					m_waitTimeSucceed		= 1.0f;
    /// <summary>
    /// Fail bounds are tested on local position: with these defaults the cup has fallen off once y
    /// is below -7 or above 7, or x is above 14.
    /// </summary>
    [SerializeField] private float					m_failX					= 14.0f;
    [SerializeField] private float					m_failY					= -7.0f;

    /// <summary>
    /// Used by SetPowerbarSpeed as animator speed = 1 + speed * (this - 1); at 1 the animator speed
    /// stays 1 for any input, and at 3 with speed 0.5 it is 2.
    /// </summary>
    [Tooltip("Increase this number to increase sensitivity, like touching arrow animation")]
    [SerializeField] private float					m_arrowAnimateSpeed		= 1.0f;

    /// <summary>
    /// Built up digit by digit in Update before the push: pressing 1 then 2 gives 0 * 10 + 0.01 =
    /// 0.01, then 0.01 * 10 + 0.02 = 0.12. AddForce resets it to zero.
    /// </summary>
    private float									m_debugForce			= 0.0f;

    /// <summary>
    /// Index 0 holds the collider's starting material, added in Start. RemovePhysicsMaterial sets
    /// slots to null and never removes them, so indices returned by AddPhysicsMaterial stay valid.
    /// </summary>
    private List<PhysicsMaterial2D>					m_materials				= new List<PhysicsMaterial2D>();
    private int										m_currentMaterial		= 0;

    [SerializeField] private Animator				m_powerAnimator			= null;
    [SerializeField] private Animator				m_litUpAnimator			= null;
    [SerializeField] private SpriteRenderer			m_colorisePowerbar		= null;
    [SerializeField] private GameObject				m_spawnEffect			= null;
    [SerializeField] private GameObject				m_celebrationEffect		= null;
    [SerializeField] private SpriteRenderer			m_liquid				= null;

    [SerializeField] private ParticleSystem			m_leftParticles			= null;
    [SerializeField] private ParticleSystem			m_rightParticles		= null;

    /// <summary>
    /// m_startFillLevel rises from 0 at this rate per second, so at 2.0 it reaches 1 in half a
    /// second; the curve maps that level to the fill passed to the pendulum.
    /// </summary>
    [Tooltip("The bigger the number, the faster it goes")]
    [SerializeField] private float					m_startFillSpeed		= 2.0f;
    [SerializeField] private AnimationCurve			m_startFillCurve		= null;

    [SerializeField] private LiquidPendulum			m_pendulumController	= null;

    /// <summary>
    /// Update counts the cup as at rest only when the absolute angular velocity is below this
    /// value.
    /// </summary>
    [Tooltip("The higher the number than the slower it stops shaking")]
    [SerializeField] private float					m_minAngularVelocity	= 1.0f;
    /// <summary>
    /// Pushed to the global shader float _ShakeScale every frame, even while locked.
    /// </summary>
    [SerializeField] private float					m_shadowScale			= 1.0f;

    /// <summary>
    /// Each body listed here is detached and tracked like the straw, unless it is the straw itself.
    /// </summary>
    [SerializeField] private Rigidbody2D[]			m_extraPhysicsObjects	= null;
    /// <summary>
    /// Keys of the start-position map define the set of detached bodies that StartTeleport shakes,
    /// Lock freezes, LerpObjects moves and OnDestroy destroys. The end maps are filled only in
    /// Lock.
    /// </summary>
    private Dictionary<Rigidbody2D, Vector3>		m_startKinematicPositions	= new Dictionary<Rigidbody2D, Vector3>();
    private Dictionary<Rigidbody2D, Vector3>		m_endKinematicPositions	= new Dictionary<Rigidbody2D, Vector3>();
    private Dictionary<Rigidbody2D, Quaternion>		m_startKinematicRotations	= new Dictionary<Rigidbody2D, Quaternion>();
    private Dictionary<Rigidbody2D, Quaternion>		m_endKinematicRotations	= new Dictionary<Rigidbody2D, Quaternion>();


    /// <summary>
    /// Body of the collider whose object name starts with "Collider" that the cup last touched. Its
    /// movement between frames is subtracted from the cup's velocity, so a cup riding a moving
    /// surface can still count as at rest.
    /// </summary>
    private Rigidbody2D								m_rgParent				= null;
    private Vector2									m_lastPos;

    private float									m_currentWaitTimeFail	= 0.0f;			// Time before the level's loss condition is considered met

    [SerializeField] private GameObject				m_visualCenter			= null;

    /// <summary>
    /// Update skips audio, teleporting and the rest checks for the first 10 unlocked frames.
    /// </summary>
    private int waitFrames									= 10;
    private float m_currentTeleportAnimationTime			= 0.0f;
    public UnityEngine.Events.UnityEvent m_onStartSliding	= null;


    private const int								k_numberOfDigits		= 10;				// For mapping keyboard input 0-9

    private bool									m_fallenOffEdge			= false;
    private bool									m_stoppedOnGoal			= false;
    private bool									m_stoppedOutOfGoal		= false;
    /// <summary>
    /// The first position past x = 10 or beyond the screen-derived height limit is stored once in
    /// m_edgeClip and returned by GetSmashLocation; until then it is the zero vector.
    /// </summary>
    private bool									m_gotFallTrack			= false;
    private Vector3									m_edgeClip				= new Vector3();
    private float									m_startFillLevel		= 0.0f;
    private bool m_locked = false;

    /// <summary>
    /// True while the collider is off layer 8, so the first frame of renewed contact plays one
    /// impact sound.
    /// </summary>
    private bool									m_wasOff				= true;

    /// <summary>
    /// Speed, position and angular velocity are captured when a teleport starts and reused when the
    /// cup is placed and released at the exit.
    /// </summary>
    private TeleportState							m_teleportState			= TeleportState.None;
    private float									m_preTeleportMagnitude	= 0.0f;
    private Vector2									m_preTeleportPosition	= new Vector2();
    private float									m_preTeleportAnglularVelocity	= 0.0f;
    /// <summary>
    /// True only while StartTeleport forces goal exits; during that time OutOfGoal still decrements
    /// m_inGoal but leaves m_hackTracking unchanged.
    /// </summary>
    private bool m_manualTriggerExit				= false;

    void Start()
    {
        m_rigidBody = GetComponent<Rigidbody2D>();
        m_collider = GetComponent<Collider2D>();

		// Keeps the original material in slot 0, the last slot that RemovePhysicsMaterial's
		// downward search can fall back to.
		m_materials.Add(m_collider.sharedMaterial);

		// Wind is applied as a ConstantForce2D of wind times mass on the cup, the straw and each
		// extra body, so every one gets the same acceleration: wind (0.5, 0) on mass 2 gives force
		// (1, 0) and acceleration 0.5. No component is added when the wind is zero.
		Vector2 windForce = Game.Instance.LevelManager.GetWindDirection();
		bool needWindForce = false;
		if (windForce.x != 0.0f || windForce.y != 0.0f)
		{
			needWindForce = true;
			ConstantForce2D wforce = gameObject.AddComponent<ConstantForce2D>();
			wforce.force = windForce * m_rigidBody.mass;
		}

		// Unparenting with worldPositionStays keeps the straw's world pose while it stops
		// following the cup's transform.
		Transform strawTransform = gameObject.transform.FindChild("Straw");
		if (strawTransform != null)
		{
			strawTransform.SetParent(null, true);

			// x and y come from the rigidbody and z from the transform; rotation is rebuilt from
			// the body's angle in degrees about the z axis.
			Vector3 startPos = new Vector3(strawTransform.gameObject.GetComponent<Rigidbody2D>().position.x, strawTransform.gameObject.GetComponent<Rigidbody2D>().position.y, strawTransform.transform.position.z);
			m_startKinematicPositions.Add(strawTransform.gameObject.GetComponent<Rigidbody2D>(), startPos );
			m_startKinematicRotations.Add(strawTransform.gameObject.GetComponent<Rigidbody2D>(), Quaternion.AngleAxis(strawTransform.gameObject.GetComponent<Rigidbody2D>().rotation, new Vector3(0, 0, 1)));

			if (needWindForce)
			{
				ConstantForce2D wforce = strawTransform.gameObject.AddComponent<ConstantForce2D>();
				wforce.force = windForce * strawTransform.gameObject.GetComponent<Rigidbody2D>().mass;
			}
		}

		foreach (Rigidbody2D extraPhysicsObject in m_extraPhysicsObjects)
		{
			// Skips a body that is already recorded, such as the straw listed again, because
			// Dictionary.Add throws on a duplicate key.
			if (!m_startKinematicPositions.ContainsKey(extraPhysicsObject))
			{
				extraPhysicsObject.transform.SetParent(null, true);
				Vector3 startPos = new Vector3(extraPhysicsObject.position.x, extraPhysicsObject.position.y, extraPhysicsObject.transform.position.z);
				// The start position keeps the transform's z, as the straw's does above; LerpObjects
				// and OffsetObjects use whatever is stored here.
				m_startKinematicPositions.Add(extraPhysicsObject, startPos);
				m_startKinematicRotations.Add(extraPhysicsObject, Quaternion.AngleAxis(extraPhysicsObject.rotation, new Vector3(0, 0, 1)));

				if (needWindForce)
				{
					ConstantForce2D wforce = extraPhysicsObject.gameObject.AddComponent<ConstantForce2D>();
					wforce.force = windForce * extraPhysicsObject.mass;
				}
			}
		}

        m_currentWaitTimeFail = m_waitTimeFail;
    }

    public Vector3 GetSmashLocation()
    {
        return m_edgeClip;
    }

    /// <summary>
    /// Shifts only the stored start positions by amount on y, which moves the l = 1 end of
    /// LerpObjects; rotations are left alone.
    /// </summary>
    public void OffsetObjects(float amount)
    {
        // Keys are copied first because assigning through the indexer while enumerating the same
        // dictionary throws.
        List<Rigidbody2D> keys = new List<Rigidbody2D>();
        foreach (KeyValuePair<Rigidbody2D, Vector3> kvp in m_startKinematicPositions)
        {
            keys.Add(kvp.Key);
        }

        foreach (Rigidbody2D rb in keys)
        {
            m_startKinematicPositions[rb] = m_startKinematicPositions[rb] + new Vector3(0.0f, amount, 0.0f);
        }
    }

    /// <summary>
    /// Returns the local y offset of the visual-center object, or 0 when none is assigned. The
    /// teleport exit subtracts it so the visual center lands on the exit point.
    /// </summary>
    public float GetVisualCenterY()
    {
        float toReturn = 0.0f;

        if (m_visualCenter != null)
        {
            toReturn = m_visualCenter.transform.localPosition.y;
        }

        return toReturn;
    }

    /// <summary>
    /// Moves the detached bodies between poses: l = 0 gives the locked end pose, l = 1 the recorded
    /// start pose, and 0.5 halfway. It needs Lock to have filled the end maps, or the lookup
    /// throws.
    /// </summary>
    public void LerpObjects(float l)
    {
        foreach (KeyValuePair<Rigidbody2D, Vector3> kvp in m_startKinematicPositions)
        {
            kvp.Key.transform.position = Vector3.Lerp( m_endKinematicPositions[kvp.Key], kvp.Value, l );
        }
        foreach (KeyValuePair<Rigidbody2D, Quaternion> kvp in m_startKinematicRotations)
        {
            kvp.Key.transform.rotation = Quaternion.Slerp(m_endKinematicRotations[kvp.Key], kvp.Value, l);
        }
    }

    /// <summary>
    /// Places each detached body at its locked position plus pos. Rotation is not changed, and Lock
    /// must have run first.
    /// </summary>
    public void OffsetObjectsFromEnd(Vector3 pos)
    {
        foreach (KeyValuePair<Rigidbody2D, Vector3> kvp in m_startKinematicPositions)
        {
            kvp.Key.transform.position = m_endKinematicPositions[kvp.Key] + pos;
        }
    }

    /// <summary>
    /// Setting the start level to 1 also stops Update's fill animation, which runs only while the
    /// level is below 1.
    /// </summary>
    public void FillUp()
    {
        if (m_pendulumController != null)
        {
            m_startFillLevel = 1.0f;
            m_pendulumController.SetFillLevel(1.0f);
        }
    }

    public bool HasActed()
    {
        return m_haveActed;
    }

    public void PlaySpawnEffect()
    {
        m_spawnEffect.SetActive(true);
    }

    public bool HasDropped()
    {
        return m_haveFallen;
    }

    /// <summary>
    /// Clears only the push and settled flags; outcome flags, timers, goal counts and teleport
    /// state are left as they are.
    /// </summary>
    public void ResetMilkshake()
    {
        m_haveActed = false;
        m_haveFallen = false;
    }


    public void Celebrate()
    {
        // The effect is parented to the cup while keeping its world pose, so it follows the cup
        // from then on.
        GameObject emitter = Instantiate(m_celebrationEffect, transform.position, transform.rotation) as GameObject;
        emitter.transform.SetParent(transform, true);
    }

    public bool AbleToAct()
    {
        return (!m_haveActed && m_haveFallen);
    }

    /// <summary>
    /// m_inGoal counts goal entries minus exits and is not clamped. m_hackTracking holds each goal
    /// entered, and its values are always true.
    /// </summary>
    private int					m_inGoal				= 0;
    private Dictionary<GoalObject, bool> m_hackTracking = new Dictionary<GoalObject, bool>();
    /// <summary>
    /// A repeated call for the same goal adds no duplicate key but still raises the count.
    /// </summary>
    public void InGoal(GoalObject go)
    {
        if (!m_hackTracking.ContainsKey(go))
        {
            m_hackTracking.Add(go, true);
        }
        // Restarting m_goalTime at 0 makes the goal hum in UpdateAudio fade in from silence on
        // each entry.
        m_inGoal++;
        m_goalTime = 0.0f;
    }

    /// <summary>
    /// Always decrements, even during the forced exits in StartTeleport.
    /// </summary>
    public void OutOfGoal(GoalObject go)
    {
        if (!m_manualTriggerExit)
        {
            if (m_hackTracking.ContainsKey(go))
            {
                m_hackTracking.Remove(go);
            }
        }
        m_inGoal--;
    }

    public void PopInPowerBar()
    {
        m_powerAnimator.SetTrigger("PopIn");
    }

    public void PopOutPowerBar()
    {
        m_powerAnimator.SetTrigger("PopOut");
    }

    public void SetPowerBarColor(Color color)
    {
        m_colorisePowerbar.color = color;
    }

    public void SetPowerbarSpeed(float speed)
    {
        m_litUpAnimator.speed = 1.0f + speed * (m_arrowAnimateSpeed - 1.0f);
    }

    public float DebugForce()
    {
        return m_debugForce;
    }

    /// <summary>
    /// Applies the push only once, only after the cup has settled, and only for a non-zero amount.
    /// The force is horizontal, scaled by the power scale of level group 0, and a negative amount
    /// pushes left.
    /// </summary>
    public void AddForce(float amount)
    {
        if (amount != 0.0f)
        {
            if (!m_haveActed)
            {
                if (m_haveFallen)
                {
                    m_debugForce = 0.0f;
                    m_haveActed = true;
                    // Applied with the default force mode as a single call.
                    m_rigidBody.AddForce(new Vector2(amount * Game.Instance.LevelManager.GetLevelGroup(0).m_powerScale, 0.0f));
                    m_onStartSliding.Invoke();
                    Debug.Log("Adding " + amount + " force");
                }
            }
        }
    }

    /// <summary>
    /// Progresses Starting (shrink toward the entry over the shrink time), Teleporting (one frame:
    /// place at the exit), Waiting (one frame), Exiting (release) and back to None.
    /// </summary>
    private enum TeleportState
    {
        None,
        Starting,
        Teleporting,
        Waiting,
        Exiting
    }

    /// <summary>
    /// Ignored while a teleport runs, after Lock, or before the cup has settled.
    /// </summary>
    public void StartTeleport()
    {
        if (m_teleportState != TeleportState.None)
        {
            return;
        }

        if (m_locked)
        {
            return;
        }

        if (!m_haveFallen)
        {
            return;
        }

        Game.Instance.LevelManager.PlayTeleporterEnterStart();

        m_teleportState = TeleportState.Starting;
        // Only the speed is kept; the exit angle later supplies the new direction.
        m_preTeleportMagnitude = m_rigidBody.velocity.magnitude;
        m_preTeleportPosition = m_rigidBody.position;
        m_preTeleportAnglularVelocity = m_rigidBody.angularVelocity;
        // Kinematic and with its polygon collider disabled, the cup is moved only by
        // UpdateTeleporting until Exiting restores it.
        m_rigidBody.isKinematic = true;
        m_currentTeleportAnimationTime = 0.0f;
        GetComponent<PolygonCollider2D>().enabled = false;

        foreach (KeyValuePair<Rigidbody2D, Vector3> kvp in m_startKinematicPositions)
        {
            Rigidbody2D rb = kvp.Key.GetComponent<Rigidbody2D>();
            // Detached bodies within 1 unit of the cup get a small leftward impulse and a spin of
            // 500 to 800 degrees per second; the integer Random.Range(0, 2) returns 0 or 1 and so
            // picks the sign.
            if ((rb.position - m_rigidBody.position).magnitude < 1.0f)
            {
                // Shake liquid 
                rb.AddForce(new Vector2(-0.05f, 0.0f), ForceMode2D.Impulse);
                float rotForce = Random.Range(500.0f, 800.0f);
                if (Random.Range(0, 2) == 0)
                {
                    rb.angularVelocity = rotForce;
                }
                else
                {
                    rb.angularVelocity = -rotForce;
                }
            
            }
        }

        // The flag keeps OutOfGoal from removing entries of m_hackTracking while this loop
        // enumerates it, and the goals stay recorded afterwards.
        m_manualTriggerExit = true;
        foreach (KeyValuePair<GoalObject, bool> kvp in m_hackTracking)
        {
            kvp.Key.OnTriggerExit2D(transform.FindChild("ZoneCollider").GetComponent<BoxCollider2D>());
        }
        m_manualTriggerExit = false;
    }

	/// <summary>
	/// Returns true in Starting and Teleporting so Update skips the rest of that frame; in Waiting
	/// and Exiting it returns false and the normal checks run.
	/// </summary>
	private bool UpdateTeleporting()
	{
		switch(m_teleportState)
		{
            case TeleportState.Starting:
                // Progress is elapsed time over shrink time: with a shrink time of 0.5 and 0.25
                // elapsed, a = 0.5 is fed to the entry curve. Time is added after use, so the
                // first frame uses a = 0.
                float a = m_currentTeleportAnimationTime / Game.Instance.LevelManager.TeleporterShrinkDownTime;
                float l = Game.Instance.LevelManager.TeleporterEntryCurve.Evaluate(a);
                float ns = Mathf.Lerp(1.0f, Game.Instance.LevelManager.TeleporterShrinkDownScale, l);
				transform.localScale = new Vector3(ns, ns, 1.0f);

				m_rigidBody.position = Vector2.Lerp(m_preTeleportPosition, Game.Instance.LevelManager.GetTeleporterEntryPosition(), l);

				m_currentTeleportAnimationTime += Time.deltaTime;

				if (m_currentTeleportAnimationTime >= Game.Instance.LevelManager.TeleporterShrinkDownTime)
				{
                    m_currentTeleportAnimationTime = 0.0f;
					m_teleportState = TeleportState.Teleporting;
				}
				return true;
			case TeleportState.Teleporting:
				// Offsets the exit point by the visual-center y of Game.Instance.Milkshake so that
				// center, not the pivot, sits on the exit.
				m_rigidBody.position = Game.Instance.LevelManager.GetTeleporterExitPosition() - new Vector2(0, Game.Instance.Milkshake.GetVisualCenterY());


				float rotation = Game.Instance.LevelManager.GetTeleporterExitAngle();
				Quaternion rot = Quaternion.AngleAxis(rotation, Vector3.forward);
				// Velocity is the exit direction times the saved speed plus the exit velocity
				// scaled by (0.5, 0.9): angle 90, speed 4 and exit velocity (2, 10) give (0, 4) +
				// (1, 9) = (1, 13).
				Vector2 force = rot * Vector2.right * m_preTeleportMagnitude;
				Vector2 scale = new Vector2(0.5f, 0.9f);
                force += Vector2.Scale(Game.Instance.LevelManager.GetTeleporterExitVelocity(), scale);
				m_rigidBody.velocity = force;

				// Folds the exit angle into -90 to 90 for non-negative input: 135 gives 225 % 180
				// - 90 = -45, and 30 stays 30. C# % keeps the dividend's sign, so -135 gives -135.
				float angle = (rotation+90.0f) % 180.0f - 90.0f;
				m_rigidBody.rotation = angle;

				m_teleportState = TeleportState.Waiting;

                Game.Instance.LevelManager.PlayTeleporterEnterThrow();
                return true;
			// Only advances, leaving one frame between placing the cup and releasing it.
			case TeleportState.Waiting:
				m_teleportState = TeleportState.Exiting;
				break;
			// Recomputes the same exit velocity once the body is dynamic again, with the spin at
			// half its value before the teleport.
			case TeleportState.Exiting:
                Game.Instance.LevelManager.PlayTeleporterExit();

                float exitRotation = Game.Instance.LevelManager.GetTeleporterExitAngle();
                Quaternion exitRot = Quaternion.AngleAxis(exitRotation, Vector3.forward);

                m_rigidBody.isKinematic = false;

                Vector2 exitForce = exitRot * Vector2.right * m_preTeleportMagnitude;
                Vector2 exitScale = new Vector2(0.5f, 0.9f);
                exitForce += Vector2.Scale(Game.Instance.LevelManager.GetTeleporterExitVelocity(), exitScale);
                m_rigidBody.velocity = exitForce;

                // Scale returns to 1 rather than to any earlier scale.
                m_rigidBody.angularVelocity = m_preTeleportAnglularVelocity * 0.5f;

                transform.localScale = new Vector3(1, 1, 1);
				GetComponent<PolygonCollider2D>().enabled = true;

                m_teleportState = TeleportState.None;
                break;
		}

        return false;
	}

    /// <summary>
    /// Appends the material, makes it current, updates the surface sound and returns its index for
    /// RemovePhysicsMaterial.
    /// </summary>
    public int AddPhysicsMaterial(PhysicsMaterial2D material)
    {
		m_materials.Add(material);
		m_collider.sharedMaterial = material;
		m_currentMaterial = m_materials.Count - 1;

		// The off and on toggle makes the collider take up the new shared material.
		m_collider.enabled = false;
		m_collider.enabled = true;

        SetSurfaceSound(material.name);

        return m_materials.Count-1;
    }

    /// <summary>
    /// Nulls the slot. If it was current, it searches downward from that index for the nearest
    /// non-null material: with [base, ice, mud] and mud current, removing index 2 falls back to
    /// ice. Removing a slot that is not current changes nothing else, and if no slot at or below is
    /// non-null the collider keeps its material.
    /// </summary>
    public void RemovePhysicsMaterial(int index)
    {
        m_materials[index] = null;
        if (m_currentMaterial == index)
        {
			// The search begins at the just-nulled slot, so in practice it starts one slot lower.
			for (int i = index; i >= 0; --i)
			{
				if (m_materials[i] != null)
				{
					m_currentMaterial = i;
					m_collider.sharedMaterial = m_materials[i];

                    SetSurfaceSound(m_materials[i].name);

					m_collider.enabled = false;
					m_collider.enabled = true;
					break;
				}
			}
        }
    }

    public bool FallenOffEdge()
    {
        return m_fallenOffEdge;
    }

    public bool StoppedOnGoal()
    {
        return m_stoppedOnGoal;
    }

    public bool StoppedOutOfGoal()
    {
        return m_stoppedOutOfGoal;
    }

    /// <summary>
    /// Stops Update's game logic, freezes every detached body as kinematic and records its end
    /// pose. A second call would throw, since Add rejects keys already recorded.
    /// </summary>
    public void Lock()
    {
        m_locked = true;
        foreach (KeyValuePair<Rigidbody2D, Vector3> kvp in m_startKinematicPositions)
        {
            Rigidbody2D rb = kvp.Key.GetComponent<Rigidbody2D>();
			rb.isKinematic = true;
            Vector3 endPos = new Vector3(rb.position.x, rb.position.y, rb.transform.position.z);
            // z is taken from the transform to match how the start poses were stored in Start.
            m_endKinematicPositions.Add(rb, endPos);
            m_endKinematicRotations.Add(rb, Quaternion.AngleAxis(rb.rotation, new Vector3(0, 0, 1)));
        }

        // Stop sound
        if (m_slideAudio != null && m_slideAudio.ActingVariation != null)
        {
            m_slideAudio.ActingVariation.Stop(updateQueue: false);
        }
        if (m_goalAudio != null && m_goalAudio.ActingVariation != null)
        {
            m_goalAudio.ActingVariation.Stop(updateQueue: false);
        }

		// The particle systems are moved under the level manager before being stopped, so they no
		// longer follow the cup.
		if (m_leftParticles != null)
		{
			m_leftParticles.gameObject.AddComponent<SelfDestroy>();
			m_leftParticles.transform.SetParent(Game.Instance.LevelManager.transform, true);
			m_leftParticles.Stop();
		}

		// Guarded so a single system assigned to both slots is handled once.
		if (m_rightParticles != null && m_leftParticles != m_rightParticles)
		{
			m_rightParticles.gameObject.AddComponent<SelfDestroy>();
			m_rightParticles.transform.SetParent(Game.Instance.LevelManager.transform, true);
			m_rightParticles.Stop();
		}
    }

    /// <summary>
    /// Only colliders whose object name starts with "Collider" are tracked; their position is
    /// recorded to measure movement in Update.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D c)
    {
        if (c.collider.gameObject.name.StartsWith("Collider"))
        {
            m_rgParent = c.collider.gameObject.GetComponent<Rigidbody2D>();
            m_lastPos = new Vector2(m_rgParent.transform.position.x, m_rgParent.transform.position.y);
        }
    }

    private void OnCollisionExit2D(Collision2D c)
    {
        if (c.collider.gameObject.name.StartsWith("Collider"))
        {
            m_rgParent = null;
        }
    }

    private float m_goalTime = 0.0f;
    private float m_lastVerticalVelocity = 0.0f;
    private bool m_wasPaused = false;
    /// <summary>
    /// Order matters: fill animation and shader globals run even when locked; the lock check, the
    /// frame wait, audio and the teleport step come before the settle, fail and rest checks.
    /// </summary>
    void Update()
    {
        // Advances the starting fill until it reaches 1, or at once if FillUp has set it.
        if (m_pendulumController != null && m_startFillLevel < 1.0f)
        {
            m_startFillLevel = Mathf.Min(1.0f, m_startFillLevel + Time.deltaTime * m_startFillSpeed);
            m_pendulumController.SetFillLevel(m_startFillCurve.Evaluate(m_startFillLevel));
        }

        // After the cup has fallen off, the shake position keeps the values set at that moment.
        if (!m_fallenOffEdge)
        {
            Shader.SetGlobalFloat("_ShakeX", transform.position.x);
            Shader.SetGlobalFloat("_ShakeY", transform.position.y);
        }
        Shader.SetGlobalFloat("_ShakeScale", m_shadowScale);

        // Shader values above still update while locked; everything below stops.
        if (m_locked)
        {
            return;
        }

        // The countdown runs only on unlocked frames.
        if (waitFrames > 0)
        {
            waitFrames--;
            return;
        }

        UpdateAudio();

        // While Starting or Teleporting, the particle, settle and rest logic below is skipped.
        if (UpdateTeleporting())
        {
            return;
        }

		// Particles play only on frames where the pendulum reports draining, on the side the cup
		// tips toward: z above 180 plays the left system, below 180 the right, and exactly 180
		// plays neither.
		if (m_pendulumController)
		{
			if (m_leftParticles != null)
			{
				bool playParticles = false;
				if (m_pendulumController.DrainedThisFrame())
				{
					if (transform.localRotation.eulerAngles.z > 180.0f)
					{
						playParticles = true;
					}
				}
				
				if (playParticles && !m_leftParticles.isPlaying)
				{
					m_leftParticles.Play();
				}
				else if (!playParticles && m_leftParticles.isPlaying)
				{
					m_leftParticles.Stop();
				}
			}
			
			if (m_rightParticles != null)
			{
				bool playParticles = false;
				if (m_pendulumController.DrainedThisFrame())
				{
					if (transform.localRotation.eulerAngles.z < 180.0f)
					{
						playParticles = true;
					}
				}
				
				if (playParticles && !m_rightParticles.isPlaying)
				{
					m_rightParticles.Play();
				}
				if (!playParticles && m_rightParticles.isPlaying)
				{
					m_rightParticles.Stop();
				}
			}
		}


        // Stored before this frame's checks; UpdateAudio runs earlier in Update, so the impact
        // volume uses the value from the previous frame.
        m_lastVerticalVelocity = Mathf.Abs(m_rigidBody.velocity.y);

        // The limit is 5 times the screen's height-to-width ratio: 1920 by 1080 gives 5 / 1920 *
        // 1080 = 2.8125.
        float heightRatio = 5.0f / Screen.width * Screen.height;
        if (!m_gotFallTrack)
        {
            if (transform.position.x > 10.0f || transform.position.y < -heightRatio || transform.position.y > heightRatio)
            {
                m_gotFallTrack = true;
                m_edgeClip = transform.position;
            }
        }

        // Before settling, any frame with squared speed above 0.01 ends Update here.
        if ((m_rigidBody.velocity.sqrMagnitude > 0.01f && !m_haveFallen))
        {
            return;
        }
        else if (m_rigidBody.velocity.sqrMagnitude <= 0.01f && !m_haveFallen)
        {
            m_haveFallen = true;
        }

        // Check fail bounds
        if (m_haveActed)
        {
			// The upper limit is the negated m_failY, so the vertical bounds are symmetric about
			// zero.
			if (transform.localPosition.y < m_failY || transform.localPosition.y > -m_failY || transform.localPosition.x > m_failX)
            {
                m_fallenOffEdge = true;
                Shader.SetGlobalFloat("_ShakeX", 1000.0f);
                Shader.SetGlobalFloat("_ShakeY", transform.position.y);
            }
        }

        // Rest is judged on velocity relative to the tracked surface, if there is one.
        Vector2 vel = m_rigidBody.velocity;

        // Subtract collider velocity
        if (m_rgParent != null)
        {
            // Surface velocity is estimated as displacement over frame time: 0.05 units in 0.02
            // seconds is 2.5 units per second.
            vel -= ((new Vector2(m_rgParent.transform.position.x, m_rgParent.transform.position.y) - m_lastPos) / Time.deltaTime);
            m_lastPos = new Vector2(m_rgParent.transform.position.x, m_rgParent.transform.position.y);
        }

        // At rest means relative squared speed below 0.01, angular speed below the threshold, and
        // the push already applied; each resting frame ends Update here.
        if ((vel.sqrMagnitude < 0.01f && Mathf.Abs(m_rigidBody.angularVelocity) < m_minAngularVelocity && m_haveActed))
        {

            if (m_inGoal > 0)
            {
                // Resting in any goal counts down the success delay; resting outside counts down
                // the fail delay, and each outcome flag is set on the first frame after its delay
                // has run out.
                if (m_waitTimeSucceed > 0)
                {
                    m_waitTimeSucceed -= Time.deltaTime;
                }
                else
                {
                    m_stoppedOnGoal = true;
                }
            }
            else
            {
                if (m_currentWaitTimeFail > 0)
                {
                    m_currentWaitTimeFail -= Time.deltaTime;
                }
                else
                {
                    m_stoppedOutOfGoal = true;
                }
            }

            return;
        }
        else
        {
            // Any movement restarts only the fail delay; the success countdown keeps its progress.
            m_currentWaitTimeFail = m_waitTimeFail;

            if (!m_haveActed)
            {
                // Debug values
                if (Input.GetKeyUp(KeyCode.Alpha0))
                {
                    m_debugForce = m_debugForce * k_numberOfDigits;
                }
                if (Input.GetKeyUp(KeyCode.Alpha1))
                {
                    m_debugForce = m_debugForce * k_numberOfDigits + 0.01f;
                }
                if (Input.GetKeyUp(KeyCode.Alpha2))
                {
                    m_debugForce = m_debugForce * k_numberOfDigits + 0.02f;
                }
                if (Input.GetKeyUp(KeyCode.Alpha3))
                {
                    m_debugForce = m_debugForce * k_numberOfDigits + 0.03f;
                }
                if (Input.GetKeyUp(KeyCode.Alpha4))
                {
                    m_debugForce = m_debugForce * k_numberOfDigits + 0.04f;
                }
                if (Input.GetKeyUp(KeyCode.Alpha5))
                {
                    m_debugForce = m_debugForce * k_numberOfDigits + 0.05f;
                }
                if (Input.GetKeyUp(KeyCode.Alpha6))
                {
                    m_debugForce = m_debugForce * k_numberOfDigits + 0.06f;
                }
                if (Input.GetKeyUp(KeyCode.Alpha7))
                {
                    m_debugForce = m_debugForce * k_numberOfDigits + 0.07f;
                }
                if (Input.GetKeyUp(KeyCode.Alpha8))
                {
                    m_debugForce = m_debugForce * k_numberOfDigits + 0.08f;
                }
                if (Input.GetKeyUp(KeyCode.Alpha9))
                {
                    m_debugForce = m_debugForce * k_numberOfDigits + 0.09f;
                }
            }
        }
    }

    private enum SurfaceSound
    {
        Normal,
        Ice,
        Gum,
        Goal,
    }
    private SurfaceSound m_surfaceSound = SurfaceSound.Normal;

    /// <summary>
    /// Maps material name "Ice" to Ice and "Mud" to Gum; every other name gives Normal, and this
    /// method never selects Goal.
    /// </summary>
    private void SetSurfaceSound(string materialName)
    {
        if (materialName == "Ice")
        {
            m_surfaceSound = SurfaceSound.Ice;
        }
        else if (materialName == "Mud")
        {
            m_surfaceSound = SurfaceSound.Gum;
        }
        else
        {
            m_surfaceSound = SurfaceSound.Normal;
        }
    }

    private SurfaceSound m_playingSurfaceSound = SurfaceSound.Normal;
    private PlaySoundResult m_slideAudio = null;
    private bool m_slideAudioPlaying = false;
    private PlaySoundResult m_goalAudio = null;
    private bool m_goalAudioPlaying = false;

    /// <summary>
    /// When muted, the hum stops at once and its playing flag stays set; otherwise the volume
    /// decays by a factor each frame, so 0.5 with a factor of 0.9 becomes 0.45, and it stops once
    /// below 0.001.
    /// </summary>
    private void FadeOutGoalPlayingSound()
    {
        if (Game.Instance.Muted)
        {
            m_goalAudio.ActingVariation.Stop(updateQueue: false);
        }
        else
        {
            if (m_goalTime > 1.0f)
            {
                m_goalTime = 1.0f;
            }

            // This decays only while the fade-out speed is below 1.
            m_goalTime = m_goalTime * Game.Instance.AudioController.m_goalHumFadeOutSpeed;

            if (m_goalTime < 0.001f)
            {
                m_goalAudio.ActingVariation.Stop(updateQueue: false);
                m_goalAudioPlaying = false;
            }
            else
            {
                m_goalAudio.ActingVariation.VarAudio.volume = m_goalTime;
            }
        }
    }

    /// <summary>
    /// Detached bodies no longer sit under the cup in the hierarchy, so they are destroyed here
    /// explicitly along with any running sounds.
    /// </summary>
    private void OnDestroy()
    {
        if (m_slideAudio != null && m_slideAudio.ActingVariation != null)
        {
            m_slideAudio.ActingVariation.Stop(updateQueue: false);
        }
        if (m_goalAudio != null && m_goalAudio.ActingVariation != null)
        {
            m_goalAudio.ActingVariation.Stop(updateQueue: false);
        }

        // Null checks cover bodies that were already destroyed elsewhere.
        foreach (KeyValuePair<Rigidbody2D, Vector3> kvp in m_startKinematicPositions)
        {
            if (kvp.Key != null && kvp.Key.gameObject != null)
            {
                Destroy(kvp.Key.gameObject);
            }
        }
    }

    /// <summary>
    /// Sliding and impact sounds need contact with layer 8 (mask 1 &lt;&lt; 8 = 256) and no
    /// teleport in progress; the goal hum is handled separately at the end.
    /// </summary>
    private void UpdateAudio()
    {
        float velocity = m_rigidBody.velocity.magnitude;
        // Slide sound is managed only while horizontal speed is above 0.001; the impact sound
        // below does not depend on it.
        if (m_collider.IsTouchingLayers(1 << 8) && m_teleportState == TeleportState.None)
        {
            // Sliding sounds
            if (Mathf.Abs(m_rigidBody.velocity.x) > 0.001f)
            {
                float time = 0;
                // On a surface change the old slide sound stops and the new one resumes from the
                // old playback time, except when moving onto Gum or Goal, which restart from 0.
                if (m_surfaceSound != m_playingSurfaceSound)
                {
                    m_slideAudioPlaying = false;
                    if (m_slideAudio != null && m_slideAudio.ActingVariation != null)
                    {
                        if (m_surfaceSound != SurfaceSound.Gum && m_surfaceSound != SurfaceSound.Goal)
                        {
                            time = m_slideAudio.ActingVariation.VarAudio.time;
                        }
                        m_slideAudio.ActingVariation.Stop(updateQueue: false);
                    }
                }


                // "Slide1" remains only when the container material matches none of the cases.
                string slideSound = "Slide1";
                switch (m_containerMaterial)
                {
                    case ContainerMaterial.Glass:
                        switch (m_weight)
                        {
                            case Weight.Light:
                                slideSound = Game.Instance.AudioController.m_slideSoundLightGlass;
                                break;
                            case Weight.Medium:
                                slideSound = Game.Instance.AudioController.m_slideSoundMediumGlass;
                                break;
                            case Weight.Heavy:
                                slideSound = Game.Instance.AudioController.m_slideSoundHeavyGlass;
                                break;
                        }
                        break;
                    case ContainerMaterial.Metal:
                        slideSound = Game.Instance.AudioController.m_slideSoundMetal;
                        break;
                    case ContainerMaterial.Plastic:
                        slideSound = Game.Instance.AudioController.m_slideSoundPlastic;
                        break;
                }

                // Ice always uses its own clip; Gum uses the gum clip and plays only if its volume
                // for the current speed is above 0.
                bool play = true;
                if (m_surfaceSound == SurfaceSound.Ice)
                {
                    slideSound = "ShakeSlideIce_03";
                }
                else if (m_surfaceSound == SurfaceSound.Gum)
                {
                    slideSound = Game.Instance.AudioController.m_gumSound;
                    play = Game.Instance.AudioController.GetVolumeForGum(velocity) > 0;
                }

                // Pausing pauses the slide clip, and the first unpaused frame only resumes it; the
                // volume and pitch updates start again on the following frame.
                if (Game.Instance.UI.IsPaused())
                {
                    if (m_slideAudioPlaying && m_slideAudio.ActingVariation.IsPlaying)
                    {
                        m_slideAudio.ActingVariation.VarAudio.Pause();
                        m_wasPaused = true;
                    }
                }
                else if (m_wasPaused)
                {
                    if (m_slideAudioPlaying && m_slideAudio != null)
                    {
                        m_slideAudio.ActingVariation.VarAudio.UnPause();
                    }
                    m_wasPaused = false;
                }
                else if (play)
                {
                    // The first play carries over the saved playback time; a clip that has ended
                    // is restarted without it.
                    if (!m_slideAudioPlaying)
                    {
                        m_slideAudio = MasterAudio.PlaySound(slideSound, Game.Instance.AudioController.GetVolumeForSliding(velocity));
                        m_slideAudio.ActingVariation.VarAudio.time = time;
                        m_slideAudioPlaying = true;
                        m_playingSurfaceSound = m_surfaceSound;
                    }
                    else if (!m_slideAudio.ActingVariation.IsPlaying)
                    {
                        m_slideAudio = MasterAudio.PlaySound(slideSound, Game.Instance.AudioController.GetVolumeForSliding(velocity));
                    }

                    if (m_surfaceSound == SurfaceSound.Gum)
                    {
                        m_slideAudio.ActingVariation.VarAudio.volume = Game.Instance.AudioController.GetVolumeForGum(velocity);
                    }
                    else
                    {
                        m_slideAudio.ActingVariation.VarAudio.volume = Game.Instance.AudioController.GetVolumeForSliding(velocity);
                        m_slideAudio.ActingVariation.VarAudio.pitch = Game.Instance.AudioController.GetPitchForSliding(velocity);
                    }
                }
            }

            // Plays one impact on the first frame of contact, pitched by weight and voiced by
            // container, with volume from the vertical speed stored on the previous frame.
            if (m_wasOff)
            {
                float pitch = 1.0f;
                switch (m_weight)
                {
                    case Weight.Light:
                        pitch = Game.Instance.AudioController.m_hitPitchLight;
                        break;
                    case Weight.Medium:
                        pitch = Game.Instance.AudioController.m_hitPitchMedium;
                        break;
                    case Weight.Heavy:
                        pitch = Game.Instance.AudioController.m_hitPitchHeavy;
                        break;
                }

                string hitSound = string.Empty;
                switch (m_containerMaterial)
                {
                    case ContainerMaterial.Glass:
                        hitSound = Game.Instance.AudioController.m_hitSoundGlass;
                        break;
                    case ContainerMaterial.Plastic:
                        hitSound = Game.Instance.AudioController.m_hitSoundPlastic;
                        break;
                    case ContainerMaterial.Metal:
                        hitSound = Game.Instance.AudioController.m_hitSoundMetal;
                        break;
                }

                MasterAudio.PlaySound(hitSound, Game.Instance.AudioController.GetVerticalVolume(m_lastVerticalVelocity), pitch);
            }

            m_wasOff = false;
        }
        else
        {
            // Leaving the surface silences the slide clip through its volume rather than stopping
            // it, so the playing flag stays set and the volume updates bring it back on renewed
            // contact.
            if (m_slideAudioPlaying && m_slideAudio.ActingVariation.IsPlaying)
            {
                m_slideAudio.ActingVariation.AdjustVolume(0.0f);
            }

            m_wasOff = true;
        }

        // The goal hum fades in while the cup is in a goal and out once it has left.
        if (m_inGoal > 0)
        {
            // Volume climbs by the fade-in speed per second up to the cap: a cap of 0.6 at 0.5 per
            // second is reached after 1.2 seconds.
            m_goalTime = Mathf.Min(Game.Instance.AudioController.m_goalHumVolumeCap, m_goalTime + Time.deltaTime * Game.Instance.AudioController.m_goalHumFadeInSpeed);
            if (!m_goalAudioPlaying)
            {
                m_goalAudio = MasterAudio.PlaySound(Game.Instance.AudioController.m_goalHumSound, 0.0f);
                m_goalAudioPlaying = true;
            }
            m_goalAudio.ActingVariation.VarAudio.volume = Game.Instance.Muted ? 0.0f : m_goalTime;
        }
        else if (m_goalAudioPlaying)
        {
            FadeOutGoalPlayingSound();
        }
    }

    /// <summary>
    /// Selects the slide and impact sounds in UpdateAudio.
    /// </summary>
    public enum ContainerMaterial
    {
        Glass,
        Metal,
        Plastic
    }

    /// <summary>
    /// Selects the glass slide sound and the impact pitch in UpdateAudio.
    /// </summary>
    public enum Weight
    {
        Light,
        Medium,
        Heavy
    }
}

/*
 * Serializable data for one challenge of a level: goal-like objects and boost jumps placed along
 * the bar by centre and width, movement settings for each bar collider, teleporter entry and exit
 * settings, wind, and visual settings for each object type. Level.CreateGeometry turns each
 * object's and each boost's centre ± half size into an x span and rasterizes it onto the bar
 * polygons. Level.SplitIntoIslands then resolves each polygon's type name to a
 * LevelChallengeObjectType through the manager. m_movements starts null, so EnsureMovement or
 * ClearMovement has to run with the bar's collider count before it is indexed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class LevelChallengeObjectType
{
    public string m_name;
    public Material m_barMaterial;
    public Color m_barColor;
    public Material m_barTopMaterial;
    public Color m_barTopColor;
    public Material m_barTopEdgeMaterial;
    public Color m_barTopEdgeColor;
    public Material m_barBottomEdgeMaterial;
    public Color m_barBottomEdgeColor;
    public GameObject m_gameObject;
    public float m_bottomGeometrySize;
    public bool m_alwaysBuildEdges;
    public float m_bottomGeometrySnapAmount = 1.0f;
    public Material m_bottomGeometryMaterial;
    public bool m_noBottomEdge = false;
    public Color m_sceneColor = Color.white;
}

[Serializable]
public class LevelChallengeObject
{
     /// <summary>
     /// The manager looks this type name up when islands are built; a name it doesn't know falls
     /// back to the error object type rather than staying null.
     /// </summary>
     [SerializeField]
     public string objectType = "Goal";
     /// <summary>
     /// This is the centre along x, and geometry spans from position - size/2 to position + size/2,
     /// so the defaults of 0.5 and 1.0 cover x from 0 to 1.
     /// </summary>
     [SerializeField]
     public float m_position = 0.5f;
     [SerializeField]
     public float m_size = 1.0f;
}

[Serializable]
public class LevelChallengeMovement
{
     [SerializeField]
     public float m_zOffset;
    
     [SerializeField]
     public float m_time;
     [SerializeField]
     public float m_timeOffset;
     [SerializeField]
     public Vector2 m_min = Vector2.zero;
     [SerializeField]
     public Vector2 m_max = Vector2.zero;
}

[Serializable]
public class LevelChallengeBoostPattern
{
     [SerializeField]
     public string m_pattern = string.Empty;
}

[Serializable]
public class LevelChallengeBoostJump
{
     /// <summary>
     /// Laid out like LevelChallengeObject. AlignBoosts moves this centre when a boost edge lies
     /// within 0.05 of an object edge, so that the two edges meet exactly. For example, a size-1
     /// boost at 2.0 next to an object starting at 2.53 has its right edge at 2.5, a gap of 0.03,
     /// so it moves to 2.03.
     /// </summary>
     [SerializeField]
     public float m_position = 0.5f;
     [SerializeField]
     public float m_size = 1.0f;
     [SerializeField]
     public float m_height = 1.0f;
     [SerializeField]
     public LevelChallengeBoostPattern m_pattern = new LevelChallengeBoostPattern();
     public bool m_wasBoosting = false;
}

[Serializable]
public class LevelChallenge
{
    public enum ChallengeObject
    {
        Goal
    }
    
     /// <summary>
     /// A new challenge starts with one default object, a size-1 "Goal" centred at 0.5, so
     /// m_objects is not null for challenges made by this constructor.
     /// </summary>
     public LevelChallenge()
     {
         m_objects = new List<LevelChallengeObject>() { new LevelChallengeObject() };
     }
    
     // Whether the challenge object inspector list is expanded or not (visual only)
     public bool m_objectsExpanded;
     public bool m_movementsExpanded;
     public bool m_boostsExpanded;
     public bool m_expanded;
     public bool m_teleportersExpanded;
    
     [SerializeField]
     public List<LevelChallengeObject> m_objects;
     
     // Store movement for each platform collider
     [SerializeField]
     public LevelChallengeMovement[] m_movements = null;
    
     /// <summary>
     /// Unlike EnsureMovement, this always discards the stored movements, even when the count
     /// already matches. A count of zero gives an empty array, and a negative count throws.
     /// </summary>
     public void ClearMovement(int barColliders) 
     {
         m_movements = new LevelChallengeMovement[barColliders];
         for(int x = 0; x < barColliders; x++)
         {
             m_movements[x] = new LevelChallengeMovement();
         }
     }
    
     // Recreates the movement list when it doesn't match the number of bar colliders
     public void EnsureMovement(int barColliders)
     {
         // Rebuilding replaces every stored movement, so any change in collider count resets all
         // platforms instead of keeping the entries that still line up.
         if(m_movements == null || m_movements.Length != barColliders)
         {
             m_movements = new LevelChallengeMovement[barColliders];
             for(int x = 0; x < barColliders; x++)
             {
                 m_movements[x] = new LevelChallengeMovement();
             }
         }
     }
    
     // Teleporter stuff
     [SerializeField]
     public bool m_teleportersEnabled = false;
     [SerializeField]
     public float m_teleporterEntryAngle = 0.0f;
     [SerializeField]
     public Vector2 m_teleporterEntryPosition = Vector2.zero;
     [SerializeField]
     public bool m_teleporterEntryPlatformAttach;
     [SerializeField]
     public float m_teleporterEntryMovementTime;
     [SerializeField]
     public float m_teleporterEntryMovementTimeOffset;
     [SerializeField]
     public Vector2 m_teleporterEntryMinMovement = Vector2.zero;
     [SerializeField]
     public Vector2 m_teleporterEntryMaxMovement = Vector2.zero;
    
     [SerializeField]
     public float m_teleporterExitAngle = 0.0f;
     [SerializeField]
     public Vector2 m_teleporterExitPosition = Vector2.zero;
     [SerializeField]
     public bool m_teleporterExitPlatformAttach;
     [SerializeField]
     public float m_teleporterExitMovementTime;
     [SerializeField]
     public float m_teleporterExitMovementTimeOffset;
     [SerializeField]
     public Vector2 m_teleporterExitMinMovement = Vector2.zero;
     [SerializeField]
     public Vector2 m_teleporterExitMaxMovement = Vector2.zero;    
    
     [SerializeField]
     public float m_barPos = 1.0f;
    
     /// <summary>
     /// CreateGeometry passes each boost's list index as its boostID, so reordering this list
     /// changes which boost each rasterized polygon belongs to.
     /// </summary>
     [SerializeField]
     public List<LevelChallengeBoostJump> m_boosts = new List<LevelChallengeBoostJump>();
    
     [SerializeField]
     public List<Vector2> m_wind = new List<Vector2>();
}

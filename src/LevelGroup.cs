/*
 * Unity component holding a list of visual themes for levels, plus a count of levels per group
 * that defaults to 1. Each theme can override the background, props and props-background prefabs
 * and the bar front material and colours. It also sets stripe and decal layout, corner alphas,
 * angles, a wind object and gravity and power factors.
 */
using UnityEngine;
using System.Collections.Generic;

// This defines a thematic group of levels, e.g. a group of levels with blue colored game/props/bg
public class LevelGroup : MonoBehaviour 
{
     public List<LevelGroupObject> m_groups = new List<LevelGroupObject>();
     public int m_levelsPerGroup = 1;
    
     /// <summary>
     /// Nested and marked serializable so that each theme's fields can be edited inline as entries
     /// of the m_groups list in the Unity inspector.
     /// </summary>
     [System.Serializable]
     public class LevelGroupObject
     {
         // Overrides
         public Milkshake m_milkshake;
         public Material m_barFrontMaterial;
         public GameObject m_backgroundPrefab;
         public GameObject m_propsPrefab;
         public GameObject m_propsBgPrefab;
        
         public Material m_stripeMaterial;
         public GameObject[] m_decals;
         public bool m_overrideBarFrontColor;
         public Color m_barFrontColor;
         public Color m_barFrontEdgeColor;
         public List<float> m_angles;
         public GameObject m_wind;
        
         public Color m_color1 = Color.red;
         public Color m_color2 = Color.green;
         public Color m_color3 = Color.blue;
         public float m_stripeHeight = 1.0f;
         public float m_stripeOffsetV = 0.5f;
        
         public float topLeftCornerAlpha = 1.0f;
         public float topRightCornerAlpha = 1.0f;
         public float bottomLeftCornerAlpha = 1.0f;
         public float bottomRightCornerAlpha = 1.0f;
         
         public float m_decalVOffset = 0.5f;
         public float m_decalWidth = 2.0f;
         public float m_decalHeight = 2.0f;
         public float m_decalSpacing = 0.2f;
         public float m_decalMinPadding = 0.1f;
        
         public float m_gravityFactor = 1.0f;
         public float m_powerScale = 1.0f;
     }
    
}

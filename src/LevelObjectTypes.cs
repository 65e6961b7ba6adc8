using UnityEngine;
using System.Collections.Generic;

public class LevelObjectTypes : MonoBehaviour
{
    /// <summary>
    /// Filled in the Inspector with the challenge object types to look up.
    /// </summary>
    [SerializeField]
    public List<LevelChallengeObjectType> m_objectTypes;

    /// <summary>
    /// The default type to use if we can't find the type lookup in m_objectTypes. Handy for testing.
    /// </summary>
	[SerializeField]
    public LevelChallengeObjectType m_errorObjectType;
}

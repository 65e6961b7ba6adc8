/// <summary>
/// At Start deactivates every object in m_disableList, then activates m_enable, so m_enable stays
/// on even if it is also listed.
/// </summary>
public class SetUpPauseScreen : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject[] m_disableList;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject m_enable;

    private void Start ()
    {
        for(int i = 0; i < m_disableList.Length; ++i)
        {
            m_disableList[i].SetActive (false);
        }

        m_enable.SetActive (true);
    }
}

/// <summary>
/// Hides this object's children while the first child's rect lies wholly off screen for the UI
/// camera, and shows them again when it returns. Start caches the children and that rect, and
/// Update calls SetActive only when visibility changes.
/// </summary>
public class HideOffscreen : UnityEngine.MonoBehaviour
{
    private UnityEngine.RectTransform m_rectTransform;
    private UnityEngine.Transform[] m_children;
    private bool m_wasVisible = true;

    private void Start () 
    {
        m_children = new UnityEngine.Transform[transform.childCount];
        for(int i = 0; i < transform.childCount; i++)
        {
            m_children[i] = transform.GetChild (i);
        }
        
        m_rectTransform = m_children[0].GetComponent<UnityEngine.RectTransform> (); 
    }

    private void Update () 
    {
        UnityEngine.Vector3[] _corners = new UnityEngine.Vector3[4];
        m_rectTransform.GetWorldCorners(_corners);

        UnityEngine.Vector3 _pointA = Game.Instance.UICamera.WorldToScreenPoint(_corners[0]);
        UnityEngine.Vector3 _pointB = Game.Instance.UICamera.WorldToScreenPoint(_corners[2]);

        bool _isVisible = true;
        // GetWorldCorners gives the bottom-left corner at index 0 and the top-right at index 2, so
        // any overlap with the screen counts as visible.
        if(_pointB.x < 0 || _pointB.y < 0 || _pointA.x > UnityEngine.Screen.width || _pointA.y > UnityEngine.Screen.height)
        {
            _isVisible = false;
        }

        if(m_wasVisible != _isVisible)
        {
            m_wasVisible = _isVisible;
            foreach(UnityEngine.Transform _child in m_children)
            {
                _child.gameObject.SetActive (_isVisible);
            }
        }
    }
}

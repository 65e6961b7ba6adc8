public class TapToShareHider : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    private UnityEngine.UI.Extensions.HorizontalScrollSnap m_shakeopediaScroller;

    [UnityEngine.SerializeField]
    private UnityEngine.GameObject m_tapToShareObject;

    private void Start () {
    }

    private void Update () 
    {
        // CurrentScreen minus one is compared with the highest unlocked group; with divisor 10 and
        // max level 25, screens up to 3 show the share button.
        int _maxLevelVisited = ( Game.Instance.GetMaxLevelVisited() / Game.Instance.LevelManager.GetGroupDivisor () ) ;
        
        // Show tap to share button if we've at least visited this combo once.
        m_tapToShareObject.SetActive ( ( m_shakeopediaScroller.CurrentScreen() - 1 <= _maxLevelVisited ) );
    }
}

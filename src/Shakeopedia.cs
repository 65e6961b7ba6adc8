/// <summary>
/// Rebuilds the collection of shake cards. Populate destroys the cards from its previous call,
/// creates one card per group under m_itemParent, and fills the count and total texts. Groups up to
/// the highest visited one are filled and tinted from the game's data. Later groups get the locked
/// image and colors and a non-interactive button.
/// </summary>
public class Shakeopedia : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject m_itemPrefab;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject m_itemParent;
    [UnityEngine.SerializeField]
    private UnityEngine.UI.Text m_totalText;
    [UnityEngine.SerializeField]
    private UnityEngine.UI.Text m_countText;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject m_lockedShakeImage;

    private System.Collections.Generic.List<UnityEngine.Transform> m_shakeopediaObjects = new System.Collections.Generic.List<UnityEngine.Transform>();

    public void Populate ()
    {
        foreach (UnityEngine.Transform _transform in m_shakeopediaObjects) {
            UnityEngine.Object.Destroy (_transform.gameObject);
        }

        UnityEngine.Resources.UnloadUnusedAssets ();

        m_shakeopediaObjects.Clear ();

        // Converts the highest visited level to a group; with a divisor of 5 and level 12 this
        // gives 2, so groups 0 to 2 are unlocked and the count reads 3.
        int _maxLevelVisited = Game.Instance.GetMaxLevelVisited() / Game.Instance.LevelManager.GetGroupDivisor ();
        for (int group = 0; group < Game.Instance.LevelManager.GetGroupCount (); group++) 
        {
            // Empties the prefab's image parent before copying it, so the new card starts without
            // images.
            m_itemPrefab.GetComponent<ShakeCard> ().ClearImages ();
            UnityEngine.GameObject _instance = UnityEngine.Object.Instantiate (m_itemPrefab);
            ShakeCard _shakeCard = _instance.GetComponent<ShakeCard> ();
            _shakeCard.m_isNewShake = false;
            if ( group <= _maxLevelVisited )
            {
                // The level shown is the group's first level: group 2 with a divisor of 5 gives
                // 11.
                _shakeCard.Fill (group, group * Game.Instance.LevelManager.GetGroupDivisor () + 1, Game.Instance.UI.GetShakeImages ()[group] );
                _shakeCard.Colorise ( group );
            }
            else
            {
                _shakeCard.FillLocked ( group, group * Game.Instance.LevelManager.GetGroupDivisor () + 1, m_lockedShakeImage );
                _shakeCard.ColoriseLocked ();
                _instance.gameObject.GetComponentInChildren<UnityEngine.UI.Button> ().interactable = false;
            }
            _instance.transform.SetParent (m_itemParent.transform, false);
            _instance.SetActive ( true );
            m_itemPrefab.GetComponent<ShakeCard> ().ClearImages ();
            m_shakeopediaObjects.Add (_instance.transform);
        }
        m_countText.text = (_maxLevelVisited+1).ToString ();
        m_totalText.text = Game.Instance.LevelManager.GetGroupCount ().ToString ();

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent ("Shakeopedia");
    }
}

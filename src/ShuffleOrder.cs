/// <summary>
/// Reorders the credit entries each time the object is enabled by moving randomly picked entries to
/// the front of their parent.
/// </summary>
public class ShuffleOrder : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject[] mainCredits;
    public void Shuffle()
    {
        // Integer Range excludes 20, so there are 4 to 19 moves.
        int _randomShuffles = UnityEngine.Random.Range (4, 20);
        for( int _i = 0; _i < _randomShuffles; ++_i )
        {
            int pick = UnityEngine.Random.Range(0, mainCredits.Length);
            mainCredits[pick].transform.SetAsFirstSibling();
        }
    }
    private void OnEnable ()
    {
        Shuffle ();
    }
}

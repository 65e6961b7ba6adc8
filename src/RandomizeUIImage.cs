/// <summary>
/// Shows a uniformly random sprite from m_images at Start; integer Range excludes Length, which
/// keeps the index in bounds.
/// </summary>
public class RandomizeUIImage : UnityEngine.MonoBehaviour
{
    [UnityEngine.SerializeField]
    private UnityEngine.Sprite[] m_images;
    [UnityEngine.SerializeField]
    private UnityEngine.UI.Image m_uiImage;

    private void Start ()
    {
        m_uiImage.sprite = m_images [UnityEngine.Random.Range (0, m_images.Length)];  
    }
}

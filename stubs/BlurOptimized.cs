// Stand-in for Unity's Standard Assets image effect BlurOptimized
// (UnityStandardAssets.ImageEffects): there is no rendering here, so only its enabled flag counts.
namespace UnityStandardAssets.ImageEffects
{
    public class BlurOptimized : UnityEngine.MonoBehaviour { }
}

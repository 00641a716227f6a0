// Stand-in for the Feel library's components the game names: MMShaker, MMLensDistortionShaker_URP,
// MMWiggle, MMProgressBar. They store what is set and animate nothing.
// MMWiggle lives in MoreMountains.Tools in the real library, but CameraController.cs imports only
// MoreMountains.Feedbacks, so this stand-in declares it in MoreMountains.Feedbacks.
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMShaker : MonoBehaviour
    {
        public int Channel;
    }

    public class MMWiggle : MonoBehaviour
    {
    }
}

namespace MoreMountains.FeedbacksForThirdParty
{
    public class MMLensDistortionShaker_URP : MoreMountains.Feedbacks.MMShaker
    {
    }
}

namespace MoreMountains.Tools
{
    public class MMProgressBar : MonoBehaviour
    {
        /// <summary>The last value given to UpdateBar01 (0..1).</summary>
        public float BarTarget = 1f;

        public void UpdateBar01(float normalizedValue)
        {
            BarTarget = System.Math.Clamp(normalizedValue, 0f, 1f);
        }

        public void Bump()
        {
        }
    }
}

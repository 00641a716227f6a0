// Stand-in for SCPE (SC Post Effects) volume components: Blur, EdgeDetection, Scanlines. They only
// hold their parameters (created non-null, as the game writes overrideState/value at once); nothing
// is rendered. Ranges are the stand-in's own.
using UnityEngine.Rendering;

namespace SCPE
{
    public class Blur : VolumeComponent
    {
        public ClampedFloatParameter amount = new ClampedFloatParameter(0f, 0f, 10f);
    }

    public class EdgeDetection : VolumeComponent
    {
        public enum EdgeDetectMode { NormalsAndDepth, SobelColor }

        public class EdgeDetectionMode : VolumeParameter<EdgeDetectMode>
        {
            public EdgeDetectionMode(EdgeDetectMode value, bool overrideState = false) : base(value, overrideState)
            {
            }
        }

        public EdgeDetectionMode mode = new EdgeDetectionMode(EdgeDetectMode.NormalsAndDepth);
        public ClampedFloatParameter edgeSize = new ClampedFloatParameter(1f, 0f, 10f);
        public ClampedFloatParameter edgeOpacity = new ClampedFloatParameter(1f, 0f, 1f);
    }

    public class Scanlines : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }
}

// Stand-in for UnityEngine.Rendering (Volume, VolumeProfile, VolumeComponent, VolumeParameter and its float kinds,
// RenderPipelineManager, ScriptableRenderContext) and the URP ColorAdjustments override: values are stored, nothing
// is rendered and beginCameraRendering is never raised.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext { }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
    }

    public class Volume : MonoBehaviour
    {
        [SerializeField] VolumeProfile m_Profile;

        // Made on first use when none was set.
        public VolumeProfile profile
        {
            get => m_Profile ??= ScriptableObject.CreateInstance<VolumeProfile>();
            set => m_Profile = value;
        }
    }

    public class VolumeProfile : ScriptableObject
    {
        readonly Dictionary<Type, VolumeComponent> _components = new Dictionary<Type, VolumeComponent>();

        // Every override type is present: the first ask makes one of that type and keeps it.
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            if (!_components.TryGetValue(typeof(T), out var c))
                _components[typeof(T)] = c = ScriptableObject.CreateInstance<T>();
            component = (T)c;
            return true;
        }
    }

    public class VolumeComponent : ScriptableObject { }

    public abstract class VolumeParameter
    {
        [SerializeField] protected bool m_OverrideState;

        public bool overrideState { get => m_OverrideState; set => m_OverrideState = value; }
    }

    [Serializable]
    public class VolumeParameter<T> : VolumeParameter
    {
        [SerializeField] protected T m_Value;

        protected VolumeParameter(T value, bool overrideState)
        {
            m_Value = value;
            m_OverrideState = overrideState;
        }

        public virtual T value { get => m_Value; set => m_Value = value; }
    }

    [Serializable]
    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    [Serializable]
    public class ClampedFloatParameter : FloatParameter
    {
        public float min, max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class ColorAdjustments : VolumeComponent
    {
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }
}

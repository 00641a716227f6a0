// Stand-in for UnityEngine.Animator and AnimatorStateInfo: parameters are stored; a state started with Play is the
// current state only during the frame it was played and counts as run to its end from the next frame on.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        string _state;
        int _stateFrame = -1;

        public static int StringToHash(string name) => Shader.PropertyToID("Animator." + name);

        public void SetBool(int id, bool value) => _bools[id] = value;
        public bool GetBool(int id) => _bools.TryGetValue(id, out bool v) && v;

        public void Play(string stateName)
        {
            _state = stateName;
            _stateFrame = Time.frameCount;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            bool current = _state != null && _stateFrame == Time.frameCount;
            return new AnimatorStateInfo(current ? _state : null, current ? 0f : 1f);
        }
    }

    public struct AnimatorStateInfo
    {
        readonly string _name;
        readonly float _normalizedTime;

        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            _name = name;
            _normalizedTime = normalizedTime;
        }

        public float normalizedTime => _normalizedTime;

        public bool IsName(string name) => _name != null && _name == name;
    }
}

// Stand-in for UnityEngine.ISerializationCallbackReceiver: hooks called around (de)serialization by the engine stand-in.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}

/*
 * Passes Unity's particle-system-stopped callback on to a UnityEvent wired in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class ProbeCenter : MonoBehaviour
{
    [SerializeField] private UnityEvent onParticleSystemStopped;

    void OnParticleSystemStopped()
    {
        onParticleSystemStopped?.Invoke();
    }
}

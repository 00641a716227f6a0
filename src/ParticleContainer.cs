using System.Linq;
using UnityEngine;

/* This exists to destroy empty GameObjects that particle effects are rendered within. */
public class ParticleContainer : MonoBehaviour
{
    /// <summary>
    /// Destroys this object in the first frame with no child system playing, including when it has
    /// none at all.
    /// </summary>
    private void Update()
    {
        var anyPlaying = GetComponentsInChildren<ParticleSystem>()
            .Any(ps => ps.isPlaying);

        if (!anyPlaying)
        {
            Destroy(gameObject);
        }
    }
}

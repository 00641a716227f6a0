using UnityEngine;
using UnityEngine.AI;

// Unity does not generate enough agent space to traverse a ramp that is not perfectly vertical. I have tried
// playing around with NavMeshModifierVolume components to carve out more space, but this breaks the coloring
// of the NavMesh in an unreadable way.
// This hack makes it so the agent can walk over the ramp, as if it were a flat surface. It's simple
// to implement and has no detrimental cosmetic side effects.
public class NavMeshRampHack : MonoBehaviour {
    public BoxCollider boxCollider;

    /// <summary>
    /// The box exists only until SwarmerNavMesh reports ready. After that, the collider and this
    /// object are turned off and Update stops running.
    /// </summary>
    private void Update() {
        if (SwarmerNavMesh.Get().ready) {
            boxCollider.enabled = false;
            gameObject.SetActive(false);
        }
    }
}

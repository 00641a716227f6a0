/*
 * Builds the navmesh on Awake, then flags it ready for swarmers.
 */
using UnityEngine;

public class SwarmerNavMesh : MonoBehaviourSingleton<SwarmerNavMesh>{
    public bool ready { get; private set; }

    void Awake() {
        GetComponent<Unity.AI.Navigation.NavMeshSurface>().BuildNavMesh();
        ready = true;
    }
}

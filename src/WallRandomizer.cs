/*
 * On Awake, gives the wall a random mesh from the list and a random quarter-turn about y.
 */
using System.Collections.Generic;
using UnityEngine;

public class WallRandomizer : MonoBehaviour
{
    public List<Mesh> wallMeshes;

    private void Awake()
    {
        // The upper bound is exclusive, so the index is valid whenever the list is non-empty.
        var meshIndex = UnityEngine.Random.Range(0, this.wallMeshes.Count);
        // Range(0, 4) gives 0 to 3, so the rotation is 360, 270, 180 or 90 degrees.
        var rotation = 360 - 90 * UnityEngine.Random.Range(0, 4);

        var meshFilter = GetComponent<MeshFilter>();
        meshFilter.mesh = wallMeshes[meshIndex];
        transform.rotation = Quaternion.Euler(0, rotation, 0);
    }
}

/*
 * At Start, builds a flat square grid mesh centred on the object, with waterGridSize cells per
 * side, each blockSize wide, upward normals and UVs spanning 0 to 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaterMesh : MonoBehaviour
{
    public float blockSize;
    public int waterGridSize;

    void Start()
    {
        var meshFilter = GetComponent<MeshFilter>();
        var mesh = new Mesh();

        var vertices = new List<Vector3>();
        var normals = new List<Vector3>();
        var uvs = new List<Vector2>();

        // For 4 cells of size 1, the grid runs from -2 to 2 on x and z.
        var position = new Vector3(-(waterGridSize * blockSize) / 2, 0, -(waterGridSize * blockSize) / 2);

        for (int x = 0; x <= waterGridSize; x++)
        {
            for (int z = 0; z <= waterGridSize; z++)
            {
                vertices.Add(position + new Vector3(blockSize * x, 0, blockSize * z));
                normals.Add(Vector3.up);
                uvs.Add(new Vector2((float)x / waterGridSize, (float)z / waterGridSize));
            }
        }

        var triangles = new List<int>();

        int vertLength = (waterGridSize + 1);
        int totalLength = vertLength * vertLength;

        // Vertex index is x * vertLength + z. The loop stops before the last x line and skips any
        // i where i + 1 is a multiple of vertLength, which is the far z edge, leaving one quad per
        // cell; waterGridSize 2 gives i 0, 1, 3 and 4.
        for (int i = 0; i < totalLength - vertLength; i++)
        {
            if (((i + 1) % vertLength) != 0)
            {
                triangles.AddRange(new List<int>
                {
                    i + 1 + vertLength,
                    i + vertLength,
                    i,
                    i,
                    i + 1,
                    i + vertLength + 1
                });
            }
        }

        mesh.SetVertices(vertices);
        mesh.SetNormals(normals);
        mesh.SetUVs(0, uvs);
        mesh.SetTriangles(triangles, 0);

        meshFilter.mesh = mesh;
    }
}

/*
 * Animates a water surface by rewriting every vertex height each frame from two Perlin noise
 * samples, scrolled by offsets that grow with time.
 */
using UnityEngine;

public class WaterAnimator : MonoBehaviour
{
    public float speed;
    public float intensity;

    private float xOffset;
    private float zOffset;
    private MeshFilter filter;

    void Start()
    {
        filter = GetComponent<MeshFilter>();
        Animate();
    }

    private void Update()
    {
        Animate();

        // Both offsets grow at the same rate, so the pattern drifts diagonally.
        xOffset += Time.deltaTime * speed;
        zOffset += Time.deltaTime * speed;
    }

    void Animate()
    {
        var vertices = filter.mesh.vertices;

        for (int i = 0; i < vertices.Length; i++)
        {
            // The average of two noise values in about 0 to 1 gives heights from about -1 up to
            // intensity minus 1.
            vertices[i].y = NoiseForPoint(vertices[i].x, vertices[i].z) * intensity - 1;
        }

        filter.mesh.vertices = vertices;
        filter.mesh.RecalculateNormals();
    }

    float NoiseForPoint(float x, float z)
    {
        var a = Mathf.PerlinNoise(x * 2.5f + xOffset, z * 3 + zOffset);
        var b = Mathf.PerlinNoise(x * 4 + xOffset, z * 1.5f + zOffset);

        return (a + b) / 2f;
    }
}

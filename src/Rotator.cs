/*
 * Spins the object about world up at rotationSpeed degrees per second since level load, replacing
 * any other rotation.
 */
using UnityEngine;

// Primitive rotation-over-time component.
public class Rotator : MonoBehaviour
{
    // Set in inspector:
    public float rotationSpeed;

    void Update()
    {
        double rot = rotationSpeed * Time.timeSinceLevelLoadAsDouble;
        transform.rotation = Quaternion.AngleAxis((float) rot, Vector3.up);
    }
}

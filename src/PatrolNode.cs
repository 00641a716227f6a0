/*
 * Waypoint marker that draws a thin, tall magenta wire box at its position.
 */
using UnityEngine;

public class PatrolNode : MonoBehaviour
{
    private void OnDrawGizmos()
    {
        UnityEngine.Gizmos.color = Color.magenta;
        UnityEngine.Gizmos.DrawWireCube(transform.position, new Vector3(0.25f, 1.5f, 0.25f));
    }
}

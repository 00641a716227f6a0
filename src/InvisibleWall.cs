/*
 * Draws a yellow half-unit wire cube so the otherwise invisible wall shows in the editor.
 */
using UnityEngine;

public class InvisibleWall : MonoBehaviour {
    private void OnDrawGizmos() {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireCube(transform.position, Vector3.one * 0.5f);
    }
}

/*
 * Draws a wire cube at this object and a second one at the position Util.GetDualPos derives using
 * the camera controller's worldhalfOffsetX.
 */
using UnityEngine;

public class DualMarker : MonoBehaviour
{
    public Color color = Color.cyan;

    public void OnDrawGizmos()
    {
        UnityEngine.Gizmos.color = color;
        UnityEngine.Gizmos.DrawWireCube(transform.position, Vector3.one * 0.9f);
        UnityEngine.Gizmos.DrawWireCube(Util.GetDualPos(transform.position, FindObjectOfType<CameraController>().worldhalfOffsetX), Vector3.one * 0.9f);
    }
}

using UnityEngine;

/// <summary>
/// Draws a copy of the player in the mirrored half of the world, shown only where teleporting there
/// is safe.
/// </summary>
public class PlayerShadowV2 : MonoBehaviour
{
    public Transform playerModel;

    // Cached reference
    private CameraController _cc;

    private CameraController cc
    {
        get
        {
            // Filled lazily on first use so the lookup doesn't depend on which object wakes first.
            if (_cc == null)
            {
                _cc = CameraController.Get();
            }
            return _cc;
        }
    }

    // Update is called once per frame
    protected void Update()
    {
        Player player = Player.TryGet();
        if (player == null)
            return;

        // Once destroyed the shadow turns itself off; nothing here turns it back on.
        if (player.state == Player.State.Destroyed) {
            gameObject.SetActive(false);
            return;
        }

        Vector3 newPos = player.transform.position;

        // Mirror the player's position into the other half of the world
        newPos.x -= cc.worldhalfOffsetX * 2 * Mathf.Sign(newPos.x);
        transform.position = newPos;

        // Copy the model rotation
        playerModel.rotation = player.playerModel.rotation;

        // Only show the shadow where teleporting is safe
        bool isSafe = player.IsTeleportSafe();
        // The root stays active so Update keeps running; only the children are hidden.
        foreach (var obj in Util.ChildrenOf(gameObject))
        {
            obj.SetActive(isSafe);
        }
    }
}

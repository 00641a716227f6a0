using System.Linq;

/// <summary>
/// Scene-wide registry of TeleportFollowers that drives their teleport as a group.
/// </summary>
public class TeleportFollowerList : SceneComponentList<TeleportFollowerList, TeleportFollower>
{
    public void PrepareTeleport()
    {
        // Only followers that can teleport at this moment play the feedback. This check is run
        // again when the teleport happens.
        foreach (var t in Items().Where(t => t.CanTeleport()))
            t.teleportFeedback.PlayFeedbacks();
    }

    // ReSharper disable once Unity.IncorrectMethodSignature (it's called via message broadcast)
    public void OnPlayerTeleport()
    {
        // The filtered set is copied first, so moving one follower cannot change which others pass
        // CanTeleport during the loop.
        foreach (var t in Items().Where(t => t.CanTeleport()).ToArray())
        {
            // disable MTB mid-teleport to prevent visual glitch
            MovableTerrainBlock mtb = null;
            if (t.TryGetComponent(out mtb))
                mtb.Pause();

            t.transform.position = Util.GetDualPos(t.transform.position, CameraController.Get().worldhalfOffsetX);

            if (mtb != null) mtb.Resume();
        }
    }
}

/*
 * Shows teleport hints for one block on the player's side of the world. When the block ends up in
 * a different world half from where it started, or the player is gone, the text is cleared and the
 * coroutine stops.
 */
using System.Collections;
using UnityEngine;

public class LevelTutorialTelefollower2 : MonoBehaviour
{
    public TeleportFollower telefollower;

    GameplayHUD _hud;
    WorldHalf _telefollowerOrigin;
    protected void Start()
    {
        _hud = GameplayHUD.Get();
        _telefollowerOrigin = telefollower.transform.position.x.GetWorldHalf();
        StartCoroutine(RunTutorial());
    }

    IEnumerator RunTutorial()
    {
        while (true)
        {
            yield return null;
            var pos = telefollower.transform.position;
            if (pos.x.GetWorldHalf() != _telefollowerOrigin)
            {
                _hud.ClearTutorialText();
                yield break;
            }

            var player = Player.TryGet();
            if (player == null)
            {
                _hud.ClearTutorialText();
                yield break;
            }

            // While the block can teleport no hint is shown, but the loop keeps running.
            if (telefollower.CanTeleport())
            {
                _hud.ClearTutorialText();
                continue;
            }

            var half = player.GetWorldHalf();
            if (player.IsPushingOrGrabbing())
            {
                _hud.RequestTutorialText("Move the block until it can teleport", half);
            }
            else
            {
                var diff = player.transform.position.ToCell3() - pos.ToCell3();
                // Only x and z are checked, giving a 5 by 5 cell square around the block: an
                // offset of (2, -1) shows the hint, while (3, 0) clears it.
                if (Mathf.Abs(diff.x) <= 2 && Mathf.Abs(diff.z) <= 2)
                {
                    _hud.RequestTutorialText("Objects cannot teleport if there are obstacles", half);
                }
                else
                {
                    _hud.ClearTutorialText();
                }
            }
        }
    }
}

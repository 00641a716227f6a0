/*
 * After a fixed 30-second wait, hints the player toward using the regular block. It stops once the
 * player and the teleporting block are in the same world half, or once the player is gone.
 */
using System.Collections;
using UnityEngine;

public class LevelTutorialTelefollower3 : MonoBehaviour
{
    public Pushable telefollower;
    public Pushable regularBlock;
    GameplayHUD _hud;

    protected void Start()
    {
        _hud = GameplayHUD.Get();
        StartCoroutine(RunTutorial());
    }

    IEnumerator RunTutorial()
    {
        yield return new WaitForSeconds(30f);
        while (true)
        {
            yield return null;
            var player = Player.TryGet();
            if (player == null)
            {
                _hud.ClearTutorialText();
                yield break;
            }

            var playerWorldHalf = player.GetWorldHalf();

            var telefollowerWorldHalf = telefollower.transform.GetWorldHalf();
            if (playerWorldHalf == telefollowerWorldHalf)
            {
                _hud.ClearTutorialText();
                yield break;
            }
            var diff = player.transform.position.ToCell3() - regularBlock.transform.position.ToCell3();
            // Within one cell on x and z (a 3 by 3 square, height ignored) the hint points at the
            // regular block; anywhere else it repeats the obstacle hint.
            if (Mathf.Abs(diff.x) <= 1 && Mathf.Abs(diff.z) <= 1)
            {
                _hud.RequestTutorialText("Try using this block to reach the other one", player.GetWorldHalf());
            }
            else
            {
                _hud.RequestTutorialText("Objects cannot teleport if there are obstacles", player.GetWorldHalf());
            }
        }
    }
}

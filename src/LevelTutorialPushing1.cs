/*
 * Drives the tutorial hints for a pushing level from a coroutine that checks the player and the
 * blocks once per frame. The first phase runs while the player stays at x zero or below and picks
 * one hint by priority. The second phase starts once the player crosses to the right. It shows the
 * right-side path hint until the second block reaches its bridge.
 */
using System.Collections;
using UnityEngine;

public class LevelTutorialPushing1 : MonoBehaviour
{
    public Pushable pushable1;
    public Pushable pushable2;

    public VolumeMarker bridge1;
    public VolumeMarker bridge2;

    GameplayHUD _hud;
    void Start()
    {
        _hud = GameplayHUD.Get();
        StartCoroutine(RunTutorial());
    }

    IEnumerator RunTutorial()
    {
        // A missing player or a move to x above zero ends this phase; until then the hint is
        // requested again every frame.
        while (true)
        {
            yield return null;
            var player = Player.TryGet();
            if (player == null || player.transform.position.x > 0f)
            {
                break;
            }

            if (bridge1.Contains(pushable1.transform.position))
            {
                _hud.RequestTutorialText("You can walk on top of pushable blocks", WorldHalf.Left);
            }
            else if (player.IsGrabbing())
            {
                _hud.RequestTutorialText(new InputTextData
                {
                    @default = "<MoveUp><MoveLeft><MoveDown><MoveRight> Push",
                    gamepadSpecific = "<Move> Push"
                }, WorldHalf.Left);
            }
            else
            {
                var playerCell = player.transform.position.ToCell3();
                var pushableCell = pushable1.transform.position.ToCell3();
                // Cells are compared whole, so the player only counts as adjacent when level with
                // the block and directly beside it on one of the four sides, not diagonally.
                if
                (
                    playerCell == pushableCell.Neighbor(Dir.Flag.North) ||
                    playerCell == pushableCell.Neighbor(Dir.Flag.South) ||
                    playerCell == pushableCell.Neighbor(Dir.Flag.West) ||
                    playerCell == pushableCell.Neighbor(Dir.Flag.East)
                )
                {
                    _hud.RequestTutorialText(new InputTextData
                    {
                        @default = "Use <Interact> to grab a block"
                    }, WorldHalf.Left);
                }
                else
                {
                    _hud.RequestTutorialText("Some blocks can be pushed", WorldHalf.Left);
                }
            }
        }

        while (true)
        {
            yield return null;
            var player = Player.TryGet();
            // If the first phase ended because the player was missing, this loop also ends on its
            // first frame unless a player exists again.
            if (player == null)
            {
                break;
            }

            // Going back to the left half only clears the hint; the first phase's hints do not
            // return.
            if (player.transform.position.x < 0f)
            {
                _hud.ClearTutorialText();
            }
            else if (bridge2.Contains(pushable2.transform.position))
            {
                _hud.ClearTutorialText();
            }
            else
            {
                _hud.RequestTutorialText("Create a path to the exit", WorldHalf.Right);
            }
        }
    }
}

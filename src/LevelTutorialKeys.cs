/*
 * Runs in two phases. Until the player holds a key, a door hint is shown on the hint volume's
 * world half while the player is inside it. While a key is then held, a prompt to use it follows
 * the player's world half; once no keys remain, the text is cleared and the tutorial ends. A
 * missing player clears the text and stops either phase.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class LevelTutorialKeys : MonoBehaviour
{
    public VolumeMarker hintVolume;

    GameplayHUD _hud;

    protected void Start()
    {
        _hud = GameplayHUD.Get();

        StartCoroutine(RunTutorial());
    }

    IEnumerator RunTutorial()
    {
        while (true)
        {
            yield return null;

            var player = Player.TryGet(false);
            if (player == null)
            {
                _hud.ClearTutorialText();
                yield break;
            }

            if (player.GetKeys().Count > 0)
            {
                break;
            }

            if (hintVolume.Contains(player.transform.position))
            {
                _hud.RequestTutorialText($"This door requires a key", Util.GetWorldHalf(hintVolume.transform.position.x));
            }
            else
            {
                _hud.ClearTutorialText();
            }
        }

        while (true)
        {
            yield return null;

            var player = Player.TryGet(false);
            if (player == null)
            {
                _hud.ClearTutorialText();
                yield break;
            }

            if (player.GetKeys().Count < 1)
            {
                _hud.ClearTutorialText();
                break;
            }

            _hud.RequestTutorialText($"Use the key to unlock the door", player.GetWorldHalf());
        }
    }
}

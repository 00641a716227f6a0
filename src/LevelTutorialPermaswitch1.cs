/*
 * Waits until the player enters the trigger volume, then shows a switch hint on the switch's world
 * half until switch1.permatriggered is true, and clears it half a second later. If the player
 * disappears before reaching the trigger, the coroutine ends without showing anything.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class LevelTutorialPermaswitch1 : MonoBehaviour
{
    public VolumeMarker tutorialTrigger1;
    public Switch switch1;

    void Start()
    {
        StartCoroutine(DoTutorial());
    }

    IEnumerator DoTutorial()
    {
        while (true)
        {
            yield return null;

            var player = Player.TryGet(false);
            if (player == null)
            {
                yield break;
            }

            if (tutorialTrigger1.Contains(player.transform.position))
            {
                break;
            }
        }

        GameplayHUD.Get().RequestTutorialText($"Some doors are controlled by switches", Util.GetWorldHalf(switch1.transform.position.x));
        while (true)
        {
            yield return null;

            if (switch1.permatriggered)
            {
                break;
            }
        }

        yield return new WaitForSeconds(0.5f);

        GameplayHUD.Get().ClearTutorialText();
    }
}

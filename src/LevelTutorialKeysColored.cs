/*
 * While the door is closed, shows a hint to find a matching colored key whenever the player is
 * inside the trigger and clears it otherwise. Once the door opens or the player is gone, the loop
 * ends and the text is cleared one last time.
 */
using System.Collections;
using UnityEngine;

public class LevelTutorialKeysColored : MonoBehaviour
{
    public VolumeMarker trigger;
    public KeyDoor door;

    void Start()
    {
        StartCoroutine(DoTutorial());
    }

    IEnumerator DoTutorial()
    {
        while (true)
        {
            yield return null;

            if (door.isOpen)
            {
                break;
            }

            var player = Player.TryGet(false);
            if (player == null)
            {
                break;
            }

            if (trigger.Contains(player.transform.position))
            {
                GameplayHUD.Get().RequestTutorialText("Find a key that matches the color of the door", player.GetWorldHalf());
            }
            else
            {
                GameplayHUD.Get().ClearTutorialText();
            }
        }

        GameplayHUD.Get().ClearTutorialText();
    }
}

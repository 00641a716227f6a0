/*
 * While swarmers remain and the player is inside the volume, shows a hint on the player's world
 * half that swarmers regenerate unless all are destroyed. The hint is cleared every frame, and the
 * coroutine stops when the player or all swarmers are gone.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class LevelTutorialCombat1 : MonoBehaviour
{
    public VolumeMarker volume;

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

            _hud.ClearTutorialText();

            var player = Player.TryGet(false);
            if (player == null)
            {
                yield break;
            }

            // stop when there's no more swarmers
            var swarmerMgr = SwarmerManager.Get();
            if (swarmerMgr.Count() == 0)
            {
                yield break;
            }

            var inTutorial = volume.Contains(player.transform.position);
            if (!inTutorial)
            {
                continue;
            }

            _hud.RequestTutorialText($"They regenerate if not all of them are destroyed", Util.GetWorldHalf(player.transform.position.x));
        }
    }
}

/*
 * While the player is in any tutorial volume, prompts them to deploy a probe, and for three
 * seconds after Probe is performed it explains what probes do instead; performing Teleport cuts
 * that explanation short. Text is cleared and requested again every frame, and the coroutine ends
 * when the player is gone.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class LevelTutorialProbe : MonoBehaviour
{
    public VolumeMarker[] volumes;

    GameplayHUD _hud;

    protected void Start()
    {
        _hud = GameplayHUD.Get();

        StartCoroutine(RunTutorial());
    }

    IEnumerator RunTutorial()
    {
        // An activation time of -3 makes sinceActivated equal Time.time + 3, which is never under
        // the 3-second window, so the deploy prompt shows; for example, at Time.time 0,
        // sinceActivated is 3.
        var probeActivatedAt = -3.0f;
        var showProbeDescriptionDuration = 3.0f;

        while (true)
        {
            yield return null;

            _hud.ClearTutorialText();

            var player = Player.TryGet(false);
            if (player == null)
            {
                _hud.ClearTutorialText();
                yield break;
            }

            var inTutorial = volumes.Any(v => v.Contains(player.transform.position));
            if (!inTutorial)
            {
                continue;
            }

            if (GameManager.Get().input.GetAction("Teleport").WasPerformedThisFrame())
            {
                probeActivatedAt = -3.0f;
            }

            var sinceActivated = Time.time - probeActivatedAt;
            if (sinceActivated < showProbeDescriptionDuration)
            {
                _hud.RequestTutorialText($"Use probes to locate yourself on the other side", Util.GetWorldHalf(player.transform.position.x));
            }
            else
            {
                _hud.RequestTutorialText($"Press <Probe> to deploy probe", Util.GetWorldHalf(player.transform.position.x));
                if (GameManager.Get().input.GetAction("Probe").WasPerformedThisFrame())
                {
                    probeActivatedAt = Time.time;
                }
            }
        }
    }
}

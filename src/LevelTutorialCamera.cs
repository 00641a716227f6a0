/*
 * Shows a camera hint each frame while the player stands in any of the volumes, with text chosen
 * by input scheme and placed on the player's world half. The hint is cleared every frame first, so
 * leaving the volumes removes it, and the coroutine ends once no player exists.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class LevelTutorialCamera : MonoBehaviour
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
        while (true)
        {
            yield return null;

            _hud.ClearTutorialText();

            var player = Player.TryGet(false);
            if (player == null)
            {
                yield break;
            }

            var inTutorial = volumes.Any(v => v.Contains(player.transform.position));
            if (!inTutorial)
            {
                continue;
            }

            var scheme = GameManager.Get().input.GetCurrentScheme();
            switch (scheme)
            {
                case GameInput.Scheme.MouseKb:
                    // For mouse and keyboard, the text switches once orbiting is engaged, telling
                    // the player what to do next.
                    var text = CameraController.Get().IsMouseOrbitEngaged()
                        ? $"Move mouse to orbit"
                        : $"Hold shift or middle mouse to adjust camera";
                    _hud.RequestTutorialText(text, Util.GetWorldHalf(player.transform.position.x));
                    break;
                case GameInput.Scheme.Gamepad:
                    _hud.RequestTutorialText($"Hold <CameraOrbit> to adjust camera", Util.GetWorldHalf(player.transform.position.x));
                    break;
                default:
                    throw Util.InvalidEnumValue(scheme);
            }
        }
    }
}

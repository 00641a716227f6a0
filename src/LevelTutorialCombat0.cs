/*
 * Coaches aiming and firing while the player is inside the volume and swarmers remain. It first
 * prompts the player to hold aim. Then, for mouse and keyboard, it checks whether the cursor is
 * over a swarmer and says either to move the cursor or to release to fire; gamepad gets one
 * combined prompt. Text is cleared and requested again every frame, and the coroutine ends once
 * the player is gone or no swarmers are left.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class LevelTutorialCombat0 : MonoBehaviour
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

            if (SwarmerManager.Get().Count() < 1)
            {
                yield break;
            }

            var inTutorial = volume.Contains(player.transform.position);
            if (!inTutorial)
            {
                continue;
            }

            if (!player.IsAiming())
            {
                _hud.RequestTutorialText("Hold <Interact> to aim", Util.GetWorldHalf(player.transform.position.x));
                continue;
            }

            var scheme = GameManager.Get().input.GetCurrentScheme();
            switch (scheme)
            {
                case GameInput.Scheme.MouseKb:
                    {
                        // Casts a ray from the cursor through the camera for the player's
                        // position, reaching twice the camera distance against shootable layers.
                        // Only the first returned hit is checked for a Swarmer.
                        var mousePos = Mouse.current.position.ReadValue();
                        var cc = CameraController.Get();
                        var ray = cc.GetCameraForPos(player.transform.position.x).ScreenPointToRay(mousePos);
                        var hits = new RaycastHit[10];
                        if (Util.SortedRaycastNonAlloc(
                                ray.origin,
                                ray.direction,
                                hits,
                                cc.cameraDistance * 2.0f,
                                Util.shootableMask
                            ) > 0
                            && hits[0].collider.TryGetComponent<Swarmer>(out var swarmer))
                        {
                            _hud.RequestTutorialText("Release <Interact> to fire", Util.GetWorldHalf(player.transform.position.x));
                        }
                        else
                        {
                            _hud.RequestTutorialText("Move cursor to aim", Util.GetWorldHalf(player.transform.position.x));
                        }
                        break;
                    }
                case GameInput.Scheme.Gamepad:
                    _hud.RequestTutorialText($"Aim with <Aim>, release <Interact> to fire", Util.GetWorldHalf(player.transform.position.x));
                    break;
                default:
                    throw Util.InvalidEnumValue(scheme);
            }
        }
    }
}

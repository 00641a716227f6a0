using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Drives display of a tutorial based on the player's position in a <see cref="VolumeMarker"/> volume.
/// This script is intended to be paired with a <see cref="TutorialTextWidget"/>.
///
/// Uses <see cref="GameplayHUD"/> to send tutorial text requests.
/// </summary>
public class VolumeTutorialDriver : MonoBehaviour
{
  [Serializable]
  public struct Tutorial
  {
    public string label; // for editor use only
    public InputTextData textData;
    public WorldHalf worldHalf;
    public bool usePlayerWorldHalf;
    public VolumeMarker[] volumeMarkers;
  }
  public Tutorial[] tutorials;

  GameplayHUD _hud;

  private void Awake()
  {
    _hud = GameplayHUD.Get();
  }

  private void Update()
  {
    if (tutorials.Length < 1)
    {
      return;
    }

    Player player = Player.TryGet(false);
    if (player == null)
    {
      // Clear tutorial text when no player exists (like in menu)
      _hud.ClearTutorialText();
      return;
    }

    Vector3 playerPos = player.transform.position;
    // The first tutorial in array order whose volumes contain the player wins when volumes
    // overlap.
    int matchIndex = Util.FindIndex(tutorials, t => t.volumeMarkers.Any(v => v.Contains(playerPos)));
    if (matchIndex < 0)
    {
      // Leaving every volume, or having no player, requests a clear every frame.
      _hud.ClearTutorialText();
      return;
    }

    Tutorial match = tutorials[matchIndex];
    // The side is picked by the player's world x, with x = 0 counting as Right.
    WorldHalf worldHalf = match.usePlayerWorldHalf ? playerPos.x < 0 ? WorldHalf.Left : WorldHalf.Right : match.worldHalf;
    _hud.RequestTutorialText(match.textData, worldHalf);
  }
}

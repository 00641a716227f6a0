using Steamworks;
using UnityEngine;

/// <summary>
/// Starts Steamworks for the game. GameManager reads Initialized during its own init, before any
/// scene object exists, so the first read starts Steam and the answer is kept.
/// </summary>
public class SteamManager : MonoBehaviour {
  static bool? _initialized;

  public static bool Initialized {
    get {
      if (_initialized == null) {
        _initialized = SteamAPI.Init();
      }
      return _initialized.Value;
    }
  }
}

/*
 * Loads story-log entries from the storyLog JSON resource into a dictionary keyed by location ID
 * and answers lookups from it. Get creates the manager on first use, on a new object that survives
 * scene loads. Awake fills the dictionary, and OnDisable clears the instance so the next Get
 * builds a fresh one. A location ID is a sequence string plus a two-digit log index, and
 * StoryLogTile uses it to find its entry.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public class StoryLogManager : MonoBehaviour, ILogContainer {
  static StoryLogManager _instance;

  public const string BeckettHandle = "beckett";
  public const string UtrienHandle = "utrien";
  public const string NcnHandle = "ncn";
  public const string SkwakTarskHandle = "tarsk";
  public const string SkwakAdHandle = "skwak-ad";
  public const string SkwakTopHandle = "skwak-top";
  public const string BaasHandle = "baas";
  public const string ActivistsHandle = "activists";
  public static readonly string[] SkwakHandles = {
    SkwakTarskHandle,
    SkwakAdHandle,
    SkwakTopHandle,
  };

  private Dictionary<string,LogEntry> _entriesByLocation;

  public static StoryLogManager Get() {
    // AddComponent on a new, active object runs Awake immediately, so the entries are loaded
    // before Get returns.
    if (_instance == null) {
      var obj = new GameObject();
      _instance = obj.AddComponent<StoryLogManager>();
      DontDestroyOnLoad(obj);
    }
    return _instance;
  }

  public static Dictionary<string,LogEntry> LoadEntries() {
    // Resources.Load returns null when the asset is missing, and reading .text would then throw.
    var text = Resources.Load<TextAsset>("storyLog").text;
    // The JSON root is an object whose keys are location IDs and whose values map onto LogEntry
    // fields.
    return JsonConvert.DeserializeObject<Dictionary<string, LogEntry>>(text);
  }

  private void Awake() {
    _entriesByLocation = LoadEntries();
  }

  private void OnDisable() {
    _instance = null;
  }

  /// <summary>
  /// Returns false with a default entry when the location has no log.
  /// </summary>
  public bool TryGetEntryForLocation(string key, out LogEntry entry) {
    return _entriesByLocation.TryGetValue(key, out entry);
  }

  public static string GetLocationID(string sequenceString, int logIndex) {
    // The index is zero-padded to two digits, so "1.1" with index 3 gives "1.1-03", while index
    // 100 gives "1.1-100".
    return sequenceString + "-" + logIndex.ToString("D2");
  }

  /// <summary>
  /// Returns the live dictionary rather than a copy, so a caller's changes affect later lookups.
  /// </summary>
  public Dictionary<string, LogEntry> Entries() {
    return _entriesByLocation;
  }

  /// <summary>
  /// Collects the handle of every entry in the given sequence, in the dictionary's enumeration
  /// order.
  /// </summary>
  public string[] GetLevelLogHandles(string sequenceString) {
    // A prefix match on the sequence and its separator, so "1.1" does not pick up "1.10-01".
    return _entriesByLocation
      .Where(kv => kv.Key.StartsWith(sequenceString + "-"))
      .Select(kv => kv.Value.handle)
      .ToArray();
  }
}

/// <summary>
/// One story-log entry, as stored in the storyLog text asset.
/// </summary>
[System.Serializable]
public struct LogEntry {
  public string handle;
  public string character;
  public string date;
  public string heading;
  public string content;
}

public interface ILogContainer {
  Dictionary<string, LogEntry> Entries();
}

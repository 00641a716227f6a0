/*
 * A story-log tile in a level. Its location ID comes from the level's sequence string and
 * logIndex, unless locationOverride is set. On wake it hides itself if no entry exists for that
 * ID, and it shows the read look if the session has already read the entry's handle. Interacting
 * opens the log overlay and marks the tile read.
 */
using UnityEngine;

public class StoryLogTile : MonoBehaviour {
  public int logIndex;
  public string locationOverride;
  public GameObject highlightEffect;
  public MeshRenderer mesh;
  public Material readMaterial;

  private string _defaultLocationId;

  private void Awake() {
    var sequenceString = WorldList.Get().GetSequenceString(LevelManager.Get().levelId);
    // Computed once in Awake; LocationID uses it only when locationOverride is null, empty or
    // whitespace.
    _defaultLocationId = StoryLogManager.GetLocationID(sequenceString, logIndex);
    if (StoryLogManager.Get().TryGetEntryForLocation(LocationID(), out var entry)) {
      if (GameManager.Get().playerSession.WasLogRead(entry.handle)) MarkAsRead();
    }
    else {
      gameObject.SetActive(false);
    }
  }

  public void OnInteract() {
    LevelManager.Get().OpenLogOverlay(LocationID());
    MarkAsRead();
  }

  private string LocationID() {
    return string.IsNullOrWhiteSpace(locationOverride)
      ? _defaultLocationId
      : locationOverride;
  }

  private void MarkAsRead() {
    highlightEffect.SetActive(false);
    var sharedMaterials = mesh.sharedMaterials;
    // sharedMaterials returns a copy of the array, so the second slot is swapped in the copy and
    // the array is assigned back; the mesh needs at least two materials.
    sharedMaterials[1] = readMaterial;
    mesh.sharedMaterials = sharedMaterials;
  }
}

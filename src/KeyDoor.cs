/*
 * A locked door that opens only when the player spends a key of its colour. OnInteract either
 * starts the open coroutine or plays fail feedback and a sound. Opening marks the door open at
 * once, then waits openDelay before it disables the collider and removes the terrain block from
 * the grid, which clears the cell.
 */
using System.Collections;
using UnityEngine;

public class KeyDoor : MonoBehaviour {
  public bool isOpen { get; private set; }
  public KeyColor color;
  public MeshRenderer keyhole;
  public float openDelay = 0.75f;

  private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
  private Collider _collider;

  public MoreMountains.Feedbacks.MMF_Player openFeedback;
  public MoreMountains.Feedbacks.MMF_Player failFeedback;


  public void Awake() {
    _collider = GetComponent<Collider>();
    var color = Key.GetKeyMaterialColor(this.color);
    // The emission is the key colour scaled by 1.75 per channel, so it is brighter than the base
    // colour; for example a red channel of about 0.896 becomes about 1.57.
    var emissionColor = new Color(color.r*1.75f, color.g*1.75f, color.b*1.75f);
    keyhole.material.color = color;
    keyhole.material.SetColor(EmissionColor, emissionColor);
  }

  public void OnInteract() {
    if (isOpen) return;
    // UseKey's result decides the branch; when it returns false the door stays shut and only the
    // fail feedback runs.
    if (Player.Get().UseKey(color)) {
      StartCoroutine(DoOpen());
    } else {
      failFeedback.PlayFeedbacks();
      SfxManager.Get().Play("sfxKeyDoorFail");
    }
  }

  private IEnumerator DoOpen() {
    // This is set before the delay, so any interaction during the opening returns early.
    isOpen = true;
    SfxManager.Get().Play("sfxKeyUnlock");
    SfxManager.Get().Play("sfxKeyDoorOpen");
    openFeedback.PlayFeedbacks();
    GetComponent<Interactable>().enabled = false;
    // The collider and the grid entry stay in place until openDelay has passed, which is 0.75
    // seconds by default.
    yield return new WaitForSeconds(openDelay);
    _collider.enabled = false;
    GetComponent<TerrainBlock>().RemoveSelfFromGrid();
  }
}

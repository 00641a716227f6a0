/*
 * A collectible shard keyed by guid. If the player session already holds that guid, the shard
 * shows collectedMat and cannot be interacted with; otherwise it is tinted with a world colour.
 * Pickup reports the guid to the level and turns off interaction, and CompletePickup destroys the
 * object.
 */
using UnityEngine;

public class Shard : MonoBehaviour {

  public string guid;
  public Material collectedMat;

  void Awake() {
    if (GameManager.Get().playerSession.HasShard(guid)) {
      GetComponent<Interactable>().enabled = false;
      GetComponent<MeshRenderer>().material = collectedMat;
    } else {
      var color = WorldColors.GetWorldColor(-1);
      var mr = GetComponent<MeshRenderer>();
      // The base colour is the world colour at 0.9 alpha, and the emission uses the same colour at
      // full strength.
      mr.material.SetColor("_BaseColor", color.WithAlpha(0.9f));
      mr.material.SetColor("_Emission", color);
    }
  }

  public void StartPickup() {
    LevelManager.Get().OnPickupShard(guid);
    GetComponent<Interactable>().enabled = false;
    SfxManager.Get().Play("sfxKeyPickup");
  }

  public void CompletePickup() {
    Destroy(gameObject);
  }
}

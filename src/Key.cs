/*
 * Colours a key from its KeyColor when it wakes and handles pickup in two steps. StartPickup gives
 * the key to the player, tells the level manager, turns off interaction and plays a sound, and
 * CompletePickup later destroys the object. KeyDoor reads the same colour table, so a door's
 * keyhole matches the key that opens it.
 */
using UnityEngine;

public class Key : MonoBehaviour {
  public KeyColor color;
  public float intensity = 1.1f;

  /// <summary>
  /// Maps each of the four KeyColor values to a fixed material colour and throws for any other
  /// value.
  /// </summary>
  public static Color GetKeyMaterialColor(KeyColor keyColor) {
    switch (keyColor) {
      case KeyColor.Yellow: return new Color(0.8018868f, 0.6424977f, 0.315207f);
      case KeyColor.Red: return new Color(0.8962264f, 0.2916963f, 0.4296659f);
      case KeyColor.Green: return new Color(0.2762835f, 0.6509434f, 0.02763438f);
      case KeyColor.Blue: return new Color(0.1417319f, 0.5928518f, 0.8584906f);
      default: throw Util.InvalidEnumValue(keyColor);
    }
  }

  public void Awake() {
    var meshRenderer = GetComponentInChildren<MeshRenderer>();
    var color = GetKeyMaterialColor(this.color);
    // Renderer.material returns this renderer's own material instance, so the change affects only
    // this key before it is assigned back.
    var material = meshRenderer.material;
    material.color = color;
    // Emission uses the same colour as the base, so the key glows in its own hue.
    material.SetColor("_EmissionColor", color);
    meshRenderer.material = material;
  }

  public void StartPickup() {
    Player.Get().PickupKey(color);
    LevelManager.Get().OnPickupKey(color);
    // Interaction is turned off at once so the key cannot be picked up a second time before
    // CompletePickup destroys it.
    GetComponent<Interactable>().enabled = false;
    SfxManager.Get().Play("sfxKeyPickup");
  }

  public void CompletePickup() {
    Destroy(gameObject);
  }
}

public enum KeyColor {
  Yellow,
  Red,
  Green,
  Blue,
}

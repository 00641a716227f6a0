/*
 * Pops a pickup icon above the player's on-screen position. It picks the sprite from the pickup
 * type and tints it with the given color, then plays a feedback sequence.
 */
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.UI;

public class PickupIndicator : MonoBehaviour
{
    public GameObject container;
    public Image pickupPlusOne;
    public Image pickupImage;
    public MMF_Player pickupFeedback;

    private Vector3 pickupOffset = new Vector3(0f, 50f, 0f);

    public void ShowPickup(PickupUIType pickup, Color color)
    {
        var playerWorldPos = Player.Get().transform.position;
        var playerScreenPos = CameraController.Get().GetCameraForPos(playerWorldPos.x).WorldToScreenPoint(playerWorldPos);
        // The player's screen point comes from the camera that covers the player's x, raised 50
        // pixels.
        container.transform.position = playerScreenPos + pickupOffset;
            
        pickupImage.sprite = pickup switch
        {
            PickupUIType.Shard => Resources.Load<Sprite>("UI/pickup-shard"),
            PickupUIType.Key => Resources.Load<Sprite>("UI/pickup-key"),
            _ => throw Util.InvalidEnumValue(pickup)
        };
        // Only the RGB of color is kept, and alpha starts at 0.
        pickupImage.color = new Color(color.r, color.g, color.b, 0f);
        pickupFeedback.PlayFeedbacks();
    }
}

public enum PickupUIType
{
    Shard,
    Key,
}

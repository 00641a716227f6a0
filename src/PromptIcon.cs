/*
 * Keeps an interaction prompt over a target object on screen each frame. It fills in the button
 * glyph for the current input device and the target's interact text, and hides its parts when
 * there is no target.
 */
using TMPro;
using UnityEngine;

public class PromptIcon : MonoBehaviour
{
    public GameObject buttonText;
    public TextMeshProUGUI buttonPrompt;
    public TextMeshProUGUI buttonLabel;
    public GameObject indicatorImage;
    public GameObject bgShadow;
    public bool centered;
    public Vector3 offset;
    public InputTextData actionButtonText = new InputTextData { @default = "<Interact>" };

    private GameObject _target;

    /// <summary>
    /// LateUpdate runs after all Update calls, so the icon follows the target's position for this
    /// frame.
    /// </summary>
    protected void LateUpdate()
    {
        if (_target == null)
        {
            indicatorImage.SetActive(false);
            buttonText.SetActive(false);
            bgShadow.SetActive(false);
            return;
        }

        indicatorImage.SetActive(true);
        buttonText.SetActive(true);
        bgShadow.SetActive(true);
                
        var targetPos = _target.transform.position;
        if (centered)
            targetPos = targetPos.ToCell3().center;
        
        targetPos += offset;
        transform.position = CameraController.Get().GetCameraForPos(targetPos.x).WorldToScreenPoint(targetPos);

        var scheme = GameManager.Get().input.GetCurrentScheme();
        var gamepadType = GameManager.Get().input.GetGamepadType();

        // Rebuilt every frame, so the glyph follows a switch of input scheme or gamepad type.
        buttonPrompt.text = this.actionButtonText.ToTMPString(scheme, gamepadType);

        if (_target.TryGetComponent(out Interactable interactable))
        {
            buttonLabel.text = interactable.interactText;
        }
        else
        {
            buttonLabel.text = "";
        }
    }

    public void SetTarget(GameObject t)
    {
        _target = t;
    }
}

/*
 * Keeps a TMP text's control-icon markup in step with the active input scheme. Start captures the
 * authored text as the default alongside the gamepad-specific variant. Update re-renders that data
 * through ToTMPString whenever GameManager reports a different scheme.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Swaps out the icons on a TMP UI Text Mesh to reflect the current control scheme.
/// </summary>
public class UITextWithControlIcons : MonoBehaviour
{
  public TextMeshProUGUI target;
  public string gamepadSpecific;

  GameManager _gm;
  GameInput.Scheme _currentScheme;
  InputTextData _textData;

  protected void Awake()
  {
    if (target == null)
    {
      target = GetComponent<TextMeshProUGUI>();
    }
    _gm = GameManager.Get();
  }

  protected void Start()
  {
    // With no TextMeshProUGUI assigned or found, the component does nothing.
    if (target == null)
    {
      return;
    }
    _currentScheme = _gm.input.GetCurrentScheme();
    _textData = new InputTextData
    {
      @default = target.text,
      gamepadSpecific = gamepadSpecific,
    };
    target.tintAllSprites = true;
    target.text = _textData.ToTMPString();
  }

  protected void Update()
  {
    if (target == null)
    {
      return;
    }
    if (_currentScheme != _gm.input.GetCurrentScheme())
    {
      _currentScheme = _gm.input.GetCurrentScheme();
      target.text = _textData.ToTMPString();
    }
  }
}

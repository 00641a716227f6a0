using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using EventTrigger = UnityEngine.EventSystems.EventTrigger;
using TMPro;

/// <summary>
/// Button, Image and EventTrigger are fetched in Awake without null checks, so all three must sit
/// on the same object.
/// </summary>
[RequireComponent(typeof(Button), typeof(Image), typeof(EventTrigger))]
public class MenuOption : MonoBehaviour
{
    public TextMeshProUGUI label;
    public UnityEvent clickCallback;
    public Color lightColorOverride;
    public Color darkColorOverride;

    // @NOTE: Intended for use by main menu only
    // When the playing reaches it's final selection the game will play the 'choose fast
    // travel' clip, and then immediately play the 'submit' sound effect if we don't override it here
    public bool noSubmitSfx;

    private bool _isFocused;
    private Image _backgroundImage;
    private Button _button;
    private MenuOptionController _controller;
    private Color _lightColor;
    private Color _darkColor;

    protected void Awake()
    {
        _button = GetComponent<Button>();
        _backgroundImage = GetComponent<Image>();
        // Hover focus goes through the nearest parent MenuOptionController, so this option must be
        // placed under one.
        _controller = GetComponentInParent<MenuOptionController>();
        // Set up the event trigger
        var trigger = GetComponent<EventTrigger>();
        var pointerEnter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
        pointerEnter.callback.AddListener(OnHoverEnter);
        trigger.triggers.Add(pointerEnter);

        // Color.clear acts as "no override": an override left at transparent black falls back to
        // the world default colours.
        _lightColor = lightColorOverride.Equals(Color.clear) ? WorldColors.defaultLight : lightColorOverride;
        _darkColor = darkColorOverride.Equals(Color.clear) ? WorldColors.defaultDark : darkColorOverride;
    }

    /// <summary>
    /// Colours are reapplied every frame from the focus flag, so SetFocus needs no immediate
    /// redraw.
    /// </summary>
    protected void Update()
    {
        // Change the color depending on whether or not the option is focused
        if (_isFocused)
        {
            _backgroundImage.color = _lightColor;
            label.color = _darkColor;
        }
        else
        {
            // Unfocused options have a transparent background and light text; focused ones swap to
            // light background with dark text.
            _backgroundImage.color = Color.clear;
            label.color = _lightColor;
        }
    }

    public void SetFocus(bool nextFocusState)
    {
        _isFocused = nextFocusState;
    }

    public void TriggerClick()
    {
        _button.onClick.Invoke();
    }

    private void OnHoverEnter(BaseEventData arg0)
    {
        _controller.FocusOption(this);
    }

    // @NOTE For some reason OnClick just wouldn't hook up automatically, so I instead
    // just attached this function directly from the inspector to the button clicks
    public void OnButtonClick()
    {
        if (!noSubmitSfx)
        {
            SfxManager.Get().Play("sfxUIButtonSubmit", 0f);
        }
        // The submit sound plays before the inspector callback runs.
        clickCallback?.Invoke();
    }
}

/*
 * Gives a UI button hover colors by registering pointer enter and exit handlers on its
 * EventTrigger at Awake, switching the background Image and the text between base and hover
 * palettes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using TMPro;

// All in one script for easier integration to whichever menu I need it in
[RequireComponent(typeof(EventTrigger))]
public class MenuButton : MonoBehaviour
{
    public Color baseColor;
    public Color baseTextColor;
    public Color hoverColor;
    public Color hoverTextColor;

    private Image _bgImage;
    private TextMeshProUGUI _buttonText;

    /// <summary>
    /// Needs an Image on the same object and a TextMeshProUGUI on it or a child. The entries are
    /// added in code, so none need setting up in the inspector, and RequireComponent guarantees the
    /// EventTrigger.
    /// </summary>
    public void Awake()
    {
        _bgImage = GetComponent<Image>();
        _buttonText = GetComponentInChildren<TextMeshProUGUI>();

        EventTrigger trigger = GetComponent<EventTrigger>();

        EventTrigger.Entry enter = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerEnter
        };
        enter.callback.AddListener(OnHoverEnter);

        EventTrigger.Entry exit = new EventTrigger.Entry
        {
            eventID = EventTriggerType.PointerExit
        };
        exit.callback.AddListener(OnHoverExit);

        trigger.triggers.Add(enter);
        trigger.triggers.Add(exit);
    }

    /// <summary>
    /// Re-enabling always starts in the base palette, whatever colors were showing when the object
    /// was disabled.
    /// </summary>
    public void OnEnable()
    {
        SetBasePalette();
    }

    private void SetHoverPalette()
    {
        _bgImage.color = hoverColor;
        _buttonText.color = hoverTextColor;
    }

    private void SetBasePalette()
    {
        _bgImage.color = baseColor;
        _buttonText.color = baseTextColor;
    }

    private void OnHoverEnter(BaseEventData eventData)
    {
        SetHoverPalette();
    }

    private void OnHoverExit(BaseEventData eventData)
    {
        SetBasePalette();
    }
}

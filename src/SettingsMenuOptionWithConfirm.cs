/*
 * One row of a settings menu whose edits must be confirmed. It forwards hover, click, confirm,
 * increment and decrement to the owning menu, together with its item type. It has four looks:
 * idle, focused, editing and backgrounded. Each look starts from the same default settings,
 * changes a few fields, and is applied by one method.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using EventTrigger = UnityEngine.EventSystems.EventTrigger;

public class SettingsMenuOptionWithConfirm : MonoBehaviour
{
    public TextMeshProUGUI settingName;
    public TextMeshProUGUI currentValue;
    public CanvasRenderer selectionIndicator;
    [Header("Editing")]
    public CanvasRenderer editingBackground;
    public Image nextOptionImage;
    public Image prevOptionImage;
    public Button confirmButton;

    private SettingsMenuWithConfirm _menu;

    public SettingsMenuWithConfirm.ItemType itemType { get; private set; }

    /// <summary>
    /// Hover and click are added as listeners here and call into _menu, so Setup must run before
    /// the first pointer event.
    /// </summary>
    protected void Awake()
    {
        var trigger = GetComponent<EventTrigger>();
        var pointerEnter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
        pointerEnter.callback.AddListener(OnHoverEnter);
        trigger.triggers.Add(pointerEnter);
        var pointerClick = new EventTrigger.Entry() { eventID = EventTriggerType.PointerClick };
        pointerClick.callback.AddListener(OnClick);
        trigger.triggers.Add(pointerClick);

        // The row starts idle, before Setup has given it a menu or label.
        SetIdleDisplay();
    }

    /// <summary>
    /// Setup is the only place where itemType and _menu are set.
    /// </summary>
    public void Setup(
        SettingsMenuWithConfirm menu,
        SettingsMenuWithConfirm.ItemType typ,
        string label)
    {
        _menu = menu;
        itemType = typ;
        settingName.text = label;
    }
    
    public void SetIdleDisplay()
    {
        UpdateDisplay(DisplaySettings.Default());
    }
    
    public void SetFocusedDisplay()
    {
        var d = DisplaySettings.Default();
        d.selectorAlpha = 1f;
        UpdateDisplay(d);
    }

    public void SetEditingDisplay(bool incActive, bool decActive)
    {
        var d = DisplaySettings.Default();
        d.bgActive = true;
        d.confirmActive = true;
        d.incActive = incActive;
        d.decActive = decActive;
        // Dark text goes over the editing background, which is shown in this look.
        d.labelColor = WorldColors.defaultDark;
        d.valueColor = WorldColors.defaultDark;
        UpdateDisplay(d);
    }

    public void SetBackgroundedDisplay()
    {
        var d = DisplaySettings.Default();
        // Dims the whole row to a quarter opacity and keeps the selection indicator hidden.
        d.alpha = 0.25f;
        UpdateDisplay(d);
    }

    private void UpdateDisplay(DisplaySettings s)
    {
        // All child renderers get the shared alpha first. The selection indicator's alpha is set
        // afterwards, so if the indicator is among these children its value replaces this one.
        foreach (var renderer in gameObject.GetComponentsInChildren<CanvasRenderer>())
        {
            renderer.SetAlpha(s.alpha);
        }

        selectionIndicator.SetAlpha(s.selectorAlpha);
        editingBackground.gameObject.SetActive(s.bgActive);
        confirmButton.gameObject.SetActive(s.confirmActive);
        nextOptionImage.enabled = s.incActive;
        prevOptionImage.enabled = s.decActive;
        settingName.color = s.labelColor;
        currentValue.color = s.valueColor;
    }

    public void SetLabel(string label)
    {
        settingName.text = label;
    }

    public void SetValue(string v)
    {
        currentValue.text = v;
    }

    private void OnHoverEnter(BaseEventData arg0)
    {
        _menu.OnItemHover(itemType);
    }

    private void OnClick(BaseEventData arg0)
    {
        _menu.OnItemClick(itemType);
    }

    public void OnConfirmClick()
    {
        _menu.OnItemConfirm();
    }
    
    public void OnIncrementClick()
    {
        _menu.OnItemIncrement();
    }
    
    public void OnDecrementClick()
    {
        _menu.OnItemDecrement();
    }
    
    /// <summary>
    /// This is a value struct, so each Set method edits its own copy from Default and does not
    /// affect the others.
    /// </summary>
    private struct DisplaySettings
    {
        public float alpha;
        public float selectorAlpha;
        public bool bgActive;
        public bool confirmActive;
        public bool incActive;
        public bool decActive;
        public Color labelColor;
        public Color valueColor;

        /// <summary>
        /// The idle look is fully opaque, with the selector hidden, no editing background, confirm
        /// button or arrows, and light text.
        /// </summary>
        public static DisplaySettings Default()
        {
            return new DisplaySettings()
            {
                alpha = 1f,
                selectorAlpha = 0f,
                bgActive = false,
                confirmActive = false,
                incActive = false,
                decActive = false,
                labelColor = WorldColors.defaultLight,
                valueColor = WorldColors.defaultLight
            };
        }
    }
}

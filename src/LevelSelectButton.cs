/*
 * Displays one level on the level select screen and relays pointer events back to LevelSelectMenu.
 * Setup stores the level, status, shard count and world colour, then ApplyStatus sets the labels,
 * lock icon and shard display for that status. LateUpdate recolours the background and labels
 * every frame from the flag set by SetSelected. Hovering a selectable button asks the menu to
 * select it by index, and clicking only acts once it is selected. When the unlock feedback
 * completes, the menu's FinishUnlock is called.
 */
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LevelSelectButton : MonoBehaviour
{
    [Header("Controls")]
    public TextMeshProUGUI levelNumberLabel;
    public TextMeshProUGUI nameLabel;
    public Image lockIcon;
    public Image completionIcon;
    public Image attentionIcon;
    public ShardDisplay shardLayout;
    public MMF_Player clickFeedback;
    public MMF_Player unlockFeedback;
    public MMF_Player failedUnlockFeedback;

    [Header("Colors")]
    public Color unselectableTextColor;

    /// <summary>
    /// Faint white tint drawn behind the selected button; unselected buttons get a clear
    /// background.
    /// </summary>
    static readonly Color HoverColor = new Color(1f, 1f, 1f, 0.1f);

    Color _worldColor;
    Level _level;
    Image _selectionBg;
    int _buttonIndex;
    Status _status;
    int _collectedShards;
    bool _selected;
    public Level level => _level;
    public Status status => _status;

    public bool selectable => _status != Status.Unselectable;

    /// <summary>
    /// Write-only trigger: assigning true makes the button Accessible and redraws it, and reading
    /// it always gives false.
    /// </summary>
    public bool doUnlock
    {
        get => false;
        set
        {
            if (value)
            {
                _status = Status.Accessible;
                ApplyStatus();
            }
        }
    }

    void Awake()
    {
        attentionIcon.enabled = false;

        // Awake needs an Image and an EventTrigger on the same object; the pointer-enter entry is
        // added at runtime, not set up in the inspector.
        _selectionBg = GetComponent<Image>();

        var eventTrigger = GetComponent<EventTrigger>();
        var hoverEnter = new EventTrigger.Entry {eventID = EventTriggerType.PointerEnter};
        hoverEnter.callback.AddListener(OnHoverEnter);
        eventTrigger.triggers.Add(hoverEnter);
    }

    void LateUpdate()
    {
        Color bgColor, textColor;
        if (!_selected)
        {
            bgColor = Color.clear;
            // Unselectable levels keep the colour ApplyStatus gave them.
            textColor = _status == Status.Unselectable ? unselectableTextColor : _worldColor;
        }
        else
        {
            bgColor = HoverColor;
            // Unity multiplies all four channels, so a world colour of (0.8, 0.4, 0.2, 1) becomes
            // (1.0, 0.5, 0.25, 1.25).
            textColor = _worldColor * 1.25f;
        }

        _selectionBg.color = bgColor;
        levelNumberLabel.color = textColor;
        nameLabel.color = textColor;
    }

    public void SetSelected(bool selected)
    {
        _selected = selected;
    }

    public void Setup(int buttonIndex, Level level, Status status, bool showAttentionIcon, bool completed, int collectedShards, string sequenceString, Color worldColor)
    {
        _worldColor = worldColor;
        _buttonIndex = buttonIndex;
        _level = level;
        _status = status;
        _collectedShards = collectedShards;
        attentionIcon.enabled = showAttentionIcon;
        completionIcon.enabled = completed;
        levelNumberLabel.text = sequenceString;
        ApplyStatus();
    }

    public void DoStartLevelEffects()
    {
        clickFeedback.PlayFeedbacks();
    }

    public void DoUnlockEffects()
    {
        unlockFeedback.PlayFeedbacks();
    }

    public void DoFailedUnlockEffects()
    {
        failedUnlockFeedback.PlayFeedbacks();
    }

    public void OnClick()
    {
        // Clicks on an unselected button do nothing, so the menu only acts on the button it
        // already has selected.
        if (!_selected) return;

        LevelSelectMenu.Get().OnButtonClick();
    }

    void OnHoverEnter(BaseEventData a)
    {
        if (selectable && !_selected)
        {
            LevelSelectMenu.Get().OnButtonHover(_buttonIndex);
        }
    }

    public void OnUnlockFeedbackComplete()
    {
        LevelSelectMenu.Get().FinishUnlock();
    }

    string ObfuscateLevelName(string name)
    {
        return "???";
    }

    void ApplyStatus()
    {
        switch (_status)
        {
            case Status.Unselectable:
                levelNumberLabel.gameObject.SetActive(true);
                levelNumberLabel.color = unselectableTextColor;
                lockIcon.gameObject.SetActive(false);
                // Unselectable levels hide the real name but still show an empty slot for every
                // shard in the level.
                nameLabel.text = ObfuscateLevelName(_level.Name());
                nameLabel.color = unselectableTextColor;
                shardLayout.SetShards(_level.shards.Length, 0, _worldColor);
                break;
            case Status.Locked:
                levelNumberLabel.gameObject.SetActive(false);
                var locked = Lang.T("{0} <sprite=\"textmesh-shard\" name=\"textmesh-shard\" tint=1> to unlock");
                // The translated text keeps the {0} placeholder, which is filled with the level's
                // unlock cost after translation.
                nameLabel.text = string.Format(locked, _level.unlockCost);
                shardLayout.SetShards(0, 0, _worldColor);
                break;
            case Status.Accessible:
                levelNumberLabel.gameObject.SetActive(true);
                lockIcon.gameObject.SetActive(false);
                nameLabel.text = _level.Name();
                shardLayout.SetShards(_level.shards.Length, _collectedShards, _worldColor);
                break;
            default:
                // Any value outside the three statuses throws.
                throw Util.InvalidEnumValue(_status);
        }
    }

    public enum Status
    {
        Unselectable,
        Locked,
        Accessible,
    }
}

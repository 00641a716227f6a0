/*
 * Builds and runs the level-select screen for one world at a time. Start picks a target level from
 * the player session and finds its world. SetupWorld then fills the title, the page buttons and
 * the shard total, and adds one row per regular level followed by a heading and the unlockable
 * levels. _selectedButtonIndex indexes _buttons and is shared by the selection, submit, unlock and
 * debug handlers. The first selection waits a frame while input handlers return early. Navigation
 * skips unselectable rows and scrolls the list, and submit either starts an accessible level or
 * spends world shards to try an unlock.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LevelSelectMenu : MonoBehaviourSingleton<LevelSelectMenu>
{
    [Header("Instantiated Objects")]
    public LevelSelectButton levelRowPrefab;

    [Header("Controls")]
    public VerticalLayoutGroup levelRowContainer;
    public TextMeshProUGUI worldTitle;
    public MenuButton nextButton;
    public MenuButton prevButton;
    public ScrollRect scrollView;
    public Image scrollHandle;
    public Image nextButtonAttentionIcon;

    public GameObject unlockableHeadingPrefab;

    public LevelShardTotal shardTotal;

    /// <summary>
    /// Both are fetched in Awake, which runs before this object's OnEnable and Start, so the input
    /// subscription and Setup can use them.
    /// </summary>
    GameManager _gm;
    WorldList _worldList;

    /// <summary>
    /// Index into _worldList.worlds of the world on screen. GetWorldForLevel sets it in Setup, and
    /// the page handlers move it by one.
    /// </summary>
    int _worldIndex;

    /// <summary>
    /// Index into _buttons. It matches the levelIds index in SetupWorld because the heading row is
    /// never added to _buttons.
    /// </summary>
    int _selectedButtonIndex;
    List<LevelSelectButton> _buttons;

    /// <summary>
    /// Set once a selection scrolls the content, so that hover events caused by rows sliding under
    /// a still cursor are ignored. OnPoint clears it on the next pointer move.
    /// </summary>
    bool _hoverSelectionDisabled;
    /// <summary>
    /// True from the end of SetupWorld until the deferred first selection runs. Handlers that touch
    /// _buttons or the world return early meanwhile.
    /// </summary>
    bool _doingInitialSelection;

    protected void Awake()
    {
        _gm = GameManager.Get();
        _worldList = WorldList.Get();
    }

    protected void Start()
    {
        Setup();
    }

    protected void OnEnable()
    {
        // The subscription only lasts while the menu is enabled, because OnDisable undoes it.
        _gm.input.Subscribe(this);
    }

    protected void OnDisable()
    {
        _gm.input.Unsubscribe(this);
    }

    /// <summary>
    /// If the most recent level can't be accessed, this falls back to the highest accessible
    /// regular level. It throws when no world holds that id, since _worldIndex would otherwise stay
    /// unset.
    /// </summary>
    private void Setup()
    {
        string targetLevelId = _gm.playerSession.GetMostRecentLevel();
        if (!_gm.playerSession.CanAccessLevel(targetLevelId))
        {
            targetLevelId = _gm.playerSession.GetHighestAccessibleRegularLevel();
        }

        if (!_worldList.GetWorldForLevel(targetLevelId, out _worldIndex))
        {
            throw new Exception("can't get world for highest accessible regular level");
        }

        SetupWorld(targetLevelId);
    }

    /// <summary>
    /// The page handlers pass null, so no row matches the target and selection starts at row 0.
    /// </summary>
    private void SetupWorld(string targetLevelId)
    {
        var world = _worldList.worlds[_worldIndex];

        worldTitle.text = world.title;
        scrollHandle.color = world.color;

        prevButton.gameObject.SetActive(_worldIndex > 0);

        int nextWorldIndex = _worldIndex + 1;
        if (_gm.playerSession.CanAccessWorld(nextWorldIndex))
        {
            nextButton.gameObject.SetActive(true);
            nextButtonAttentionIcon.gameObject.SetActive(!_gm.playerSession.WorldStarted(nextWorldIndex));
        }
        else
        {
            nextButton.gameObject.SetActive(false);
        }

        int numShardsCollected = _gm.playerSession.WorldShardsCollected(_worldIndex);
        shardTotal.Setup(world.shardCount, numShardsCollected, world.color);

        // Destroy takes effect after the current frame, so the old rows are gone by the time the
        // deferred selection measures the layout.
        foreach (Transform t in levelRowContainer.transform)
        {
            Destroy(t.gameObject);
        }

        // Regular ids come first and unlockable ids after them. With 5 regular and 2 unlockable
        // levels, firstUnlockableIndex is 5, the heading goes before row 5 and the button indexes
        // run 0 to 6.
        var levelIds = new List<string>();
        foreach (var lev in _worldList.RegularLevels(_worldIndex))
        {
            levelIds.Add(lev.id);
        }

        // record position of first unlockable level, for inserting heading separator
        int firstUnlockableIndex = levelIds.Count;

        foreach (var lev in _worldList.UnlockableLevels(_worldIndex))
        {
            levelIds.Add(lev.id);
        }

        _buttons = new List<LevelSelectButton>();
        _selectedButtonIndex = 0; // set by button setup
        for (int i = 0; i < levelIds.Count; i++)
        {
            // When the world has no unlockable levels, i never reaches firstUnlockableIndex and no
            // heading is made.
            if (i == firstUnlockableIndex)
            {
                Instantiate(unlockableHeadingPrefab, levelRowContainer.transform);
            }

            var levelId = levelIds[i];
            var level = _worldList.GetLevel(levelId).Value;

            var buttonInst = Instantiate(levelRowPrefab, levelRowContainer.transform);
            bool shardUnlockNotification = false;

            LevelSelectButton.Status status;

            // An accessible row is selected if it is the target, and it gets a notification until
            // the level is started. An inaccessible unlockable row is Locked and gets a
            // notification once the world's shards cover its cost, so 12 collected against a cost
            // of 10 gives true. Any other row is Unselectable.
            if (_gm.playerSession.CanAccessLevel(levelId))
            {
                status = LevelSelectButton.Status.Accessible;

                if (levelId == targetLevelId)
                {
                    _selectedButtonIndex = i;
                }

                if (!_gm.playerSession.LevelStarted(levelId))
                {
                    shardUnlockNotification = true;
                }
            }
            else if (i >= firstUnlockableIndex)
            {
                status = LevelSelectButton.Status.Locked;
                shardUnlockNotification = numShardsCollected >= level.unlockCost;
            }
            else
            {
                status = LevelSelectButton.Status.Unselectable;
            }

            bool completed = _gm.playerSession.LevelCompleted(levelId);

            string sequenceString = _worldList.GetSequenceString(levelId);

            buttonInst.Setup(i, level, status, shardUnlockNotification, completed, _gm.playerSession.ShardsCollected(levelId), sequenceString, world.color);

            _buttons.Add(buttonInst);
        }

        StartCoroutine(DoInitialSelection());
    }

    private Level GetSelectedLevel()
    {
        return _buttons[_selectedButtonIndex].level;
    }

    /// <summary>
    /// The coroutine waits one frame, then selects with scrolling but with no sound. Clicks,
    /// navigation and page changes are ignored until it finishes.
    /// </summary>
    IEnumerator DoInitialSelection()
    {
        _doingInitialSelection = true;

        yield return null;

        SelectButton(_selectedButtonIndex, false, true, false);

        _doingInitialSelection = false;
    }

    /// <summary>
    /// The cost is checked against the world's shard total, not against the level's own shards. A
    /// successful unlock switches input off, and FinishUnlock turns it back on.
    /// </summary>
    private void AttemptUnlock()
    {
        var button = _buttons[_selectedButtonIndex];

        if (_gm.playerSession.WorldShardsCollected(_worldIndex) < button.level.unlockCost)
        {
            SfxManager.Get().Play("sfxLevelUnlockFail");
            button.DoFailedUnlockEffects();
            shardTotal.DoFailedUnlockEffects();
        }
        else
        {
            SfxManager.Get().Play("sfxLevelUnlockSuccessA");
            button.DoUnlockEffects();
            _gm.input.SetInputMode(GameInputManager.InputMode.None);
            _gm.UnlockLevel(button.level.id);
        }
    }

    /// <summary>
    /// The currently selected button is deselected first, so _selectedButtonIndex must be valid for
    /// the current _buttons. Hover requests are dropped while _hoverSelectionDisabled is set.
    /// </summary>
    private void SelectButton(int index, bool sound, bool scroll, bool hover)
    {
        if (hover && _hoverSelectionDisabled)
        {
            return;
        }

        _buttons[_selectedButtonIndex].SetSelected(false);

        _selectedButtonIndex = index;

        var button = _buttons[_selectedButtonIndex];
        button.SetSelected(true);

        if (sound)
        {
            SfxManager.Get().Play("sfxUIButtonSelect");
        }

        // scroll to keep selected in view (if required)
        if (scroll)
        {
            // Rebuilds the layout now so that the positions below reflect the current rows.
            Canvas.ForceUpdateCanvases();

            var viewportRect = scrollView.viewport;

            // Every y value is put into the scroll view's local space so the values can be
            // compared. Each transformed position is treated as a top edge, and the height is
            // subtracted to get the bottom.
            float viewTop = scrollView.transform.InverseTransformPoint(viewportRect.position).y;
            float viewBottom = viewTop - viewportRect.rect.height;

            var buttonRect = button.GetComponent<RectTransform>();

            float buttonTop = scrollView.transform.InverseTransformPoint(buttonRect.position).y;
            float buttonBottom = buttonTop - buttonRect.rect.height;

            if (buttonTop > viewTop || viewBottom > buttonBottom)
            {
                var contentRect = scrollView.content;

                float contentTop = scrollView.transform.InverseTransformPoint(contentRect.position).y;

                var pos = contentRect.anchoredPosition;
                // contentTop - buttonTop is the button's offset below the top of the content, and
                // it becomes the content's y offset, clamped between 0 and the scrollable range.
                // With content 1000 tall, a viewport 400 tall and a button 700 down, Clamp(700, 0,
                // 600) gives 600.
                pos.y = Mathf.Clamp(contentTop - buttonTop, 0, contentRect.rect.height - viewportRect.rect.height);
                contentRect.anchoredPosition = pos;

                // prevent mouse position from resetting menu selection to hovered button
                _hoverSelectionDisabled = true;
            }
        }
    }


    private void StartSelectedLevel()
    {
        SfxManager.Get().Play("sfxUIButtonSubmit");
        _buttons[_selectedButtonIndex].DoStartLevelEffects();
        _gm.RequestScene(GetSelectedLevel().sceneRef.GetSceneName());
    }

    /// <summary>
    /// Rows with Unselectable status do nothing.
    /// </summary>
    private void OnSubmitOrClick()
    {
        switch (_buttons[_selectedButtonIndex].status)
        {
            case LevelSelectButton.Status.Locked:
                AttemptUnlock();
                break;
            case LevelSelectButton.Status.Accessible:
                StartSelectedLevel();
                break;
        }
    }

    /// <summary>
    /// Restores the Menu input mode that AttemptUnlock switched to None.
    /// </summary>
    public void FinishUnlock()
    {
        // by the time this is called (via post-unlock animation), play-as-normal level is already enabled
        SfxManager.Get().Play("sfxLevelUnlockSuccessB");
        _gm.input.SetInputMode(GameInputManager.InputMode.Menu);
    }

    // UI events

    public void MainMenu()
    {
        SfxManager.Get().Play("sfxUIBack");
        _gm.RequestScene(GameManager.SceneTitleMenu);
    }

    /// <summary>
    /// Acts on the current selection, which a hover has already moved to the clicked row.
    /// </summary>
    public void OnButtonClick()
    {
        if (_doingInitialSelection)
        {
            return;
        }

        OnSubmitOrClick();
    }

    /// <summary>
    /// buttonIndex is the index the row received in its Setup call.
    /// </summary>
    public void OnButtonHover(int buttonIndex)
    {
        if (_doingInitialSelection)
        {
            return;
        }

        SelectButton(buttonIndex, false, false, true);
    }

    // Input events

    public void OnSubmit()
    {
        if (_doingInitialSelection)
        {
            return;
        }

        OnSubmitOrClick();
    }

    /// <summary>
    /// Any pointer movement allows hover to select again.
    /// </summary>
    public void OnPoint(InputValue v)
    {
        _hoverSelectionDisabled = false;
    }

    public void OnCancel()
    {
        MainMenu();
    }

    public void OnNavigate(InputValue v)
    {
        if (_doingInitialSelection)
        {
            return;
        }

        var input = v.Get<Vector2>();

        // A dead zone that ignores small or mostly sideways input.
        if (Math.Abs(input.y) < 0.4f)
        {
            return;
        }

        int index = _selectedButtonIndex;

        // Up wraps from row 0 to the last row, and down wraps through the modulo, so with 4
        // buttons index 3 goes to 0. Unselectable rows are skipped, and if the search comes back
        // to the start nothing changes.
        if (input.y > 0)
        {
            do
            {
                index--;
                if (index < 0) index = _buttons.Count - 1;
            }
            while (!_buttons[index].selectable);
        }
        else
        {
            do
            {
                index = (index + 1) % _buttons.Count;
            } while (!_buttons[index].selectable);
        }

        if (index == _selectedButtonIndex)
        {
            return;
        }

        SelectButton(index, true, true, false);
    }

    /// <summary>
    /// Each event moves the normalized position by one button's share, so 8 buttons give 0.125. The
    /// result is clamped to the range 0 to 1.
    /// </summary>
    public void OnScrollWheel(InputValue v)
    {
        if (_doingInitialSelection)
        {
            return;
        }

        var input = v.Get<Vector2>();

        // Zero for a scroll with no vertical part, which moves nothing.
        float direction = Math.Sign(input.y);

        // "one level at a time" scrolling
        float normalizedScrollSize = 1f / _buttons.Count;
        float pos = direction * normalizedScrollSize;

        scrollView.verticalNormalizedPosition = Mathf.Clamp01(scrollView.verticalNormalizedPosition + pos);
    }

    // UI button events
    public void OnNextPage()
    {
        if (_doingInitialSelection)
        {
            return;
        }

        // This is the same test that decides whether the next button is shown.
        if (!_gm.playerSession.CanAccessWorld(_worldIndex + 1))
        {
            return;
        }

        SfxManager.Get().Play("sfxUIChangePage");
        _worldIndex++;
        // Rebuilds every row for the new world, with the selection starting at row 0.
        SetupWorld(null);
    }

    public void OnPrevPage()
    {
        if (_doingInitialSelection)
        {
            return;
        }

        if (_worldIndex == 0)
        {
            return;
        }

        SfxManager.Get().Play("sfxUIChangePage");
        _worldIndex--;
        SetupWorld(null);
    }

    // Debug events

    public void OnUIDebugKey1()
    {
        // Each debug key saves the session and then reloads this scene, so the screen is rebuilt
        // from the changed progress.
        if (!_gm.debug.enabled)
        {
            return;
        }

        var level = GetSelectedLevel();
        var sceneName = level.sceneRef.GetSceneName();
        var sequenceString = WorldList.Get().GetSequenceString(level.id);

        Debug.Log($"Completing level {sequenceString} ({sceneName}, {level.id})");
        _gm.playerSession.DebugCompleteLevel(level.id);
        _gm.DebugSavePlayerSession();
        _gm.RequestScene(GameManager.SceneLevelSelect);
    }

    public void OnUIDebugKey2()
    {
        if (!_gm.debug.enabled)
        {
            return;
        }

        var level = GetSelectedLevel();
        var sceneName = level.sceneRef.GetSceneName();
        var sequenceString = WorldList.Get().GetSequenceString(level.id);

        Debug.Log($"Un-completing level {sequenceString} ({sceneName}, {level.id})");
        _gm.playerSession.DebugClearLevelHistory(level.id);
        _gm.DebugSavePlayerSession();
        _gm.RequestScene(GameManager.SceneLevelSelect);
    }

    public void OnUIDebugKey3()
    {
        if (!_gm.debug.enabled)
        {
            return;
        }

        var level = GetSelectedLevel();

        // Levels that have no unlock cost are skipped.
        if (level.unlockCost < 1)
        {
            return;
        }

        GameManager.Get().UnlockLevel(level.id);

        _gm.RequestScene(GameManager.SceneLevelSelect);
    }

    public void OnUIDebugKey4()
    {
        if (!_gm.debug.enabled)
        {
            return;
        }

        var level = GetSelectedLevel();
        var sceneName = level.sceneRef.GetSceneName();
        var sequenceString = WorldList.Get().GetSequenceString(level.id);

        Debug.Log($"Collecting shards for level {sequenceString} ({sceneName}, {level.id})");
        _gm.playerSession.DebugCollectShards(level.id);
        _gm.DebugSavePlayerSession();
        _gm.RequestScene(GameManager.SceneLevelSelect);
    }

    public void OnUIDebugKey9()
    {
        if (!_gm.debug.enabled)
        {
            return;
        }

        Debug.Log($"Completing world {_worldIndex + 1}");

        foreach (var level in _worldList.RegularLevels(_worldIndex))
        {
            _gm.playerSession.DebugCompleteLevel(level.id);
        }

        _gm.DebugSavePlayerSession();
        _gm.RequestScene(GameManager.SceneLevelSelect);
    }

    public void OnUIDebugKey0()
    {
        if (!_gm.debug.enabled)
        {
            return;
        }

        Debug.Log($"Un-completing world {_worldIndex + 1}");

        // Clears both regular and unlockable levels, whereas key 9 completes only the regular
        // ones.
        foreach (var level in _worldList.RegularLevels(_worldIndex))
        {
            _gm.playerSession.DebugClearLevelHistory(level.id);
        }

        foreach (var level in _worldList.UnlockableLevels(_worldIndex))
        {
            _gm.playerSession.DebugClearLevelHistory(level.id);
        }

        _gm.DebugSavePlayerSession();
        _gm.RequestScene(GameManager.SceneLevelSelect);
    }
}

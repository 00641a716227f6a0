/*
 * Shows the pause screen with the current level's name and routes its menu buttons to level
 * actions and overlays. While enabled it blurs the screen, hides the gameplay HUD and takes input
 * through the game manager, and disabling undoes all three. Every frame it checks the three
 * overlays registered in Awake: while any is active it disables the menu and makes the canvas
 * transparent.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public class PauseMenu : MonoBehaviour
{
    public MenuOptionController menu;
    public TextMeshProUGUI levelName;

    private GameManager _gm;
    private CanvasGroup _canvas;

    // Add objects to this list to have them hide the pause menu while active
    private readonly List<GameObject> _childOverlays = new List<GameObject>();

    /// <summary>
    /// Awake runs before OnEnable, so _gm is already set when OnEnable subscribes through it.
    /// </summary>
    protected void Awake()
    {
        _gm = GameManager.Get();
        _canvas = GetComponent<CanvasGroup>();

        // Set the level name
        var sequenceStrId = WorldList.Get().GetSequenceString(LevelManager.Get().levelId);
        var levelStrId = LevelManager.Get().levelInfo.Name();
        // Joined with a single space, e.g. a sequence string "1-2" and a level name "Caves" give
        // "1-2 Caves".
        levelName.text = sequenceStrId + " " + levelStrId;
        
        _childOverlays.Add(GameUI.Get().settingsMenu.gameObject);
        _childOverlays.Add(GameUI.Get().controlsOverlay.gameObject);
        _childOverlays.Add(GameUI.Get().quitConfirm.gameObject);
    }

    protected void Update()
    {
        if (IsChildOverlayActive())
        {
            // Disable and hide the menu when a child overlay is open
            menu.disabled = true;
            // Alpha 0 hides the menu but leaves the object active, so this Update keeps running
            // and shows the menu again once the overlay closes.
            _canvas.alpha = 0;
        }
        else
        {
            menu.disabled = false;
            _canvas.alpha = 1;
        }
    }

    protected void OnEnable()
    {
        GameUI.Get().GetScreenBlur().Blur();
        GameplayHUD.Get().HideUI(true);
        _gm.input.Subscribe(this);
    }

    protected void OnDisable()
    {
        GameUI.Get().GetScreenBlur().Unblur();
        GameplayHUD.Get().ShowUI();
        _gm.input.Unsubscribe(this);
    }

    public void Unpause()
    {
        LevelManager.Get().Unpause();
    }

    public void RestartLevel()
    {
        LevelManager.Get().ReloadLevel();
    }

    public void ShowLevelSelect()
    {
        LevelManager.Get().ShowLevelSelect();
    }

    public void ShowSettings()
    {
        GameUI.Get().settingsMenu.gameObject.SetActive(true);
    }

    public void ShowControls()
    {
        GameUI.Get().controlsOverlay.gameObject.SetActive(true);
    }

    public void ShowQuitConfirm()
    {
        GameUI.Get().quitConfirm.gameObject.SetActive(true);
    }

    public void OnCancel()
    {
        // Returns early while an overlay is open, so one cancel press does not also unpause the
        // game.
        if (IsChildOverlayActive()) return;
        
        Unpause();
    }
    
    /// <returns>True when a child overlay object is active</returns>
    private bool IsChildOverlayActive()
    {
        return _childOverlays.Any(child => child.activeSelf);
    }
}

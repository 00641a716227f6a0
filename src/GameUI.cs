/*
 * Singleton holding references to the in-game overlay screens, and giving the canvas size from the
 * RectTransform cached in Awake.
 */
using UnityEngine;

public class GameUI : MonoBehaviourSingleton<GameUI>
{
    public GameObject pauseMenu;
    public LevelComplete levelComplete;
    public AreaComplete areaComplete;
    public LevelFailed levelFailed;
    public LogOverlay logOverlay;
    public SettingsMenuWithConfirm settingsMenu;
    public ControlsOverlay controlsOverlay;
    public GameObject quitConfirm;

    RectTransform _rect;

    void Awake()
    {
        _rect = GetComponent<RectTransform>();
    }

    public Vector2 GetDimensions()
    {
        return _rect.sizeDelta;
    }

    /// <summary>
    /// Looks up the ScreenBlur on this object on every call instead of caching it.
    /// </summary>
    public ScreenBlur GetScreenBlur()
    {
        return GetComponent<ScreenBlur>();
    }
}

/*
 * These tests check the level's pause menu and the menus it opens. The constructor registers, for
 * every load of the level, a settings menu, a controls overlay, a quit confirm and a pause menu
 * whose options call the matching PauseMenu and QuitConfirmMenu methods. The tests pause by input
 * and move through the options with Down and Tap, then check the time scale, the HUD and cursor,
 * the blur, the save history and scene changes.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>The pause menu of a level and the menus it opens.</summary>
public class PauseMenuTests : GameTest
{
    const string Level1 = "01-First Steps", Level1Id = "c3ec8a382c4f4165dbd45acd918ea499";

    /// <summary>
    /// Counts level loads, so a restart shows as a second load.
    /// </summary>
    int _loads;

    /// <summary>
    /// The level's GameUI menus: the pause menu (Resume, Restart, Settings, Controls, Quit) and the overlays it
    /// opens; the quit confirm offers level select, quit game and back.
    /// </summary>
    public PauseMenuTests()
    {
        LevelKit.OnLevelLoad(Level1, new[] { "E.." }, extra: lv =>
        {
            _loads++;
            var ui = lv.ui;
            var settings = LevelKit.New("SettingsMenu", ui.transform);
            // The settings object is inactive before SettingsMenuWithConfirm is added.
            settings.SetActive(false);
            ui.settingsMenu = settings.AddComponent<SettingsMenuWithConfirm>();
            ui.settingsMenu.closeBehavior = SettingsMenuWithConfirm.CloseBehavior.HideSelf;
            ui.controlsOverlay = LevelKit.Overlay<ControlsOverlay>("Controls", ui.transform, c =>
            {
                c.gamepadTable = LevelKit.New("Gamepad", c.transform);
                c.keyboardTable = LevelKit.New("Keyboard", c.transform);
            });
            // The lambdas capture these variables before they are assigned. They read them only
            // when an option is chosen, after both are set.
            PauseMenu pause = null;
            QuitConfirmMenu quit = null;
            ui.quitConfirm = LevelKit.Overlay<QuitConfirmMenu>("QuitConfirm", ui.transform, q => { },
                () => pause.ShowLevelSelect(), () => quit.QuitGame(), () => quit.Back()).gameObject;
            quit = ui.quitConfirm.GetComponent<QuitConfirmMenu>();
            pause = LevelKit.Overlay<PauseMenu>("PauseMenu", ui.transform, p =>
            {
                p.gameObject.AddComponent<CanvasGroup>();
                p.levelName = LevelKit.Ui<TextMeshProUGUI>("LevelName", p.transform);
            }, () => pause.Unpause(), () => pause.RestartLevel(), () => pause.ShowSettings(), () => pause.ShowControls(),
                () => pause.ShowQuitConfirm());
            // The PauseMenu expects its options under the "Menu" child that Overlay creates.
            pause.menu = pause.transform.Find("Menu").GetComponent<MenuOptionController>();
            ui.pauseMenu = pause.gameObject;
        });
    }

    /// <summary>The alpha of the HUD's first shard icon.</summary>
    static float HudAlpha => LevelKit.Current.hud.playerInfo.shards.transform.GetChild(0).GetComponent<CanvasRenderer>().GetAlpha();

    static LevelManager.State State => LevelManager.Get().state;

    static void Tap(string action)
    {
        InputTest.Tap(action);
        // Four frames after each tap let the action take effect before the asserts.
        Engine.Run(4);
    }

    /// <summary>
    /// Plays a moment first (GameInputManager takes navigation only 0.3 s after the last accepted one, counted from
    /// the clock's start), then pauses by input.
    /// </summary>
    static void Pause()
    {
        Engine.Run(20);
        Tap("Pause");
        Assert.Equal(LevelManager.State.Paused, State);
        Assert.True(GameUI.Get().pauseMenu.activeSelf);
        // Ten more frames pass after pausing before any navigation begins.
        Engine.Run(10);
    }

    /// <summary>Moves the pause menu's focus down n options.</summary>
    static void Down(int n)
    {
        for (int i = 0; i < n; i++)
        {
            // Each step holds down for 2 frames and releases for 2, so every step counts as a new
            // navigation.
            InputTest.SetValue("Navigate", new Vector2(0, -1));
            Engine.Run(2);
            InputTest.SetValue("Navigate", Vector2.zero);
            Engine.Run(2);
        }
    }

    JToken History() => JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "savedata0")))["historyByLevel"][Level1Id];

    [Fact]
    public void PauseStopsTimeAndResumeBringsItBack()
    {
        LevelKit.PlayFromTitle(Level1);
        Assert.Equal("cursor-gameplay", Cursor.texture?.name);
        Pause();
        // A pause stops time, hides the HUD shard icon and swaps in the menu cursor.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(0f, HudAlpha);
        Assert.Equal("cursor-menu", Cursor.texture?.name);

        Tap("Submit");   // Resume
        Assert.Equal(LevelManager.State.Gameplay, State);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(GameUI.Get().pauseMenu.activeSelf);
        Assert.Equal(1f, HudAlpha);

        // Paused again while the resume's unblur still fades: the blur shows to its end.
        var blur = GameUI.Get().GetScreenBlur();
        (blur.blurAmount, blur.blurDuration) = (1f, 1f);
        // Pause, resume, then pause again while the one-second unblur is still running.
        Pause();
        Tap("Submit");
        Pause();
        Engine.Run(100);
        blur.globalVolume.profile.TryGet<SCPE.Blur>(out var effect);
        // After 100 frames the blur must stand overridden at its full 1.
        Assert.True(effect.amount.overrideState);
        Assert.Equal(1f, effect.amount.value);
        AssertNoErrors();
    }

    [Fact]
    public void RestartRecordsRestartAndReloadsTheLevel()
    {
        LevelKit.PlayFromTitle(Level1);
        Pause();
        // One step down is Restart, the second option.
        Down(1);
        Tap("Submit");   // Restart
        // The restart is counted before the level reloads.
        Assert.Equal(1, (int)History()["totalRestarts"]);
        // The reload must reach Gameplay within 600 frames, and the start count rises to 2.
        Assert.True(Engine.RunUntil(() => _loads == 2 && LevelManager.TryGet(false) is { state: LevelManager.State.Gameplay }, 600));
        Assert.Equal(2, (int)History()["totalStarts"]);
        Assert.Equal(1f, Time.timeScale);
        Pause();
        // Cancel closes the pause menu like Resume does.
        Tap("Cancel");
        Assert.Equal(LevelManager.State.Gameplay, State);
        AssertNoErrors();
    }

    [Fact]
    public void QuitToLevelSelectRecordsQuit()
    {
        LevelKit.PlayFromTitle(Level1);
        Pause();
        // Four steps down is Quit, the fifth option.
        Down(4);
        Tap("Submit");   // Quit -> confirm
        Assert.True(GameUI.Get().quitConfirm.activeSelf);
        // The pause menu stays active but is hidden by its CanvasGroup alpha.
        Assert.Equal(0f, GameUI.Get().pauseMenu.GetComponent<CanvasGroup>().alpha);
        // The first option of the quit confirm goes to level select, and the quit is counted
        // without a quit request to the engine.
        Tap("Submit");   // level select
        RunUntilScene("LevelSelectMenu");
        Assert.Equal(1, (int)History()["totalQuits"]);
        Assert.False(Engine.QuitRequested);
        AssertNoErrors();
    }

    [Fact]
    public void QuitGameInADemoShowsTheStorePrompt()
    {
        // A demo build config sends quitting to the demo prompt scene instead.
        UseBuildConfig("{\"demo\": true}");
        LevelKit.PlayFromTitle(Level1);
        Pause();
        Down(4);
        Tap("Submit");   // Quit -> confirm
        // One step down in the quit confirm is "quit game".
        Down(1);
        Tap("Submit");   // quit game
        RunUntilScene("DemoQuitCTA");
        AssertNoErrors();
    }
}

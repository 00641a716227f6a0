/*
 * Builds the title menu and the scenes it leads to from code as they load, then drives them with
 * menu input to check where each option goes. This covers Play, Settings, Credits and Quit, a demo
 * build's store option and quit prompt, the credits and end menu after the last level, and the
 * version text and link buttons. Scene builders are registered with OnSceneLoad before StartGame.
 * The menus take input only after their fade, so every choice first waits for Menu input mode.
 * Private fields are filled by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class TitleMenuTests : GameTest
{
    TitleMenu _title;
    MenuManager _menu;
    TextMeshProUGUI _version;

    /// <summary>
    /// Walks from the object's type up through its base types, so private fields declared on a base
    /// class are found too. The first match wins, and a name found nowhere throws
    /// MissingFieldException.
    /// </summary>
    static void Set(object o, string field, object value)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null) { f.SetValue(o, value); return; }
        }
        throw new MissingFieldException(field);
    }

    /// <summary>
    /// Only the name is set; the music checks compare clips by reference.
    /// </summary>
    static AudioClip Clip(string name) => new AudioClip { name = name };

    static UnityEvent Event(UnityAction call)
    {
        var e = new UnityEvent();
        e.AddListener(call);
        return e;
    }

    // A scene's root starts inactive so that Awake sees the fields set, as in a loaded scene.
    static GameObject Root(string name)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        return root;
    }

    static TextMeshProUGUI Text(Transform parent) => Make<TextMeshProUGUI>("Text", parent);

    static RectTransform Rect(Transform parent, float y, float height)
    {
        var rect = new GameObject("Rect").AddComponent<RectTransform>();
        rect.SetParent(parent, false);
        rect.sizeDelta = new Vector2(100, height);
        rect.anchoredPosition = new Vector2(0, y);
        return rect;
    }

    // A MenuOption as the menus hold it: the button's click wired to OnButtonClick, the callback to the menu.
    static MenuOption Option(MenuOptionController controller, UnityAction onClick)
    {
        var option = Make<MenuOption>("Option", controller.transform);
        option.label = Text(option.transform);
        option.clickCallback = Event(onClick);
        option.GetComponent<Button>().onClick.AddListener(option.OnButtonClick);
        return option;
    }

    static MenuOptionController Options(GameObject root) => Make<MenuOptionController>("Options", root.transform);

    // Title: Play, [Store page (demo only)], Settings, Credits, Quit.
    void BuildTitle(bool storeOption = false) => OnSceneLoad("TitleMenu", () =>
    {
        var root = Root("Title");
        _menu = root.AddComponent<MenuManager>();
        _menu.bgMusic = Clip("musicSSOrbit");
        _title = root.AddComponent<TitleMenu>();
        // versionText is private, so it is set through Set; the text is also kept to read the
        // shown version.
        Set(_title, "versionText", _version = Text(root.transform));
        var options = Options(root);
        // The order of these options defines the Choose indices: Play is 0, the store option is 1
        // when present, then Settings, Credits and Quit.
        Option(options, _title.OnPlay);
        if (storeOption)
        {
            ShowInDemoMode store = null;
            // The lambda reads store only when the option is clicked, by which time the variable
            // holds the added component.
            store = Option(options, () => store.OpenStorePage()).gameObject.AddComponent<ShowInDemoMode>();
        }
        Option(options, _title.ShowSettings);
        Option(options, _title.OnCreditsClick);
        Option(options, _title.QuitGame);
        root.SetActive(true);
    });

    void BuildTitleCredits(float scrollTime) => OnSceneLoad("TitleCreditsMenu", () =>
    {
        var root = Root("Credits");
        var credits = root.AddComponent<TitleCreditsMenu>();
        // The roll reports to OnCreditsDone when it finishes.
        Set(credits, "creditsRoll", Roll(root, scrollTime, credits.OnCreditsDone));
        root.SetActive(true);
    });

    static CreditsRoll Roll(GameObject root, float scrollTime, UnityAction onDone)
    {
        var roll = Make<CreditsRoll>("Roll", root.transform);
        // The canvas spans 100 units at y 0; the main and follower texts start at -200 and -500,
        // below it.
        var canvas = Rect(root.transform, 0, 100);
        Set(roll, "canvas", canvas);
        Set(roll, "bg", Rect(canvas, 0, 100));
        Set(roll, "mainText", Rect(canvas, -200, 100));
        Set(roll, "followerText", Rect(canvas, -500, 100));
        // The number of seconds the roll takes, which the linger test relies on.
        Set(roll, "scrollTime", scrollTime);
        Set(roll, "onDone", Event(onDone));
        return roll;
    }

    static void WaitForMenuInput() =>
        Assert.True(Engine.RunUntil(() => GameManager.Get().input.inputMode == GameInputManager.InputMode.Menu, 200));

    // Once the menu takes input: moves the focus down (negative: up) that many times, then submits.
    static void Choose(int steps)
    {
        // Waiting for Menu mode plus 10 frames keeps the first press from being lost.
        WaitForMenuInput();
        Engine.Run(10);
        for (int i = 0; i < Math.Abs(steps); i++)
        {
            // A negative y moves the focus down, so a positive count steps down. Each step sets
            // and clears the value on separate frames, making one press per step.
            InputTest.SetValue("Navigate", new Vector2(0, -Math.Sign(steps)));
            Engine.Step();
            InputTest.SetValue("Navigate", Vector2.zero);
            Engine.Step();
        }
        InputTest.Tap("Submit");
        Engine.Run(3);
    }

    void StartAtTitle(bool storeOption = false)
    {
        // A recorded privacy answer makes startup go to the title instead of the prompt.
        AnsweredPrivacyPrompt(false);
        BuildTitle(storeOption);
        StartGame("TitleMenu");
    }

    [Fact]
    public void PlayStartsTheFirstLevelUntilItIsCompletedThenOpensLevelSelect()
    {
        StartAtTitle();
        // Option 0 is Play, which loads the first level while no level has been completed.
        Choose(0);
        RunUntilScene("01-First Steps");

        Engine.Run(60);
        GameManager.Get().RequestScene("TitleMenu");
        RunUntilScene("TitleMenu");
        // With the first level marked complete, Play opens level select instead.
        GameManager.Get().playerSession.DebugCompleteLevel(WorldList.Get().worlds[0].levels[0].id);
        Choose(0);
        RunUntilScene("LevelSelectMenu");
        AssertNoErrors();
    }

    [Fact]
    public void SettingsOpensTheSettingsMenu()
    {
        StartAtTitle();
        // Index 1 is Settings when the store option is absent.
        Choose(1);
        RunUntilScene("SettingsMenu");
        AssertNoErrors();
    }

    [Theory]
    [InlineData("Submit")]
    [InlineData("Cancel")]
    public void CreditsOpenFromTheTitleAndReturnOnInput(string action)
    {
        // A 90 s roll cannot end by itself here, so the return to the title must come from the
        // input.
        BuildTitleCredits(90);
        StartAtTitle();
        // Index 2 is Credits.
        Choose(2);
        RunUntilScene("TitleCreditsMenu");
        WaitForMenuInput();
        InputTest.Tap(action);
        RunUntilScene("TitleMenu");
        AssertNoErrors();
    }

    [Fact]
    public void CreditsReturnToTheTitleAfterTheRollAndLingerTime()
    {
        BuildTitleCredits(2);
        StartAtTitle();
        Choose(2);
        RunUntilScene("TitleCreditsMenu");
        float start = Time.time;
        RunUntilScene("TitleMenu", 1000);
        // 2 s of scrolling plus 5 s of lingering, with up to 3 s of slack for frame stepping.
        Assert.InRange(Time.time - start, 2 + 5, 2 + 5 + 3);
        AssertNoErrors();
    }

    [Fact]
    public void QuitQuitsTheGame()
    {
        StartAtTitle();
        // Moving up from Play wraps to the last option, Quit.
        Choose(-1);
        Assert.True(Engine.QuitRequested);
        AssertNoErrors();
    }

    [Fact]
    public void DemoQuitShowsTheStorePromptWhichOpensTheStoreOrQuits()
    {
        UseBuildConfig("{\"demo\": true}");
        OnSceneLoad("DemoQuitCTA", () =>
        {
            var root = Root("DemoQuitCTA");
            root.AddComponent<MenuManager>();
            var demoQuit = root.AddComponent<DemoQuit>();
            var options = Options(root);
            Option(options, demoQuit.OpenStorePage);
            Option(options, demoQuit.Quit);
            root.SetActive(true);
        });
        StartAtTitle();
        Choose(-1);
        RunUntilScene("DemoQuitCTA");
        // In a demo build, Quit opens the store prompt instead of quitting.
        Assert.False(Engine.QuitRequested);
        // Option 0 of the prompt opens the store page and logs it; option 1 quits.
        Choose(0);
        Assert.Contains("[Log] OpenURL: steam://store/2073530", Engine.Log);
        Choose(1);
        Assert.True(Engine.QuitRequested);
        AssertNoErrors();
    }

    [Fact]
    public void TitleShowsTheBuildVersionAndItsLinksOpenTheirUrls()
    {
        UseBuildConfig("{\"version\": \"1.4.2\"}");
        StartAtTitle();
        Assert.Equal("1.4.2", _version.text);
        _title.OpenTwitter();
        _title.OpenDiscord();
        _title.OpenWebsite();
        // Each link logs one https OpenURL line, so the three calls give three lines.
        Assert.Equal(3, Engine.Log.Count(l => l.StartsWith("[Log] OpenURL: https://")));
        AssertNoErrors();
    }

    [Fact]
    public void MenuPlaysItsMusicOnFadeInAndTakesMenuInputWhenTheFadeCompletes()
    {
        StartAtTitle();
        var music = MusicManager.Get().sourceSolo;
        Assert.True(Engine.RunUntil(() => music.isPlaying, 10));
        Assert.Same(_menu.bgMusic, music.clip);
        // Right after startup the menu takes no input; it switches to Menu mode when the fade
        // completes.
        Assert.Equal(GameInputManager.InputMode.None, GameManager.Get().input.inputMode);
        WaitForMenuInput();
        AssertNoErrors();
    }

    [Fact]
    public void CreditsAfterTheLastLevelRollThenEndMenuShowsStatsAndReturnsToTitle()
    {
        AudioClip creditsMusic = Clip("musicVOYTheLastPlanet");
        OnSceneLoad("CreditsMenu", () =>
        {
            var root = Root("Credits");
            var credits = root.AddComponent<CreditsMenu>();
            credits.creditsMusic = creditsMusic;
            // The logo feedback's completion is wired to OnFeedbackComplete, and a 2 s roll
            // reports to OnCreditsDone.
            credits.creditsFeedback = Make<MMF_Player>("Logo", root.transform);
            credits.creditsFeedback.Events.OnComplete.AddListener(credits.OnFeedbackComplete);
            credits.creditsRoll = Roll(root, 2, credits.OnCreditsDone);
            root.SetActive(true);
        });
        TextMeshProUGUI[] texts = null;
        OnSceneLoad("EndMenu", () =>
        {
            var root = Root("End");
            root.AddComponent<MenuManager>();
            var end = root.AddComponent<EndMenu>();
            // Nine texts in the same order as names, filled through Set because the fields are
            // private.
            texts = new TextMeshProUGUI[9];
            var names = new[] { "standardLevelsComplete", "standardLevelsTotal", "bonusLevelsComplete", "bonusLevelsTotal",
                "shardsCollected", "shardsTotal", "teleportCount", "playtimeTotal", "message" };
            for (int i = 0; i < names.Length; i++) Set(end, names[i], texts[i] = Text(root.transform));
            Set(end, "bg", Make<Image>("Bg", root.transform));
            root.SetActive(true);
        });
        StartAtTitle();
        var session = GameManager.Get().playerSession;
        var id = WorldList.Get().worlds[0].levels[0].id;
        // The level starts at time 1000 and completes at 1000 + 3725, giving 3725 s of playtime.
        session.StartLevel(id, 1000);
        // One shard is collected, and the 7 passed here is what the end menu shows as the teleport
        // count.
        session.RecordLevelCompletion(id, 1000, 1000 + 3725, new() { "shard-1-1-a" }, new(), 0, 0, 7, 0, 0);

        WaitForMenuInput();
        GameManager.Get().RequestScene("CreditsMenu");
        RunUntilScene("CreditsMenu");
        Assert.True(Engine.RunUntil(() => MusicManager.Get().sourceSolo.clip == creditsMusic, 200));
        RunUntilScene("EndMenu", 1000);
        // From the values above: 1 of 12 standard levels, 0 of 4 bonus levels, 1 of 24 shards, 7
        // teleports, and 3725 s = 1 h 2 min 5 s, shown as 01:02:05.
        Assert.Equal(new[] { "1", "/12", "0", "/4", "1", "/24", "7", "01:02:05" }, texts.Take(8).Select(t => t.text));
        Assert.StartsWith("Nice job!", texts[8].text);
        WaitForMenuInput();
        InputTest.Tap("Submit");
        RunUntilScene("TitleMenu");
        AssertNoErrors();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void StoreOptionShowsOnlyInADemoBuild(bool demo)
    {
        // bool.ToString gives "True" or "False", so it is lowercased to make valid JSON.
        UseBuildConfig($"{{\"demo\": {demo.ToString().ToLower()}}}");
        StartAtTitle(storeOption: true);
        // Index 1 is the store option only in a demo build; elsewhere that option is hidden and
        // index 1 reaches Settings.
        Choose(1);
        if (demo) Assert.Contains("[Log] OpenURL: steam://store/2073530", Engine.Log);
        else RunUntilScene("SettingsMenu");
        AssertNoErrors();
    }

    [Fact]
    public void LevelDemoPromptHidesItselfOutsideADemoBuild()
    {
        LevelMimicDemoPrompt prompt = null;
        OnSceneLoad("01-First Steps", () =>
        {
            prompt = Make<LevelMimicDemoPrompt>("DemoPrompt");
            prompt.callToAction = new GameObject("CallToAction");
            prompt.callToAction.SetActive(false);
        });
        StartAtTitle();
        Choose(0);
        RunUntilScene("01-First Steps");
        Engine.Run(60);
        // Outside a demo build the prompt deactivates its own object, and its call to action stays
        // hidden.
        Assert.False(prompt.gameObject.activeSelf);
        Assert.False(prompt.callToAction.activeSelf);
        AssertNoErrors();
    }

    [Fact]
    public void DemoBuildKeepsTheFirstAreaAndTheSecondAreasFirstLevel()
    {
        // Runs every level's scene asset path through the demo filter and turns the kept paths
        // into scene names.
        var kept = WorldList.Get().worlds.SelectMany(w => w.levels).Select(l => l.sceneRef.assetPath)
            .Where(DemoBuild.FilterDemoScenePaths).Select(SceneRef.SceneAssetPathToName);
        // The first four levels and "01-Keys" are kept, in world list order.
        Assert.Equal(new[] { "01-First Steps", "02-Two Sides", "03-Push Ahead", "04-Hidden Vault", "01-Keys" }, kept);
        // Scenes that are not levels, such as the title, also pass the filter.
        Assert.True(DemoBuild.FilterDemoScenePaths("Assets/Scenes/TitleMenu.unity"));
    }
}

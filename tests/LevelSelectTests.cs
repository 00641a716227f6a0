/*
 * These tests open the level select menu from the title with a given save progress and drive it by
 * input. They cover starting a level, refusing a locked one, unlocking by hover and click, paging
 * between worlds, and the debug save key. The menu scene is built from JSON written into
 * OverlayDir, which Resources.Load and the "$res" references resolve by file name. Each
 * LevelSelectMenu scene load instantiates it anew and counts the load. OpenLevelSelect has to run
 * before any step, since it applies the progress and waits until the menu takes input.
 */
using System.IO;
using System.Linq;
using MoreMountains.Feedbacks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The level select menu, opened from the title through GameManager.</summary>
public class LevelSelectTests : GameTest
{
    // The LevelSelectMenu scene's objects and the row prefab it instantiates; "Heading" is a bare image prefab,
    // used for the unlockable heading and the shard icons.
    const string Scene = @"{""components"": [{""type"": ""MenuManager""}, {""type"": ""LevelSelectMenu"", ""fields"": {
        ""levelRowPrefab"": {""$res"": ""Row""}, ""levelRowContainer"": {""$ref"": ""Scroll/Rows""}, ""worldTitle"": {""$ref"": ""Title""},
        ""nextButton"": {""$ref"": ""Next""}, ""prevButton"": {""$ref"": ""Prev""}, ""scrollView"": {""$ref"": ""Scroll""},
        ""scrollHandle"": {""$ref"": ""Handle""}, ""nextButtonAttentionIcon"": {""$ref"": ""Next/New""},
        ""unlockableHeadingPrefab"": {""$res"": ""Heading""}, ""shardTotal"": {""$ref"": ""Total""}}}],
      ""children"": [{""name"": ""Title"", ""components"": [{""type"": ""TextMeshProUGUI""}]},
        {""name"": ""Next"", ""components"": [{""type"": ""Image""}, {""type"": ""MenuButton""}], ""children"": [
          {""name"": ""Label"", ""components"": [{""type"": ""TextMeshProUGUI""}]}, {""name"": ""New"", ""components"": [{""type"": ""Image""}]}]},
        {""name"": ""Prev"", ""components"": [{""type"": ""Image""}, {""type"": ""MenuButton""}], ""children"": [
          {""name"": ""Label"", ""components"": [{""type"": ""TextMeshProUGUI""}]}]},
        {""name"": ""Scroll"", ""components"": [{""type"": ""RectTransform""}, {""type"": ""ScrollRect"", ""fields"": {
          ""m_Content"": {""$ref"": ""Scroll/Rows"", ""type"": ""RectTransform""}, ""m_Viewport"": {""$ref"": ""Scroll"", ""type"": ""RectTransform""}}}],
          ""children"": [{""name"": ""Rows"", ""components"": [{""type"": ""RectTransform""}, {""type"": ""VerticalLayoutGroup""}]}]},
        {""name"": ""Handle"", ""components"": [{""type"": ""Image""}]},
        {""name"": ""Total"", ""components"": [{""type"": ""MMF_Player""}, {""type"": ""LevelShardTotal"", ""fields"": {
          ""text"": {""$ref"": ""Total/Text""}, ""shardIcon"": {""$ref"": ""Total/Icon""}, ""failedUnlockFeedback"": {""$ref"": ""Total""}}}],
          ""children"": [{""name"": ""Text"", ""components"": [{""type"": ""TextMeshProUGUI""}]}, {""name"": ""Icon"", ""components"": [{""type"": ""Image""}]}]}]}";

    /// <summary>
    /// A row prefab: the button's click calls the row's own OnClick. The Unlock player waits 0.5 s
    /// and then calls OnUnlockFeedbackComplete. The failed-unlock feedback reuses the Click player.
    /// </summary>
    const string Row = @"{""components"": [{""type"": ""Image""}, {""type"": ""EventTrigger""}, {""type"": ""LevelSelectButton"", ""fields"": {
        ""levelNumberLabel"": {""$ref"": ""Number""}, ""nameLabel"": {""$ref"": ""Name""}, ""lockIcon"": {""$ref"": ""Lock""},
        ""completionIcon"": {""$ref"": ""Done""}, ""attentionIcon"": {""$ref"": ""New""}, ""shardLayout"": {""$ref"": ""Shards""},
        ""clickFeedback"": {""$ref"": ""Click""}, ""unlockFeedback"": {""$ref"": ""Unlock""}, ""failedUnlockFeedback"": {""$ref"": ""Click""}}},
        {""type"": ""Button"", ""fields"": {""m_OnClick"": {""m_PersistentCalls"": [{""target"": {""$ref"": """", ""type"": ""LevelSelectButton""}, ""method"": ""OnClick""}]}}}],
      ""children"": [{""name"": ""Number"", ""components"": [{""type"": ""TextMeshProUGUI""}]}, {""name"": ""Name"", ""components"": [{""type"": ""TextMeshProUGUI""}]},
        {""name"": ""Lock"", ""components"": [{""type"": ""Image""}]}, {""name"": ""Done"", ""components"": [{""type"": ""Image""}]},
        {""name"": ""New"", ""components"": [{""type"": ""Image""}]}, {""name"": ""Click"", ""components"": [{""type"": ""MMF_Player""}]},
        {""name"": ""Shards"", ""components"": [{""type"": ""ShardDisplay"", ""fields"": {""collectedPrefab"": {""$res"": ""Heading""}, ""uncollectedPrefab"": {""$res"": ""Heading""}}}]},
        {""name"": ""Unlock"", ""components"": [{""type"": ""MMF_Player"", ""fields"": {
          ""FeedbacksList"": [{""$type"": ""MMF_Pause"", ""PauseDuration"": 0.5}], ""Events"": {""OnComplete"": {""m_PersistentCalls"": [
          {""target"": {""$ref"": """", ""type"": ""LevelSelectButton""}, ""method"": ""OnUnlockFeedbackComplete""}]}}}}]}]}";

    /// <summary>
    /// These hold the menu from the latest scene load and the number of loads so far.
    /// </summary>
    LevelSelectMenu _menu;
    int _loads;

    public LevelSelectTests()
    {
        // The file names match the names used by Resources.Load and the "$res" references.
        File.WriteAllText(Path.Combine(OverlayDir, "LevelSelectScene.json"), Scene);
        File.WriteAllText(Path.Combine(OverlayDir, "Row.json"), Row);
        File.WriteAllText(Path.Combine(OverlayDir, "Heading.json"), @"{""components"": [{""type"": ""Image""}]}");
        AnsweredPrivacyPrompt(false);
        OnSceneLoad("LevelSelectMenu", () =>
        {
            _menu = Object.Instantiate(Resources.Load<GameObject>("LevelSelectScene")).GetComponent<LevelSelectMenu>();
            _loads++;
        });
    }

    static GameManager Gm => GameManager.Get();
    /// <summary>
    /// This is the id of a level, by world index and level index in the world list.
    /// </summary>
    static string Id(int world, int level) => WorldList.Get().worlds[world].levels[level].id;
    string Title => _menu.worldTitle.text;
    /// <summary>
    /// The save is parsed again on every read, so it reflects the latest write.
    /// </summary>
    JObject Save => JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "savedata0")));

    /// <summary>Title, then level select once the player has the given progress; runs until the menu takes input.</summary>
    void OpenLevelSelect(System.Action<PlayerSession> progress = null)
    {
        StartGame("TitleMenu");
        // A non-null SceneFps marks the end of the title's fade-in; requesting a scene before then
        // is avoided.
        Assert.True(Engine.RunUntil(() => Gm.SceneFps() != null, 300)); // the title's fade-in is over
        // Progress goes into the session before the request, so the menu is built from it.
        progress?.Invoke(Gm.playerSession);
        Gm.RequestScene("LevelSelectMenu");
        RunUntilScene("LevelSelectMenu");
        // After the menu takes input, 10 more frames pass before any navigation.
        Assert.True(Engine.RunUntil(() => Gm.input.inputMode == GameInputManager.InputMode.Menu, 300));
        Engine.Run(10);
    }

    static void Navigate(float y)
    {
        // The value is held for exactly one step, so the menu moves one row.
        InputTest.SetValue("Navigate", new Vector2(0, y));
        Engine.Step();
        InputTest.SetValue("Navigate", Vector2.zero);
        Engine.Run(2);
    }

    string Page(string action)
    {
        InputTest.Tap(action);
        Engine.Run(3);
        return Title;
    }

    [Fact]
    public void SubmitStartsTheSelectedPlayableLevel()
    {
        // With level 1.1 completed, focus starts on it, and one step down selects 1.2.
        OpenLevelSelect(s => s.DebugCompleteLevel(Id(0, 0)));
        Navigate(-1); // 1.1 (most recent) -> 1.2
        InputTest.Tap("Submit");
        RunUntilScene("02-Two Sides");
        AssertNoErrors();
    }

    [Fact]
    public void LockedLevelStaysPutThenCancelReturnsToTitle()
    {
        OpenLevelSelect();
        Navigate(-1); // skips the unselectable 1.2 and 1.3, onto the locked 1.4
        bool refused = false;
        // The shard total's feedback, which the scene JSON also wires as its failedUnlockFeedback,
        // plays when the unlock is refused.
        _menu.shardTotal.GetComponent<MMF_Player>().Events.OnPlay.AddListener(() => refused = true);
        InputTest.Tap("Submit");
        Engine.Run(60);
        Assert.True(refused);
        Assert.Equal("LevelSelectMenu", SceneManager.GetActiveScene().name);
        // A refused unlock saves nothing.
        Assert.Empty(Gm.playerSession.unlockedLevels);
        InputTest.Tap("Cancel");
        RunUntilScene("TitleMenu");
        AssertNoErrors();
    }

    [Fact]
    public void HoverAndClickUnlocksWithEnoughShards()
    {
        // The shards of the first two levels are enough to unlock the one locked row, level index
        // 3.
        OpenLevelSelect(s => { s.DebugCollectShards(Id(0, 0)); s.DebugCollectShards(Id(0, 1)); });
        var locked = _menu.GetComponentsInChildren<LevelSelectButton>().Single(r => r.status == LevelSelectButton.Status.Locked);
        // The EventSystem's part: the pointer enters the row, then clicks its Button.
        locked.GetComponent<UnityEngine.EventSystems.EventTrigger>().triggers[0].callback.Invoke(null);
        Engine.Step();
        locked.GetComponent<Button>().onClick.Invoke();
        Engine.Run(5);
        // The unlock is saved at once, while input stays None during the unlock feedback and
        // returns to Menu after 30 more frames.
        Assert.Equal(new[] { Id(0, 3) }, Save["unlockedLevels"].ToObject<string[]>());
        Assert.Equal(GameInputManager.InputMode.None, Gm.input.inputMode);
        Engine.Run(30);
        Assert.Equal(GameInputManager.InputMode.Menu, Gm.input.inputMode);
        AssertNoErrors();
    }

    [Fact]
    public void PagesBetweenAccessibleWorlds()
    {
        // With the first three levels of world 0 completed, the second world opens but the third
        // does not.
        OpenLevelSelect(s => { for (int i = 0; i < 3; i++) s.DebugCompleteLevel(Id(0, i)); });
        Assert.Equal("Outpost", Title);
        Assert.Equal("Excavation", Page("NextPage"));
        Assert.Equal("Excavation", Page("NextPage")); // the third world needs the second completed
        Assert.Equal("Outpost", Page("PrevPage"));
        AssertNoErrors();
    }

    [Fact]
    public void DebugKeySavesTheSessionAndReloadsTheMenu()
    {
        // The debug key works only with enableDebug in the build config.
        UseBuildConfig(@"{""enableDebug"": true}");
        OpenLevelSelect();
        InputTest.Tap("UIDebugKey1");
        // A second menu load shows the reload. The saved history of level 1.1 must then hold a
        // firstCompletion value.
        Assert.True(Engine.RunUntil(() => _loads == 2, 300));
        Assert.NotNull(Save["historyByLevel"][Id(0, 0)]["firstCompletion"]?.Value<long?>());
        AssertNoErrors();
    }
}

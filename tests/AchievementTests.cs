/*
 * Plays level 1 from the title menu and checks what the game reports when the level ends. Each
 * test first sets the build config, plus the SteamAPI init switch or the telemetry opt-in where
 * needed, and writes any save data. It then registers the level layout, enters the level and holds
 * a rightward input until the level manager reaches Completed. Finally it reads the recorded Steam
 * calls, the analytics events or the level state. Every test ends with AssertNoErrors, so a logged
 * error fails it even when the other checks pass.
 */
using System.IO;
using Steamworks;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Steam achievements and the level-finish event when a level ends; the demo's store prompt.</summary>
public class AchievementTests : GameTest
{
    /// <summary>
    /// Level1 is the scene name, and Level1Id is the key under which playerSession records that
    /// level's completion.
    /// </summary>
    const string Level1 = "01-First Steps", Level1Id = "c3ec8a382c4f4165dbd45acd918ea499";

    // Levels 2 and 3 of area 1 already completed: finishing level 1 completes the area's regular levels.
    void SaveWithRestOfAreaCompleted(string dir)
    {
        // A fresh data folder may not have this path yet, and CreateDirectory does nothing if it
        // exists.
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "savedata0"), "{'version': 'SaveDataV0', 'levelHistory': {" +
            "'4e1048db76f54611e77b8bd0db0bac20': {'firstCompletion': 5, 'shardsCollected': []}, '5fb0b3073357206ea41185e38118fbc5': {'firstCompletion': 5, 'shardsCollected': []}}}");
    }

    static void CompleteLevel1()
    {
        // The layout is registered before PlayFromTitle so that it is in place when the scene
        // loads.
        LevelKit.OnLevelLoad(Level1, new[] { "E.X" });
        LevelKit.PlayFromTitle(Level1);
        LevelKit.Hold(Vector3.right);
        // The test allows 200 frames to reach Completed, and Assert.True fails it on timeout.
        Assert.True(Engine.RunUntil(() => LevelManager.Get().state == LevelManager.State.Completed, 200));
    }

    [Fact]
    public void CompletingTheAreaSetsItsAchievementOnSteam()
    {
        // Steam init is allowed so that the app id in the build config decides the outcome.
        SteamAPI.AllowInitForTests = true;
        UseBuildConfig("{\"steamAppId\": 480}");
        // With an app id, the save is placed in a folder named after the Steam user id.
        // WithoutAnAppIdNothingIsSet writes it at the data folder's root instead.
        SaveWithRestOfAreaCompleted(Path.Combine(DataDir, "steam", SteamUser.StandInSteamID.ToString()));
        CompleteLevel1();

        // Only area 1 becomes complete, so only its achievement is set. The stats are stored
        // exactly once.
        Assert.Contains("AREA_COMPLETE_1", SteamUserStats.AchievementsSet);
        Assert.DoesNotContain("AREA_COMPLETE_2", SteamUserStats.AchievementsSet);
        Assert.Equal(1, SteamUserStats.StoreStatsCount);
        AssertNoErrors();
    }

    [Fact]
    public void WithoutAnAppIdNothingIsSet()
    {
        // Init is allowed here too, so the missing steamAppId is the only reason nothing reaches
        // SteamUserStats.
        SteamAPI.AllowInitForTests = true;
        SaveWithRestOfAreaCompleted(DataDir);
        CompleteLevel1();

        // The completion is still saved in the session. Only the Steam side is skipped.
        Assert.True(GameManager.Get().playerSession.LevelCompleted(Level1Id));
        Assert.Empty(SteamUserStats.AchievementsSet);
        Assert.Equal(0, SteamUserStats.StoreStatsCount);
        AssertNoErrors();
    }

    [Fact]
    public void LevelFinishEventIsRecorded()
    {
        // Analytics needs both the build flag and the player's opt-in, and both are set before the
        // title loads.
        UseBuildConfig("{\"version\": \"v1\", \"enableAnalytics\": true}");
        // As LevelKit.PlayFromTitle, with telemetry opted in.
        Telemetry.SetOptInPref(true);
        LevelKit.OnLevelLoad(Level1, new[] { "E.X" });
        Program.LoadEntryScene();
        RunUntilScene("TitleMenu");
        bool shown = false;
        // The handler is attached before running, so the fade-in is caught. The level is requested
        // only once the title has shown, within 100 frames.
        GameManager.Get().onFadeInComplete += () => shown = true;
        Assert.True(Engine.RunUntil(() => shown, 100));
        GameManager.Get().RequestScene(Level1);
        // TryGet(false) may give null while the scene loads, and the pattern matches only a
        // manager in Gameplay.
        Assert.True(Engine.RunUntil(() => LevelManager.TryGet(false) is { state: LevelManager.State.Gameplay }, 600));
        LevelKit.Hold(Vector3.right);
        Assert.True(Engine.RunUntil(() => LevelManager.Get().state == LevelManager.State.Completed, 200));

        // Assert.Single fails if levelFinish was recorded zero times or more than once. The fields
        // describe a first completed attempt with no shards taken.
        var e = Assert.Single(AnalyticsService.RecordedEvents, ev => ev.Name == "levelFinish");
        Assert.Equal(Level1, e.Fields["sceneName"]);
        Assert.Equal("Completed", e.Fields["levelOutcome"]);
        Assert.Equal(1, e.Fields["levelAttemptCount"]);
        Assert.Equal("default", e.Fields["buildVariant"]);
        Assert.Equal(3, e.Fields["levelHealthSetting"]);
        Assert.Equal(0, e.Fields["levelShardsAcquiredAttempt"]);
        AssertNoErrors();
    }

    [Fact]
    public void DemoPromptStopsGameplayInADemo()
    {
        UseBuildConfig("{\"demo\": true}");
        GameObject cta = null;
        // The extra callback adds a hidden call-to-action object to the level root and an inactive
        // LevelMimicDemoPrompt whose callToAction points at it.
        LevelKit.OnLevelLoad(Level1, new[] { "E.X" }, extra: lv =>
        {
            cta = LevelKit.New("DemoCTA", lv.root.transform);
            cta.SetActive(false);
            LevelKit.Inactive<LevelMimicDemoPrompt>("DemoPrompt", null, p => p.callToAction = cta);
        });
        LevelKit.PlayFromTitle(Level1);
        // Within two frames the prompt must switch the level to DemoCTA, activate the call to
        // action and set timeScale to 0.
        Engine.Run(2);

        Assert.Equal(LevelManager.State.DemoCTA, LevelManager.Get().state);
        Assert.True(cta.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        AssertNoErrors();
    }
}

/*
 * Writes a save file into the data folder before startup, runs the game to the title, and checks
 * the player session the file produced and what was written back. The cases covered are a V0 file
 * migrated to V1, a V0 file with no settings filled with defaults, and an unreadable file kept as
 * a backup and replaced. Also covered are a per-user save folder when a Steam app ID is
 * configured, and the metrics log written on scene load.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>The save file as the game keeps, migrates and recovers it at startup.</summary>
public class SaveDataTests : GameTest
{
    string SavePath => Path.Combine(DataDir, "savedata0");

    /// <summary>
    /// Read after startup, since the session is built from the save file during StartGame.
    /// </summary>
    static PlayerSession Session => GameManager.Get().playerSession;

    [Fact]
    public void V0FileIsMigratedAtStartup()
    {
        // The second level is the one of the pair InitPlayerSession repairs.
        File.WriteAllText(SavePath, "{'version': 'SaveDataV0', 'levelHistory': {'level-a': {'firstStart': 7, 'firstCompletion': 9, " +
            "'shardsCollected': ['s1']}, '2264535c8839e4d60adb997d2d129e5f': {'firstCompletion': 5}}, 'unlockedLevels': ['bonus-a'], " +
            "'recentlyPlayed': ['level-a'], 'logsReadByHandle': ['log-a'], 'settings': {'volumeMusic': 0.25, 'playerHealth': 4, " +
            "'mouseCameraSensitivityX': 0.25, 'mouseCameraSensitivityY': 0.75}}");
        // Answering the prompt first keeps startup on the path to the title rather than the
        // privacy menu.
        AnsweredPrivacyPrompt(false);
        StartGame("TitleMenu");

        Assert.True(Session.LevelCompleted("level-a"));
        Assert.Equal(new[] { "s1" }, Session.historyByLevel["level-a"].shardsCollected);
        Assert.Equal(new[] { "bonus-a" }, Session.unlockedLevels);
        Assert.Equal("level-a", Session.recentlyPlayed[0]);
        Assert.True(Session.WasLogRead("log-a"));
        // V0 settings keep their values: 0.25 music volume and 4 health.
        Assert.Equal(0.25f, Session.settings.volumeMusic);
        Assert.Equal(4, Session.settings.playerHealth);
        // The V0 mouse range is the Mac range: the setting carries over unchanged.
        Assert.Equal(0.25, Session.settings.macMouseCameraSensitivityX, 5);
        Assert.Equal(0.75, Session.settings.macMouseCameraSensitivityY, 5);
        // The repaired pair is saved, in the latest format.
        Assert.True(Session.LevelCompleted("430c065fb206f40ef9c81859d03d6a60"));
        // The file is rewritten at startup, so its version is V1 even though nothing was changed
        // afterwards.
        Assert.Equal("SaveDataV1", (string)JObject.Parse(File.ReadAllText(SavePath))["version"]);
        AssertNoErrors();
    }

    [Fact]
    public void V0FileWithoutSettingsGetsTheDefaults()
    {
        File.WriteAllText(SavePath, "{'version': 'SaveDataV0'}");
        AnsweredPrivacyPrompt(false);
        StartGame("TitleMenu");

        // The defaults are full music volume, 3 health and 0.5 mouse sensitivity.
        Assert.Equal(1f, Session.settings.volumeMusic);
        Assert.Equal(3, Session.settings.playerHealth);
        Assert.Equal(0.5f, Session.settings.macMouseCameraSensitivityX);
    }

    [Fact]
    public void CorruptFileIsBackedUpAndReplaced()
    {
        File.WriteAllText(SavePath, "{ not json");
        AnsweredPrivacyPrompt(false);
        StartGame("TitleMenu");

        // Exactly one backup matching savedata0.*.bak must exist, holding the unreadable text
        // exactly.
        var backup = Directory.GetFiles(DataDir, "savedata0.*.bak").Single();
        Assert.Equal("{ not json", File.ReadAllText(backup));
        Assert.Equal("SaveDataV1", (string)JObject.Parse(File.ReadAllText(SavePath))["version"]);
        // The replacement save starts from an empty history.
        Assert.Empty(Session.historyByLevel);
    }

    [Fact]
    public void SteamUserHasItsOwnSaveFolder()
    {
        // Lets the Steam API initialise here. With an app ID in the build config, the save goes
        // under steam/<user ID>/ instead of the data folder root.
        Steamworks.SteamAPI.AllowInitForTests = true;
        UseBuildConfig("{\"steamAppId\": 480}");
        AnsweredPrivacyPrompt(false);
        StartGame("TitleMenu");

        Assert.True(File.Exists(Path.Combine(DataDir, "steam", Steamworks.SteamUser.StandInSteamID.ToString(), "savedata0")));
        Assert.False(File.Exists(SavePath));
        AssertNoErrors();
    }

    [Fact]
    public void MetricsLogGetsALinePerSceneLoad()
    {
        UseBuildConfig("{\"version\": \"v1\", \"enableMetricsLog\": true}");
        AnsweredPrivacyPrompt(false);
        StartGame("TitleMenu");

        // The load time is logged in seconds; 0.02 s is the 20 ms the sceneLoad line records
        // below.
        Assert.True(Engine.RunUntil(() => Engine.Log.Contains("[Log] Finished load for scene TitleMenu, load time 0.02"), 10));

        // The writes are not awaited by the game, and their continuations run on the frame loop: run frames until the
        // three lines of the one scene load are there.
        var path = Path.Combine(DataDir, "metrics.log");
        // Polls for up to 5000 ms, stepping one frame each time, and fails with the file's content
        // as the message.
        Assert.True(SpinWait.SpinUntil(() => { Engine.Step(); return File.Exists(path) && File.ReadAllText(path).Count(c => c == '\n') == 3; }, 5000), File.ReadAllText(path));
        var lines = File.ReadAllLines(path).Select(JObject.Parse).ToList();
        // One scene load writes a memory line on leaving the old scene, then the load line, then a
        // memory line on entering the new one.
        Assert.Equal(new[] { "memory", "sceneLoad", "memory" }, lines.Select(l => (string)l["metric"]));
        Assert.Equal(new[] { "sceneExit", "TitleMenu", "sceneEnter" },
            new[] { lines[0]["data"]["context"], lines[1]["data"]["sceneName"], lines[2]["data"]["context"] }.Select(t => (string)t));
        Assert.Equal(20, (long)lines[1]["data"]["millis"]);
        AssertNoErrors();
    }
}

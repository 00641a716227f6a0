/*
 * Manual checks for the save pipeline. TestFullRoundtrip writes a fixture session to disk through
 * SaveData, reads it back and compares the result with the fixture. TestMigrateV0ToV1 serializes a
 * hand-built V0 record, decodes it through the public entry point, and compares the outcome with
 * the expected V1 session. The roundtrip test redirects SaveData.saveFile and does not restore it,
 * so any later saves in the same run go to the test file.
 */
using System;
using System.Collections.Generic;
using System.Text;

public static class SaveDataTest
{
    /// <summary>
    /// level-b has no firstCompletion, which checks that an unset field survives the trip. The
    /// remaining collections are empty rather than null.
    /// </summary>
    private static PlayerSession GetFixture()
    {
        var hist = new Dictionary<string, PlayerSession.LevelHistory>
        {
            ["level-a"] = new()
            {
                firstStart = 1, firstCompletion = 2, shardsCollected = new List<string> { "a", "b" }
            },
            ["level-b"] = new()
            {
                // no completion
                firstStart = 3, shardsCollected = new List<string> { "c", "d" }
            }
        };

        return new PlayerSession
        {
            historyByLevel = new Dictionary<string, PlayerSession.LevelHistory>(hist),
            unlockedLevels = new List<string>(),
            recentlyPlayed = new List<string>(),
            logsReadByHandle = new List<string>(),
            settings = PlayerSession.Settings.Default()
        };
    }

    public static void TestFullRoundtrip()
    {
        // Keeps the player's real save file from being overwritten. The field stays changed after
        // this method returns.
        SaveData.saveFile = "savedata_test";
        var g = GetFixture();

        // Goes through the disk: ToSerialized produces V1 JSON bytes, PersistSync writes them,
        // LoadSync reads them back, and ToPlayerSession dispatches on the stored version string.
        SaveData.PersistSync(SaveData.ToSerialized(g));
        // Compares the decoded session with the same fixture object it was built from.
        JankTest.AssertJsonEquivalent(SaveData.ToPlayerSession(SaveData.LoadSync()), g);
    }

    public static void TestMigrateV0ToV1()
    {
        // Both mouse sensitivities are set to 0.5, the V0 midpoint, so the migration should land
        // on each platform's mid value.
        var v0 = new SaveDataV0
        {
            version = SaveDataV0.Version,
            levelHistory = new Dictionary<string, PlayerSession.LevelHistory>
            {
                ["level-a"] = new()
                {
                    firstStart = 1
                },
                ["level-b"] = new()
                {
                    firstStart = 2
                },
            },
            unlockedLevels = new List<string> { "level-x", "level-y" },
            recentlyPlayed = new List<string> { "level-b", "level-a" },
            logsReadByHandle = new List<string> { "log-a", "log-c" },
            settings = new SaveDataV0.SettingsV0
            {
                qualityLevel = 1,
                volumeMusic = 0.1f,
                volumeSfx = 0.2f,
                playerHealth = 3,
                gamepadCameraInvertX = true,
                gamepadCameraInvertY = true,
                gamepadCameraSensitivityX = 0.3f,
                gamepadCameraSensitivityY = 0.4f,
                mouseCameraInvertX = true,
                mouseCameraInvertY = true,
                mouseCameraSensitivityX = 0.5f,
                mouseCameraSensitivityY = 0.5f
            }
        };
        // Collections and all non-mouse settings are expected to carry over unchanged. The single
        // V0 mouse pair splits into separate Windows and Mac pairs: 1 for Windows and 0.5 for Mac.
        var v1 = new PlayerSession()
        {
            historyByLevel = new Dictionary<string, PlayerSession.LevelHistory>
            {
                ["level-a"] = new()
                {
                    firstStart = 1
                },
                ["level-b"] = new()
                {
                    firstStart = 2
                },
            },
            unlockedLevels = new List<string> { "level-x", "level-y" },
            recentlyPlayed = new List<string> { "level-b", "level-a" },
            logsReadByHandle = new List<string> { "log-a", "log-c" },
            settings = new PlayerSession.Settings
            {
                qualityLevel = 1,
                volumeMusic = 0.1f,
                volumeSfx = 0.2f,
                playerHealth = 3,
                gamepadCameraInvertX = true,
                gamepadCameraInvertY = true,
                gamepadCameraSensitivityX = 0.3f,
                gamepadCameraSensitivityY = 0.4f,
                mouseCameraInvertX = true,
                mouseCameraInvertY = true,
                // The V0 mid sensitivity is the top of the Windows range (CameraController).
                windowsMouseCameraSensitivityX = 1f,
                windowsMouseCameraSensitivityY = 1f,
                macMouseCameraSensitivityX = 0.5f,
                macMouseCameraSensitivityY = 0.5f
            }
        };

        // The "SaveDataV0" version string in this JSON is what routes decoding through
        // FromSaveDataV0.
        var migratedV1 = SaveData.ToPlayerSession(Encoding.UTF8.GetBytes(v0.ToJson()));

        // Fails if either the migrated collections or any migrated setting differ from the
        // expected session.
        JankTest.AssertJsonEquivalent(migratedV1, v1);
    }
}

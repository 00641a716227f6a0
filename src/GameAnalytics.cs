/*
 * Sends a "levelFinish" custom event to Unity Analytics. It combines per-level statistics with
 * base fields shared by every event. Nothing is sent until InitService has initialised Unity
 * Services and the consent check has enabled the service. Events recorded before then are dropped.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Services.Analytics;
using Unity.Services.Analytics.Platform;
using Unity.Services.Core;
using Unity.Services.Core.Environments;
using UnityEngine;

public class GameAnalytics : MonoBehaviour {
    private bool _serviceEnabled;

    public void OnLevelFinish(string sceneName, string levelSequenceString, float sceneDuration,
        float loadDuration, float fps, int attemptCount, GameManager.LevelOutcome outcome, GameInput.Scheme? controlScheme, int healthSetting, int healthAtFinish,
        int hitsReceived, int levelShardsAcquiredAttempt, int levelShardsAcquiredHistorical, int shardsAcquiredHistorical,
        int levelLogsReadAttempt, int levelLogsReadHistorical, int logsReadHistorical, int teleports,
        int shotsFired, int shotsHit, int blockPushes) {
        var eventData = CreateBaseEvent(version: 1);
        eventData["sceneName"] = sceneName;
        eventData["levelSequenceString"] = levelSequenceString;
        eventData["sceneDuration"] = sceneDuration;
        eventData["sceneLoadDuration"] = loadDuration;
        eventData["fps"] = fps;
        eventData["levelAttemptCount"] = attemptCount;
        eventData["levelOutcome"] = outcome.ToString();
        // A null control scheme is reported as "unknown". Enums are sent by name.
        eventData["controlScheme"] = controlScheme.HasValue ? controlScheme.Value.ToString() : "unknown";
        eventData["levelHealthSetting"] = healthSetting;
        eventData["levelHealthAtFinish"] = healthAtFinish;
        eventData["levelHitsReceived"] = hitsReceived;
        eventData["levelShardsAcquiredAttempt"] = levelShardsAcquiredAttempt;
        eventData["levelShardsAcquiredHistorical"] = levelShardsAcquiredHistorical;
        eventData["shardsAcquiredHistorical"] = shardsAcquiredHistorical;
        eventData["levelLogsReadAttempt"] = levelLogsReadAttempt;
        eventData["levelLogsReadHistorical"] = levelLogsReadHistorical;
        eventData["logsReadHistorical"] = logsReadHistorical;
        eventData["levelTeleports"] = teleports;
        eventData["levelShotsFired"] = shotsFired;
        eventData["levelShotsHit"] = shotsHit;
        eventData["levelBlockPushes"] = blockPushes;
        RecordEvent("levelFinish", eventData);
    }

    private static Dictionary<string, object> CreateBaseEvent(int version) {
        // For example, a 1920 by 1080 screen gives resolutionString "1920x1080". The ratio string
        // comes from Util.ResolutionToAspectRatio.
        var (widthAr, heightAr) = Util.ResolutionToAspectRatio(Screen.width, Screen.height);
        var gm = GameManager.Get();
        return new() {
            { "eventVersion", version },
            { "buildVariant", gm.CurrentBuildConfig().BuildVariant() },
            { "memoryUseBytes", Util.GetMemoryUseBytes() },
            { "resolutionString", $"{Screen.width}x{Screen.height}" },
            { "aspectRatioString", $"{widthAr}:{heightAr}" },
            { "gameDuration", gm.GetGameDuration() },
            { "gameLevelsStarted", gm.GetLevelsStarted() }
        };
    }

    private void RecordEvent(string eventName, IDictionary<string, object> data) {
        // While disabled, events are discarded silently rather than queued.
        if (!_serviceEnabled) {
            return;
        }
        AnalyticsService.Instance.CustomData(eventName, data);
    }

    public async Task InitService() {
        // Initialisation is outside the try, so its exceptions reach the awaiting caller and the
        // service stays disabled.
        await UnityServices.InitializeAsync();

        try {
            var consentIdentifiers = await AnalyticsService.Instance.CheckForRequiredConsents();
            // If "pipl" is among the required consents, the service is left disabled and only a
            // log line is written.
            if (consentIdentifiers.Contains(
                    "pipl")) // Where the "pipl" consent handling is required for all apps that are developed for China.
            {
                Debug.Log("Skipping Analytics due to PIPL");
            } else {
                Debug.Log("Enabling Unity analytics service...");
                _serviceEnabled = true;
            }
        } catch (ConsentCheckException e) {
            // A failed consent check is logged as a warning and leaves analytics off.
            Debug.LogWarning($"Failed to initialize analytics: {e.Reason}");
        }
    }
}

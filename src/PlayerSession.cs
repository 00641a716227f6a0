using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Saved player progress: per-level history, unlocked bonus levels, recent levels, read logs and
/// settings.
/// </summary>
public class PlayerSession
{
    /// <summary>
    /// Keeps only the newest ten entries in recentlyPlayed.
    /// </summary>
    private const int RecentlyPlayedMax = 10;

    /// <summary>
    /// Stored by value in the dictionary, so every change must be written back with
    /// historyByLevel[levelId] = history.
    /// </summary>
    public struct LevelHistory
    {
        public long firstStart;
        public long? lastStart;
        public int totalStarts;
        public int totalCompletions;
        public int totalDeaths;
        public int totalRestarts;
        public int totalQuits;
        public long totalPlaytime;
        public int totalTeleports;
        public int totalShots;
        public int totalShotsHit;
        public int totalBlockPushes;
        public int totalHits;
        public long? firstCompletion; // Nullable long, usable explicitly as isCompleted
        public long? lastCompletion;
        public long? fastestCompletion;
        public long? lastZeroHitCompletion;
        public int? minShots;
        public int? maxShots;
        public int? minTeleports;
        public int? maxTeleports;
        public int? minHits;
        public int? maxHits;
        public List<string> shardsCollected;

        public bool IsCompleted()
        {
            return firstCompletion != null;
        }

        public bool IsBestCompletion(long duration)
        {
            if (fastestCompletion == null) {
                return true;
            }
            // Equal durations don't count as a new best, so the earlier record stands.
            return duration < fastestCompletion;
        }

        public int? GetLastCompletionDuration()
        {
            if (lastCompletion != null && lastStart != null)
            {
                // Uses the latest start, so after a restart, or a start with no completion, this
                // is not the last run's length and can be negative.
                return (int)(lastCompletion - lastStart);
            }
            return null;
        }
    }

    // SavefileSchema
    // - historyByLevel               Stats for each level that has been started.
    //                                (Levels not in this dict are unvisited)
    //     <levelId>                  Level ID
    //       .firstStart                Unix timestamp of first level start
    //       .lastStart?                Unix timestamp of last level start
    //       .totalStarts               How many times has the player entered this level?
    //       .totalCompletions          How many times has the player completed this level?
    //       .totalDeaths               How many times has the player died in this level?
    //       .totalRestarts             How many times has the player restarted this level?
    //       .totalQuits                How many times has the player quit this level?
    //       .totalPlaytime             How much time has the player spent here?
    //       firstCompletion?           Unix timestamp of first completion, if isCompleted
    //       lastCompletion?            Unix timestamp of most recent completion, if isCompleted
    //       fastestCompletion?         Time for fastest completion in seconds, if isCompleted
    //       lastZeroHitCompletion?     Unix timestamp of most recent 0-collision completion,
    //                                  if there is one and is completed.
    //       minShots?                  Fewest number of shots in a single completion, if isCompleted
    //       maxShots?                  Most number of shots in a single completion, if isCompleted
    //       minTeleports?              Fewest number of teleports in a single completion, if isCompleted
    //       maxTeleports?              Most number of teleports in a single completion, if isCompleted
    //       minHits?                   Fewest number of obstacle collisions in a single completion, if isCompleted
    //       maxHits?                   Most number of obstacle collisions in a single completion, if isCompleted
    //       totalTeleports             How many times has the player teleported in this level?
    //       totalShots                 How many shots has the player fired in this level?
    //       totalShotsHit              How many shots has the player hit with?
    //       totalBlockPushes           How many times have the player's level blocks been pushed?
    //       totalHits                  How many times has the player crashed into an obstacle?
    //       shardsCollected            Sorted array of collected shard GUIDs
    // - unlockedLevels               Array of unlocked bonus levels, so they stay accessible even after getting all shards.
    //                                Should be compared against WorldList's per-world `bonus` arrays.
    // - recentlyPlayed               Last started levels (max 10)

    // Serialized class constructor has to be parameterless >:(
    public Dictionary<string, LevelHistory> historyByLevel = new Dictionary<string, LevelHistory>();
    public List<string> unlockedLevels = new();
    public List<string> recentlyPlayed = new();
    public List<string> logsReadByHandle = new List<string>();

    public Settings settings = Settings.Default();

    [Serializable]
    public struct Settings
    {
        /// <summary>
        /// Default 0 is the fastest quality level.
        /// </summary>
        public int qualityLevel;  // QualityLevels.Id

        public float volumeMusic;
        public float volumeSfx;

        public int playerHealth; // Equipped upgrades, player Health

        // Gamepad settings
        public bool gamepadCameraInvertX;
        public bool gamepadCameraInvertY;
        public float gamepadCameraSensitivityX;
        public float gamepadCameraSensitivityY;

        // Mouse settings
        public bool mouseCameraInvertX;
        public bool mouseCameraInvertY;

        // Per-platform mouse settings
        public float windowsMouseCameraSensitivityX;
        public float windowsMouseCameraSensitivityY;
        public float macMouseCameraSensitivityX;
        public float macMouseCameraSensitivityY;

        public Vector2 WindowsMouseCameraSensitivity()
            => new Vector2(windowsMouseCameraSensitivityX, windowsMouseCameraSensitivityY);

        public Vector2 MacMouseCameraSensitivity()
            => new Vector2(macMouseCameraSensitivityX, macMouseCameraSensitivityY);

        public static Settings Default() => new Settings
        {
            qualityLevel = 0, // Fastest, QualityLevels.FASTEST_ID

            volumeMusic = 1.0f,
            volumeSfx = 1.0f,

            playerHealth = 3,

            // Platform Mouse
            windowsMouseCameraSensitivityX = 0.5f,
            windowsMouseCameraSensitivityY = 0.5f,
            macMouseCameraSensitivityX = 0.5f,
            macMouseCameraSensitivityY = 0.5f
        };

        /// <summary>
        /// Only Windows and Mac have mouse sensitivity; any other platform throws.
        /// </summary>
        public Vector2 GetPlatformMouseSensitivity()
        {
            switch (GameManager.Get().GetPlatform())
            {
                case GameManager.Platform.Windows:
                    return WindowsMouseCameraSensitivity();
                case GameManager.Platform.Mac:
                    return MacMouseCameraSensitivity();
                default:
                    throw Util.InvalidEnumValue(GameManager.Get().GetPlatform());
            }
        }

        public void SetPlatformMouseSensitivityX(float val)
        {
            switch (GameManager.Get().GetPlatform())
            {
                case GameManager.Platform.Windows:
                    windowsMouseCameraSensitivityX = val;
                    break;
                case GameManager.Platform.Mac:
                    macMouseCameraSensitivityX = val;
                    break;
                default:
                    throw Util.InvalidEnumValue(GameManager.Get().GetPlatform());
            }
        }

        public void SetPlatformMouseSensitivityY(float val)
        {
            switch (GameManager.Get().GetPlatform())
            {
                case GameManager.Platform.Windows:
                    windowsMouseCameraSensitivityY = val;
                    break;
                case GameManager.Platform.Mac:
                    macMouseCameraSensitivityY = val;
                    break;
                default:
                    throw Util.InvalidEnumValue(GameManager.Get().GetPlatform());
            }
        }
    }

    public void StartLevel(string levelId, long time)
    {
        // Create level if it doesn't exist
        if (!historyByLevel.TryGetValue(levelId, out var history))
        {
            // A new entry counts this start and gets an empty shard list, which the shard methods
            // below rely on never being null.
            history = new LevelHistory()
            {
                firstStart = time,
                totalStarts = 1,
                shardsCollected = new List<string>(),
            };
        }
        else
        {
            history.totalStarts += 1;
        }

        // Next things can overwrite
        history.lastStart = time;

        // Written back because LevelHistory is a copy.
        historyByLevel[levelId] = history;

        // Add to top of recently played
        recentlyPlayed.Add(levelId);
        if (recentlyPlayed.Count > RecentlyPlayedMax)
        {
            recentlyPlayed.RemoveAt(0);
        }
    }

    public void RecordLevelCompletion(
        string levelId,
        long startTime,
        long finishTime,
        List<string> newShardsCollected,
        List<string> newLogsReadByHandle,
        int shots,
        int shotsHit,
        int teleports,
        int blockPushes,
        int hits)
    {
        // Throws KeyNotFoundException if StartLevel was never called for this level, as do the
        // died, restarted and quit records.
        var history = historyByLevel[levelId];
        history.totalCompletions += 1;

        // Only counting these for the first completion
        history.firstCompletion ??= finishTime;
        history.lastCompletion = finishTime;

        // Times are in seconds, so this is the run length, e.g. start 1000 and finish 1090 give
        // 90.
        var levelDuration = finishTime - startTime;
        if (history.IsBestCompletion(levelDuration))
        {
            history.fastestCompletion = levelDuration;
        }

        history.totalPlaytime += levelDuration;
        history.totalTeleports += teleports;

        history.totalShots += shots;
        history.totalShotsHit += shotsHit;
        history.totalBlockPushes += blockPushes;
        history.totalHits += hits;

        // On the first completion the null falls back to the current run, so min and max both
        // start at that run's value.
        history.minShots = Math.Min(history.minShots ?? shots, shots);
        history.maxShots = Math.Max(history.maxShots ?? shots, shots);

        history.minTeleports = Math.Min(history.minTeleports ?? teleports, teleports);
        history.maxTeleports = Math.Max(history.maxTeleports ?? teleports, teleports);

        history.minHits = Math.Min(history.minHits ?? hits, hits);
        history.maxHits = Math.Max(history.maxHits ?? hits, hits);

        // Union removes duplicates so a shard collected again isn't counted twice; sorted to match
        // the saved order.
        history.shardsCollected = history.shardsCollected.Union(newShardsCollected).ToList();
        history.shardsCollected.Sort();

        if (hits == 0) {
            history.lastZeroHitCompletion = finishTime;
        }

        historyByLevel[levelId] = history;
        RecordLogsRead(newLogsReadByHandle);
    }

    public void RecordLevelDied(
        string levelId,
        long startTime,
        long finishTime,
        List<string> newLogsReadByHandle,
        int teleports,
        int shots,
        int shotsHit,
        int blockPushes,
        int hits)
    {
        var history = historyByLevel[levelId];
        history.totalDeaths += 1;
        // Unlike completion, these adds leave fastest time and min/max untouched; only totals
        // change.
        history.totalPlaytime += finishTime - startTime;

        history.totalTeleports += teleports;

        history.totalShots += shots;
        history.totalShotsHit += shotsHit;
        history.totalBlockPushes += blockPushes;
        history.totalHits += hits;

        historyByLevel[levelId] = history;
        RecordLogsRead(newLogsReadByHandle);
    }

    public void RecordLevelRestarted(
        string levelId,
        long startTime,
        long finishTime,
        List<string> newLogsReadByHandle,
        int teleports,
        int shots,
        int shotsHit,
        int blockPushes,
        int hits)
    {
        var history = historyByLevel[levelId];
        history.totalRestarts += 1;
        history.totalPlaytime += finishTime - startTime;

        history.totalTeleports += teleports;

        history.totalShots += shots;
        history.totalShotsHit += shotsHit;
        history.totalBlockPushes += blockPushes;
        history.totalHits += hits;

        historyByLevel[levelId] = history;
        RecordLogsRead(newLogsReadByHandle);
    }

    public void RecordLevelQuit(
        string levelId,
        long startTime,
        long finishTime,
        List<string> newLogsReadByHandle,
        int teleports,
        int shots,
        int shotsHit,
        int blockPushes,
        int hits)
    {
        var history = historyByLevel[levelId];
        history.totalQuits += 1;
        history.totalPlaytime += finishTime - startTime;

        history.totalTeleports += teleports;

        history.totalShots += shots;
        history.totalShotsHit += shotsHit;
        history.totalBlockPushes += blockPushes;
        history.totalHits += hits;

        historyByLevel[levelId] = history;
        RecordLogsRead(newLogsReadByHandle);
    }

    /// <summary>
    /// Start and finish use the same time, so the recorded duration is zero and becomes the fastest
    /// time.
    /// </summary>
    public void DebugCompleteLevel(string id)
    {
        // Skipped if already completed so a debug run doesn't overwrite real stats.
        if (LevelCompleted(id)) {
            return;
        }

        long time = Util.CurrentUnixTimeSeconds();
        StartLevel(id, time);
        RecordLevelCompletion(id, time, time, new List<string>(), new List<string>(), 0, 0, 0, 0, 0);
    }

    public void DebugCollectShards(string levelId)
    {
        long time = Util.CurrentUnixTimeSeconds();
        if (!WorldList.Get().GetLevel(levelId, out Level level))
        {
            return;
        }
        // Copy so the level's own shard list is never handed to the history.
        var level_shards = new List<string>(level.shards);
        StartLevel(levelId, time);
        RecordLevelCompletion(levelId, time, time, level_shards, new List<string>(), 0, 0, 0, 0, 0);
    }

    public void DebugClearLevelHistory(string levelId)
    {
        // Removing the entry makes the level count as never started.
        historyByLevel.Remove(levelId);

        // Re-lock the bonus levels of the level's world
        WorldList worldList = WorldList.Get();
        if (worldList.GetWorldForLevel(levelId, out var world_index)) {
            // Clearing any level of a world re-locks every bonus level in that world.
            foreach (var level in worldList.UnlockableLevels(world_index)) {
                unlockedLevels.Remove(level.id);
            }
        }
    }

    public bool HasShard(string shardGuid)
    {
        foreach (var (_, lvl) in historyByLevel)
        {
            if (lvl.shardsCollected.Contains(shardGuid))
            {
                return true;
            }
        }
        return false;
    }

    public int ShardsCollected(string levelId)
    {
        if (!historyByLevel.TryGetValue(levelId, out LevelHistory history))
        {
            return 0;
        }
        return history.shardsCollected.Count;
    }

    public int TotalShardsCollected() {
        return historyByLevel.Values.Sum(lvl => lvl.shardsCollected.Count);
    }

    public int WorldShardsCollected(int world) {
        int shards = 0;
        // Counts regular and bonus levels alike, as long as they are in the world's levels list.
        var level_ids = WorldList.Get().worlds[world].levels
            .Select(lvl => lvl.id);
        foreach (string id in level_ids) {
            if (historyByLevel.TryGetValue(id, out LevelHistory history)) {
                shards += history.shardsCollected.Count;
            }
        }
        return shards;
    }

    public bool WasLogRead(string handle) {
        return logsReadByHandle.Contains(handle);
    }

    public int LevelsCompleted() {
        return historyByLevel.Values.Count(l => l.firstCompletion != null);
    }

    public int StandardLevelsCompleted() {
        var world_list = WorldList.Get();
        int standardCompleted = 0;
        for (var i = 0; i < world_list.worlds.Length; i++) {
            var levels = world_list.RegularLevels(i);
            foreach (var level in levels) {
                if (historyByLevel.TryGetValue(level.id, out LevelHistory history) && history.IsCompleted()) {
                    standardCompleted += 1;
                }
            }
        }
        return standardCompleted;
    }

    public int BonusLevelsCompleted() {
        var world_list = WorldList.Get();
        int bonusCompleted = 0;
        for (var i = 0; i < world_list.worlds.Length; i++) {
            var levels = world_list.UnlockableLevels(i);
            foreach (var level in levels) {
                if (historyByLevel.TryGetValue(level.id, out LevelHistory history) && history.IsCompleted()) {
                    bonusCompleted += 1;
                }
            }
        }
        return bonusCompleted;
    }

    public string GetMostRecentLevel()
    {
        if (recentlyPlayed.Count >= 1)
        {
            int idx = recentlyPlayed.Count - 1;
            return recentlyPlayed[idx];
        }
        return null;
    }

    public bool CanAccessWorld(int index)
    {
        // Not a valid index
        var world_list = WorldList.Get();
        // A negative index isn't caught here and goes on to the world loop.
        if (index >= world_list.worlds.Length) {
            return false;
        }

        // Demo
        if (DemoBuild.IsDemo() && !DemoBuild.CanAccessWorld(index)) {
            return false;
        }

        // Verify all prior non-bonus levels are completed
        for (int prior = 0; prior < index; prior++) {
            var levels = world_list.RegularLevels(prior);
            if (levels.Any(lvl => !LevelCompleted(lvl.id))) {
                return false;
            }
        }
        return true;
    }

    public bool CanAccessLevel(string levelId)
    {
        // Not a valid level
        WorldList worldList = WorldList.Get();
        if (!worldList.GetWorldForLevel(levelId, out var world_index)) {
            return false;
        }

        // Verify all prior levels and worlds are completed
        if (!CanAccessWorld(world_index)) {
            return false;
        }

        // Demo
        if (DemoBuild.IsDemo() && !DemoBuild.CanAccessLevel(worldList, levelId))
        {
            return false;
        }

        // Make sure bonus levels have been bought
        if (worldList.GetLevel(levelId, out var level)) {
            // A bonus level with a cost is reachable only once bought, whatever else is completed.
            if (level.unlockCost > 0) {
                return unlockedLevels.Contains(levelId);
            }
        }

        // Walk through regular levels
        foreach (var current in worldList.RegularLevels(world_index)) {
            // We've reached the desired level, and all levels before it have
            // been completed to get here, return true.
            if (current.id == levelId) {
                return true;
            }
            if (!LevelCompleted(current.id)) {
                return false;
            }
        }

        // Reached when a level with no cost isn't in its world's regular list.
        throw new Exception("shouldn't reach this code");
    }

    public bool LevelCompleted(string levelId)
    {
        if (!historyByLevel.TryGetValue(levelId, out LevelHistory history))
        {
            return false;
        }
        return history.IsCompleted();
    }

    // Differs from CanAccessLevel by indicating whether it's been visited before *at all*,
    // not whether it's reachable in the progression to the dying/current level.
    public bool LevelStarted(string levelId)
    {
        return historyByLevel.TryGetValue(levelId, out LevelHistory _);
    }

    public bool WorldStarted(int worldId)
    {
        if (!WorldList.Get().FirstLevel(worldId, out var level))
        {
            return false; // World has no regular levels?
        }

        // A world counts as started when its first regular level has a history entry.
        return LevelStarted(level);
    }

    public string GetHighestAccessibleRegularLevel()
    {
        WorldList list = WorldList.Get();

        // Searches from the last world and level backwards and returns the first one that can be
        // reached.
        for (int idx = list.worlds.Length - 1; idx >= 0; idx--)
        {
            var levels = list.RegularLevels(idx).ToArray();
            for (int jdx = levels.Length - 1; jdx >= 0; jdx--)
            {
                var lvl = levels[jdx];
                if (CanAccessLevel(lvl.id))
                {
                    return lvl.id;
                }
            }
        }

        throw new Exception("should not get here; the first level should be accessible at worst");
    }

    public long WorldPlaytime(int worldId)
    {
        WorldList worldList = WorldList.Get();
        long worldTime = 0;

        foreach (var level in worldList.RegularLevels(worldId)) {
            if (historyByLevel.TryGetValue(level.id, out var history)) {
                worldTime += history.totalPlaytime;
            }
        }

        // Don't forget the bonus levels!
        foreach (var level in worldList.UnlockableLevels(worldId)) {
            if (historyByLevel.TryGetValue(level.id, out var history)) {
                worldTime += history.totalPlaytime;
            }
        }

        return worldTime;
    }

    public long TotalPlaytime()
    {
        return historyByLevel.Values.Sum(l => l.totalPlaytime);
    }

    public long TotalTeleports()
    {
        return historyByLevel.Values.Sum(l => l.totalTeleports);
    }

    // -- internal --

    private void RecordLogsRead(IEnumerable<string> logsRead)
    {
        // Union and sort keep the read-log list free of duplicates and in a stable saved order.
        logsReadByHandle = logsReadByHandle.Union(logsRead).ToList();
        logsReadByHandle.Sort();
    }
}

/*
 * Works out which Steam achievements the player's progress has earned and reports them through the
 * Steamworks user stats API. GetAchievements first reduces the session's per-level histories to
 * sets of completed levels, hitless completed levels and collected shard ids, counting only levels
 * the world list can resolve. It then checks per-world, shard-ratio, all-level and story-log
 * conditions against those sets and the world list, and takes the per-world ids from
 * AchievementsByWorld by the world's position. Update sets each returned id and stores stats once;
 * it only sets achievements and never clears any.
 */
using System.Collections.Generic;
using System.Linq;

public static class SteamAchievements
{
    /// <summary>
    /// Steam Achievement IDs. Make sure to keep these updated with the achievements defined in Steam!
    /// </summary>
    const string areaComplete1 = "AREA_COMPLETE_1";
    const string areaComplete2 = "AREA_COMPLETE_2";
    const string areaComplete3 = "AREA_COMPLETE_3";
    const string areaComplete4 = "AREA_COMPLETE_4";
    const string bonusAny = "BONUS_ANY";
    const string bonusArea1 = "BONUS_AREA_1";
    const string bonusArea2 = "BONUS_AREA_2";
    const string bonusArea3 = "BONUS_AREA_3";
    const string bonusArea4 = "BONUS_AREA_4";
    const string shardsBasic = "SHARDS_BASIC";
    const string shardsP25 = "SHARDS_P25";
    const string shardsP50 = "SHARDS_P50";
    const string shardsP100 = "SHARDS_P100";
    const string shardsArea1 = "SHARDS_AREA_1";
    const string shardsArea2 = "SHARDS_AREA_2";
    const string shardsArea3 = "SHARDS_AREA_3";
    const string shardsArea4 = "SHARDS_AREA_4";
    const string allLevelsComplete = "ALL_LEVELS_COMPLETE";
    const string allLevelsNoHit = "ALL_LEVELS_NOHIT";
    const string logsBeckett = "LOGS_BECKETT";
    const string logsUtrien = "LOGS_UTRIEN";
    const string logsSkwak = "LOGS_SKWAK";
    const string logsAll = "LOGS_ALL";

    /// <summary>
    /// Indexed by position in worldList.worlds, so world 0 maps to the _1 ids. The world list can
    /// hold at most four worlds before the lookup in GetAchievements runs past this array.
    /// </summary>
    private static readonly WorldAchievements[] AchievementsByWorld = new WorldAchievements[]
    {
        new() { complete = areaComplete1, bonusComplete = bonusArea1, allShards = shardsArea1 },
        new() { complete = areaComplete2, bonusComplete = bonusArea2, allShards = shardsArea2 },
        new() { complete = areaComplete3, bonusComplete = bonusArea3, allShards = shardsArea3 },
        new() { complete = areaComplete4, bonusComplete = bonusArea4, allShards = shardsArea4 },
    };
    
    private struct WorldAchievements
    {
        public string complete;
        public string bonusComplete;
        public string allShards;
    }

    
    /// <summary>
    /// Number of distinct shard ids, counted across all levels, needed for SHARDS_BASIC.
    /// </summary>
    private const int shardBasicThreshold = 5;

    public static void Update(PlayerSession ps, WorldList worldList, ILogContainer logs)
    {
        var earned = GetAchievements(ps, worldList, logs);
        foreach (var achievement in earned)
        {
            Steamworks.SteamUserStats.SetAchievement(achievement);
        }
        // SetAchievement only changes the local state, and StoreStats, called once after the loop,
        // sends all of those changes together.
        Steamworks.SteamUserStats.StoreStats();
    }
    
    
    /// <summary>
    /// Determine which achievements are earned based on the player's current progress
    /// </summary>
    public static List<string> GetAchievements(PlayerSession ps, WorldList worldList, ILogContainer logs)
    {
        /// Determine which levels are presently completed and which levels are presently completed without being hit
        var levelsCompleted = new HashSet<string>();
        var shardsCollected = new HashSet<string>();
        var hitlessLevels = new HashSet<string>();
        foreach (var (levelId, levelHistory) in ps.historyByLevel)
        {
            // Histories whose level id the world list cannot resolve are skipped, so they count
            // toward no achievement.
            if (!worldList.GetLevel(levelId).HasValue) { continue; }
            
            if (levelHistory.IsCompleted())
            {
                levelsCompleted.Add(levelId);
                // The tests show minHits filled only from completions, so a level counts as
                // hitless once any completion took zero hits, even if later runs were hit.
                if (levelHistory.minHits == 0)
                {
                    hitlessLevels.Add(levelId);
                }
            }
            foreach (var shard in levelHistory.shardsCollected)
            {
                // All shard ids go into one set, so an id collected in two levels counts once.
                shardsCollected.Add(shard);
            }
        }
        /// Cull un-existent worlds from the shard list 
        worldList.FilterWorldShards(shardsCollected);
        
        ///  Determine achievements based on the collected data
        var worlds = worldList.worlds;
        var results = new HashSet<string>();
        int totalLevels = worlds.Sum(w => w.levels.Length);
        // Both totals cover every level and shard in the world list, whether or not the player has
        // history for them.
        int totalShards = worlds.Sum(w => w.levels.Sum(lvl => lvl.shards.Length));
        
        for (int wix = 0; wix < worlds.Length; ++wix)
        {
            // wix selects the ids for this world. Regular levels are those with an unlockCost of 0
            // or less. All is true on an empty selection, so a world without bonus levels earns
            // its bonusComplete and a world without shards earns its allShards.
            var world = worlds[wix];
            
            // Regular levels comprise those with an unlock cost of 0
            if (world.levels.Where(lvl => lvl.unlockCost < 1).All(lvl => levelsCompleted.Contains(lvl.id)))
            {
                results.Add(AchievementsByWorld[wix].complete);
            }
            // Bonus levels comprise those with a positive unlock cost
            if (world.levels.Where(lvl => lvl.unlockCost > 0).All(lvl => levelsCompleted.Contains(lvl.id)))
            {
                results.Add(AchievementsByWorld[wix].bonusComplete);
            }
            if (world.levels.Where(lvl => lvl.unlockCost > 0).Any(lvl => levelsCompleted.Contains(lvl.id)))
            {
                // Several worlds can add bonusAny; the HashSet keeps one copy.
                results.Add(bonusAny);
            }
            if (world.levels.All(lvl => lvl.shards.All(shardId => shardsCollected.Contains(shardId))))
            {
                results.Add(AchievementsByWorld[wix].allShards);
            }
        }
        
        // Shards
        if (shardsCollected.Count >= shardBasicThreshold) { results.Add(shardsBasic); }
        // Float division gives the collected fraction. With 40 shards in total, 10 collected gives
        // 0.25, which earns SHARDS_P25, and 10 ≥ 5 also earns SHARDS_BASIC.
        float shardProgress = (float)shardsCollected.Count / totalShards;
        if (shardProgress >= 0.25f) { results.Add(shardsP25); }
        if (shardProgress >= 0.50f) { results.Add(shardsP50); }
        // This compares counts, not ids, so it depends on shardsCollected holding only shards that
        // totalShards counts.
        if (shardsCollected.Count == totalShards) {results.Add(shardsP100);}
        
        // Shared
        if (levelsCompleted.Count == totalLevels)
        {
            results.Add(allLevelsComplete);
        }
        // Every level, bonus levels included, needs a completion with zero hits.
        if (hitlessLevels.Count == totalLevels)
        {
            results.Add(allLevelsNoHit);
        }
        if (logs.Entries().Values.Where(entry => entry.character == StoryLogManager.BeckettHandle).All(entry => ps.logsReadByHandle.Contains(entry.handle)))
        {
            results.Add(logsBeckett);
        }
        if (logs.Entries().Values.Where(entry => entry.character == StoryLogManager.UtrienHandle).All(entry => ps.logsReadByHandle.Contains(entry.handle)))
        {
            results.Add(logsUtrien);
        }
        // SKWAK needs every handle in SkwakHandles to have all of its log entries read; a
        // character with no entries passes.
        if (StoryLogManager.SkwakHandles.All((character) => logs.Entries().Values.Where(entry => entry.character == character).All(entry => ps.logsReadByHandle.Contains(entry.handle))))
        {
            results.Add(logsSkwak);
        }
        // LOGS_ALL checks every log entry, whatever its character.
        if (logs.Entries().Values.All(entry => ps.logsReadByHandle.Contains(entry.handle)))
        {
            results.Add(logsAll);
        }

        // The list is built from a HashSet, so its order is not fixed.
        return results.ToList();
    }
}

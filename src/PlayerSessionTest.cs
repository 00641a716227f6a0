/// Tests for PlayerSession stat collection

using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Each test replays StartLevel/Record* calls with explicit integer times and checks the resulting
/// PlayerSession.
/// </summary>
public static class PlayerSessionTest
{
    /// <summary>
    /// Replays two levels: level-a gets one completion, one start with no ending record, one death
    /// and two restarts, and level-b gets two deaths. Each Record* call repeats the time of the
    /// StartLevel before it, and its third argument is the end time, so playtime is end minus
    /// start; the death at 20 to 21, for example, adds 1.
    /// </summary>
    public static void TestBasicFunctionality()
    {
        // The expected firstStart for each level is the time of its first StartLevel call: 0 for
        // level-a and 50 for level-b.
        var testSession = new PlayerSession();

        /// Basic series of level start/end pairs for multiple levels, plus one start that intentionally does not end
        testSession.StartLevel("level-a", 0);
        // Completion from 0 to 9 with empty shard and log lists. Its stats (4 shots, 5 teleports,
        // 1 hit) are the only ones the expected min/max fields for level-a reflect.
        testSession.RecordLevelCompletion("level-a", 0, 9, newShardsCollected: new List<string>(), newLogsReadByHandle: new List<string>(), shots: 4, shotsHit: 3, teleports: 5, blockPushes: 2, hits: 1);

        // This start has no matching Record call. It still counts toward totalStarts (five starts
        // at 0, 10, 20, 30 and 40) and adds a level-a entry to recentlyPlayed, but it adds no
        // playtime or stats.
        testSession.StartLevel("level-a", 10);

        testSession.StartLevel("level-a", 20);
        // Death and restart records take a single list, the logs read, and no shard list; here
        // that list is empty.
        testSession.RecordLevelDied("level-a", 20, 21, new List<string>(), teleports: 6, shots: 5, shotsHit: 4, blockPushes: 3, hits: 2);

        testSession.StartLevel("level-a", 30);
        testSession.RecordLevelRestarted("level-a", 30, 32, new List<string>(), teleports: 7, shots: 6, shotsHit: 5, blockPushes: 4, hits: 3);
        testSession.StartLevel("level-a", 40);
        // The two restarts make totalRestarts 2. Over the four recorded runs, shots sum to 4 + 5 +
        // 6 + 7 = 22 and hits sum to 1 + 2 + 3 + 4 = 10.
        testSession.RecordLevelRestarted("level-a", 40, 43, new List<string>(), teleports: 8, shots: 7, shotsHit: 6, blockPushes: 5, hits: 4);

        // level-b is never completed, so its expected history leaves firstCompletion,
        // fastestCompletion and every min/max field at their defaults. Its totals are playtime 4 +
        // 5 = 9 and teleports 9 + 10 = 19.
        testSession.StartLevel("level-b", 50);
        testSession.RecordLevelDied("level-b", 50, 54, new List<string>(), teleports: 9, shots: 8, shotsHit: 7, blockPushes: 6, hits: 5);
        testSession.StartLevel("level-b", 60);
        testSession.RecordLevelDied("level-b", 60, 65, new List<string>(), teleports: 10, shots: 9, shotsHit: 8, blockPushes: 7, hits: 6);
        
        // Derived level-a totals: playtime 9 + 1 + 2 + 3 = 15, teleports 5 + 6 + 7 + 8 = 26
        // minus nothing; min/max and completion fields come only from the single completion, so
        // deaths and restarts add to totals but not to min/max.
        var expected = new PlayerSession
        {
            historyByLevel = new Dictionary<string, PlayerSession.LevelHistory>
            {
                {
                    "level-a",
                    new PlayerSession.LevelHistory
                    {
                        firstStart = 0,
                        lastStart = 40,
                        totalStarts = 5,
                        totalCompletions = 1,
                        totalDeaths = 1,
                        totalRestarts = 2,
                        totalPlaytime = 15,
                        totalTeleports = 26,
                        totalShots = 22,
                        totalShotsHit = 18,
                        totalBlockPushes = 14,
                        totalHits = 10,
                        firstCompletion = 9,
                        lastCompletion = 9,
                        fastestCompletion = 9,
                        shardsCollected = new List<string>(),
                        minShots = 4,
                        maxShots = 4,
                        minTeleports = 5,
                        maxTeleports = 5,
                        minHits = 1,
                        maxHits = 1,
                    }
                },
                {
                    "level-b",
                    new PlayerSession.LevelHistory
                    {
                        firstStart = 50,
                        lastStart = 60,
                        totalStarts = 2,
                        totalCompletions = 0,
                        totalDeaths = 2,
                        totalRestarts = 0,
                        totalPlaytime = 9,
                        totalTeleports = 19,
                        totalShots = 17,
                        totalShotsHit = 15,
                        totalBlockPushes = 13,
                        totalHits = 11,
                        shardsCollected = new List<string>(),
                    }
                }
            },
            recentlyPlayed = { "level-a", "level-a", "level-a", "level-a", "level-a", "level-b", "level-b" },
        };
        // The whole session is compared, so recentlyPlayed must hold one entry per StartLevel call
        // in call order with duplicates kept: five level-a entries, then two level-b entries.
        JankTest.AssertJsonEquivalent(testSession, expected);
    }
    
    /// <summary>
    /// Three completions of one level check how repeated successes merge completion times, min/max
    /// values and the shard and log lists.
    /// </summary>
    public static void TestMultipleCompletions()
    {
        var testSession = new PlayerSession();
        
        testSession.StartLevel("level-a", 10);
        // Run 1 goes from 10 to 19, playtime 9. It supplies firstCompletion = 19, which is an end
        // time rather than a duration, and the minimum of 1 hit.
        testSession.RecordLevelCompletion("level-a", 10, 19, newShardsCollected: new List<string> { "a", "c" }, newLogsReadByHandle: new List<string> { "logA", "logC" }, shots: 10, shotsHit: 2, teleports: 20, blockPushes: 3, hits: 1);
        testSession.StartLevel("level-a", 20);
        // Run 2 goes from 20 to 25, playtime 5, the shortest run, so fastestCompletion is 5. Shard
        // "c" and log "logC" repeat from run 1, yet the expected lists hold each of them once.
        testSession.RecordLevelCompletion("level-a", 20, 25, newShardsCollected: new List<string> { "b", "c" }, newLogsReadByHandle: new List<string> { "logB", "logC" }, shots: 9, shotsHit: 3, teleports: 21, blockPushes: 4, hits: 2);
        testSession.StartLevel("level-a", 30);
        // Run 3 goes from 30 to 39 and sets lastCompletion = 39. Totals become playtime 9 + 5 + 9
        // = 23 and shots 10 + 9 + 11 = 30, with min 9 and max 11; teleports range from 19 (this
        // run) to 21 (run 2).
        testSession.RecordLevelCompletion("level-a", 30, 39, newShardsCollected: new List<string> { "d" }, newLogsReadByHandle: new List<string> { "logD" }, shots: 11, shotsHit: 4, teleports: 19, blockPushes: 5, hits: 3);
        
        // Read logs are expected on the session itself, while shards are expected inside the level
        // history; each list holds every id once.
        var expected = new PlayerSession
        {
            historyByLevel = new Dictionary<string, PlayerSession.LevelHistory>
            {
                {
                    "level-a",
                    new PlayerSession.LevelHistory
                    {
                        firstStart = 10,
                        lastStart = 30,
                        totalStarts = 3,
                        totalCompletions = 3,
                        totalDeaths = 0,
                        totalRestarts = 0,
                        totalPlaytime = 23,
                        totalTeleports = 60,
                        totalShots = 30,
                        totalShotsHit = 9,
                        totalHits = 6,
                        totalBlockPushes = 12,
                        firstCompletion = 19,
                        lastCompletion = 39,
                        fastestCompletion = 5,
                        shardsCollected = new List<string> { "a", "b", "c", "d" },
                        minShots = 9, maxShots = 11,
                        minTeleports = 19, maxTeleports = 21,
                        minHits = 1, maxHits = 3
                    }
                }
            },
            recentlyPlayed = { "level-a", "level-a", "level-a" },
            logsReadByHandle = { "logA", "logB", "logC", "logD" },
        };
        JankTest.AssertJsonEquivalent(testSession, expected);
    }
    
    /// <summary>
    /// A trailing start with no Record call must raise lastStart and totalStarts but leave every
    /// stat from the single completion unchanged.
    /// </summary>
    public static void TestUnfinishedStarts()
    {
        var testSession = new PlayerSession();
        testSession.StartLevel("level-a", 10);
        // shotsHit and blockPushes are 0 here, so the expected history below can leave out
        // totalShotsHit and totalBlockPushes and rely on their default values.
        testSession.RecordLevelCompletion("level-a", 10, 19, newShardsCollected: new List<string> { }, newLogsReadByHandle: new List<string> { },
                                          shots: 10, shotsHit: 0, teleports: 20, blockPushes: 0, hits: 1);
        // This unfinished start makes lastStart 20, while lastCompletion stays 19.
        testSession.StartLevel("level-a", 20);

        var expected = new PlayerSession
        {
            historyByLevel = new Dictionary<string, PlayerSession.LevelHistory>
            {
                {
                    "level-a",
                    new PlayerSession.LevelHistory
                    {
                        firstStart = 10, lastStart = 20,
                        totalStarts = 2, totalCompletions = 1, totalDeaths = 0, totalRestarts = 0,
                        totalTeleports = 20, totalShots = 10, totalHits = 1,
                        firstCompletion = 19, lastCompletion = 19, fastestCompletion = 9,
                        totalPlaytime = 9,
                        shardsCollected = new List<string> { },
                        minShots = 10, maxShots = 10, minTeleports = 20, maxTeleports = 20, minHits = 1, maxHits = 1,
                        
                    }
                }
            },
            recentlyPlayed = { "level-a", "level-a" },
        };
        JankTest.AssertJsonEquivalent(testSession, expected);
    }
    
    /// <summary>
    /// Three levels are each completed once, and both level-a and level-b collect "c", to check
    /// where shards and logs end up.
    /// </summary>
    public static void TestShardsAndLogs()
    {
        PlayerSession testSession = new PlayerSession();
        testSession.StartLevel("level-a", 10);
        testSession.RecordLevelCompletion("level-a", 10, 19, newShardsCollected: new List<string> { "a", "c" }, newLogsReadByHandle: new List<string> { "logA", "logC" },
                                          shots: 10, shotsHit: 0, teleports: 10, blockPushes: 0, hits: 0);
        testSession.StartLevel("level-b", 20);
        testSession.RecordLevelCompletion("level-b", 20, 25, newShardsCollected: new List<string> { "b", "c" }, newLogsReadByHandle: new List<string> { "logB", "logC" },
                                          shots: 10, shotsHit: 0, teleports: 10, blockPushes: 0, hits: 0);
        testSession.StartLevel("level-c", 30);
        testSession.RecordLevelCompletion("level-c", 30, 35, newShardsCollected: new List<string> { "d" }, newLogsReadByHandle: new List<string> { "logD" },
                                          shots: 10, shotsHit: 0, teleports: 10, blockPushes: 0, hits: 0);

        // Shards stay with the level that collected them, so "c" is held by both level-a and
        // level-b; the read logs are shared by the session and hold "logC" once.
        JankTest.AssertJsonEquivalent(testSession.historyByLevel["level-a"].shardsCollected, new List<string> { "a", "c" });
        JankTest.AssertJsonEquivalent(testSession.historyByLevel["level-b"].shardsCollected, new List<string> { "b", "c" });
        JankTest.AssertJsonEquivalent(testSession.historyByLevel["level-c"].shardsCollected, new List<string> { "d" });
        JankTest.AssertJsonEquivalent(testSession.logsReadByHandle, new List<string> { "logA", "logB", "logC", "logD" });
    }
    
    /// <summary>
    /// Completing a level twice while collecting the same shards must leave the shard list as it
    /// was after the first completion, with no second "a" or "c".
    /// </summary>
    public static void TestSpecialCompletions()
    { 
        PlayerSession testSession = new PlayerSession();

        testSession.StartLevel("level-a", 10);
        testSession.RecordLevelCompletion("level-a", 10, 19, newShardsCollected: new List<string> { "a", "c" }, newLogsReadByHandle: new List<string> {},
                                          shots: 10, shotsHit: 0, teleports: 10, blockPushes: 0, hits: 0);
        var firstHistory = testSession.historyByLevel["level-a"];
        testSession.StartLevel("level-a", 20);
        testSession.RecordLevelCompletion("level-a", 20, 29, newShardsCollected: new List<string> { "a", "c" }, newLogsReadByHandle: new List<string> {},
                                          shots: 10, shotsHit: 0, teleports: 10, blockPushes: 0, hits: 0);
        var secondHistory = testSession.historyByLevel["level-a"];
        // Compares the shard list read after the second completion with the one read after the
        // first.
        JankTest.AssertJsonEquivalent(secondHistory.shardsCollected, firstHistory.shardsCollected);
    }
    
    /// <summary>
    /// Runs one attempt of each outcome (completion, death, restart and quit), each 9 long and each
    /// reading a different log, to check that all four outcomes feed the totals and the read logs.
    /// </summary>
    public static void TestFailureRestartStatRecording()
    {
        PlayerSession testSession = new PlayerSession();
        testSession.StartLevel("level-a", 10);
        testSession.RecordLevelCompletion("level-a", 10, 19, newShardsCollected: new List<string> {}, newLogsReadByHandle: new List<string> { "logA" },
                                          shots: 10, shotsHit: 1, teleports: 7, blockPushes: 2, hits: 3);
        testSession.StartLevel("level-a", 20);
        testSession.RecordLevelDied("level-a", 20, 29, new List<string> { "logB" },
                                        teleports: 11, shots: 10, shotsHit: 2, blockPushes: 3, hits: 4);
        testSession.StartLevel("level-a", 30);
        testSession.RecordLevelRestarted("level-a", 30, 39, new List<string> { "logC" },
                                             teleports: 13, shots: 10, shotsHit: 3, blockPushes: 4, hits: 5);
        testSession.StartLevel("level-a", 40);
        // The quit adds totalQuits = 1. Summed over the four runs, teleports are 7 + 11 + 13 + 17
        // = 48, hits 3 + 4 + 5 + 6 = 18, shotsHit 1 + 2 + 3 + 4 = 10 and blockPushes 2 + 3 + 4 + 5
        // = 14.
        testSession.RecordLevelQuit("level-a", 40, 49, new List<string> { "logD" },
                                        teleports: 17, shots: 10, shotsHit: 4, blockPushes: 5, hits: 6 );
        var history = testSession.historyByLevel["level-a"];

        // Deaths, restarts and quits add to the totals and counts only; min/max, completion times
        // and fastestCompletion come from the single completion. Playtime is 9 for each run.
        var expected = new PlayerSession.LevelHistory
        {
            firstStart = 10, lastStart = 40,
            totalStarts = 4, totalCompletions = 1, totalDeaths = 1, totalRestarts = 1, totalQuits = 1,
            totalPlaytime = 36, totalTeleports = 48, totalShots = 40, totalShotsHit = 10, totalBlockPushes = 14, totalHits = 18,
            firstCompletion = 19, lastCompletion = 19, fastestCompletion = 9,
            minShots = 10, maxShots = 10, minTeleports = 7, maxTeleports = 7, minHits = 3, maxHits = 3,
            shardsCollected = new List<string> { },
        };
        JankTest.AssertJsonEquivalent(history, expected);
        // logB, logC and logD come from the death, restart and quit calls, so logs read during a
        // failed run are still kept on the session.
        JankTest.AssertJsonEquivalent(testSession.logsReadByHandle, new List<string> { "logA", "logB", "logC", "logD" });
    }
}

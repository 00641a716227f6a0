/*
 * Checks achievement rules against a fixed game layout by passing a PlayerSession to
 * GetAchievements and throwing from AssertAchievements on the first mismatch. Each call builds a
 * fresh world list and log set, and only the played levels and read log handles change from case
 * to case. The fixtures fix every count the expectations rely on: 4 worlds, 14 levels, 16 shards
 * and 10 logs across seven character values. The class keeps no static state, so each public test
 * stands alone and can run in any order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

using PH = PlayerSession.LevelHistory;

/// <summary>
/// Feeds hand-built play histories and read-log lists to SteamAchievements.GetAchievements. Each
/// test's expected achievements are compared, in any order, against the result.
/// </summary>
public static class SteamAchievementsTest{

  /// <summary>
  /// The expectations treat levels with unlockCost 0 as an area's required levels and those above 0
  /// as its bonus levels; world 1, for example, is complete with 1.1 alone, and its bonus level is
  /// 1.2. Each level's guid and path are the same "world.level" string that the tests use as
  /// historyByLevel keys.
  /// </summary>
  private static WorldList WorldListFixture(){
    WorldList worldList = ScriptableObject.CreateInstance<WorldList>();
    // Shards per world are 1, 7, 7 and 1, so 16 in all, and the percentage expectations below are
    // measured against 16. Levels 3.2, 3.5 and 4.1 hold no shards.
    worldList.worlds = new World[]{
      new World{
        levels = new Level[]{
          new Level{sceneRef=new SceneRef{assetGuid="1.1",assetPath="1.1"},unlockCost=0, shards=new string[]{}},
          new Level{sceneRef=new SceneRef{assetGuid="1.2",assetPath="1.2"},unlockCost=1, shards=new string[]{"shard1"}}
        }
      },
      new World{
        levels = new Level[]{
          new Level{sceneRef=new SceneRef{assetGuid="2.1",assetPath="2.1"},unlockCost=0, shards=new string[]{"shard2"}},
          new Level{sceneRef=new SceneRef{assetGuid="2.2",assetPath="2.2"},unlockCost=0, shards=new string[]{"shard3","shard4"}},
          new Level{sceneRef=new SceneRef{assetGuid="2.3",assetPath="2.3"},unlockCost=2, shards=new string[]{"shard5"}},
          new Level{sceneRef=new SceneRef{assetGuid="2.4",assetPath="2.4"},unlockCost=5, shards=new string[]{"shard6","shard7","shard8"}}
        }
      },
      new World{
        levels = new Level[]{
          new Level{sceneRef=new SceneRef{assetGuid="3.1",assetPath="3.1"},unlockCost=0, shards=new string[]{"shard9"}},
          new Level{sceneRef=new SceneRef{assetGuid="3.2",assetPath="3.2"},unlockCost=0, shards=new string[]{}},
          new Level{sceneRef=new SceneRef{assetGuid="3.3",assetPath="3.3"},unlockCost=0, shards=new string[]{"shard10"}},
          new Level{sceneRef=new SceneRef{assetGuid="3.4",assetPath="3.4"},unlockCost=3, shards=new string[]{"shard11","shard12","shard13"}},
          new Level{sceneRef=new SceneRef{assetGuid="3.5",assetPath="3.5"},unlockCost=4, shards=new string[]{}},
          new Level{sceneRef=new SceneRef{assetGuid="3.6",assetPath="3.6"},unlockCost=5, shards=new string[]{"shard14","shard15"}}
        }
      },
      new World{
        levels = new Level[]{
          new Level{sceneRef=new SceneRef{assetGuid="4.1",assetPath="4.1"},unlockCost=0, shards=new string[]{}},
          new Level{sceneRef=new SceneRef{assetGuid="4.2",assetPath="4.2"},unlockCost=1, shards=new string[]{"shard16"}}
        }
      }
    };

    // Init is called only after worlds is assigned, so it sees the finished fixture.
    worldList.Init();

    return worldList;
  }

  /// <summary>
  /// A minimal ILogContainer whose Entries hands back the dictionary. Returning the struct as
  /// ILogContainer boxes a copy, but entries is a reference, so the copy still exposes the same
  /// dictionary.
  /// </summary>
  struct TestLogContainer : ILogContainer {
    public Dictionary<string, LogEntry> entries;
    public Dictionary<string, LogEntry> Entries(){
      return entries;
    }
  }

  /// <summary>
  /// Ten logs: beckett 1, utrien 2, tarsk 1, skwak-ad 2, skwak-top 2, baas 1 and activists 1. The
  /// tests refer only to handle values, never to the keys A to J.
  /// </summary>
  private static ILogContainer LogsFixture(){
    // Starting from default leaves entries null until the next assignment fills it.
    TestLogContainer logs = default;
    logs.entries = new(){
      {"A", new(){handle = "beckett-01", character="beckett"}},
      {"B", new(){handle = "utrien-01", character="utrien"}},
      {"C", new(){handle = "utrien-02", character="utrien"}},
      {"D", new(){handle = "skwak-tarsk-01", character="tarsk"}},
      {"E", new(){handle = "skwak-ad-01", character="skwak-ad"}},
      {"F", new(){handle = "skwak-ad-02", character="skwak-ad"}},
      {"G", new(){handle = "skwak-top-01", character="skwak-top"}},
      {"H", new(){handle = "skwak-top-02", character="skwak-top"}},
      {"I", new(){handle = "baas-01", character="baas"}},
      {"J", new(){handle = "activists-01", character="activists"}}
    };
    return logs;
  }

  /// <summary>
  /// Throws unless the earned achievements are exactly the expected ones, in any order.
  /// </summary>
  private static void AssertAchievements(IReadOnlyCollection<string> expected, List<string> earned){
    // The order of the results is not part of what these tests check, so the match ignores order.
    if (!JankTest.SameContents(expected, earned)){
      // Both lists go into the message, so a failure shows the whole difference at once.
      throw new Exception($"expected [{string.Join(",", expected)}], got [{string.Join(",", earned)}]");
    }
  }

  /// <summary>
  /// Every area has at least one required level, so with nothing played or read no area may count
  /// as complete and nothing at all is expected.
  /// </summary>
  public static void TestEmptyHistory(){
    WorldList worldList = WorldListFixture();
    ILogContainer logs = LogsFixture();

    var earned = SteamAchievements.GetAchievements(new(){
        historyByLevel = new(),
        logsReadByHandle = new()
    }, worldList, logs);
    AssertAchievements(new List<string>(), earned);
  }

  /// <summary>
  /// World 1's only required level is 1.1, so clearing it alone should give AREA_COMPLETE_1.
  /// shardsCollected is empty, so no shard entry is expected.
  /// </summary>
  public static void TestWorld1Complete(){

    var earned = SteamAchievements.GetAchievements(new(){
        historyByLevel = new(){
          {"1.1",new PH{firstCompletion=1,shardsCollected=new()}}
        },
        logsReadByHandle = new()
    }, WorldListFixture(), LogsFixture());

    List<String> achievements = new(){"AREA_COMPLETE_1"};
    AssertAchievements(achievements, earned);
  }

  /// <summary>
  /// World 2 needs its two cost-0 levels, 2.1 and 2.2. Bonus levels 2.3 and 2.4 stay unplayed, so
  /// no bonus entry is expected.
  /// </summary>
  public static void TestWorld1And2Complete(){

    var earned = SteamAchievements.GetAchievements(new(){
        historyByLevel = new(){
          {"1.1",new PH{firstCompletion=1,shardsCollected=new()}},
          {"2.1",new PH{firstCompletion=1,shardsCollected=new()}},
          {"2.2",new PH{firstCompletion=1,shardsCollected=new()}}
        },
        logsReadByHandle = new()
    }, WorldListFixture(), LogsFixture());

    List<String> achievements = new(){"AREA_COMPLETE_1","AREA_COMPLETE_2"};
    AssertAchievements(achievements, earned);
  }

  /// <summary>
  /// Only the seven cost-0 levels are played, which is enough for all four area entries but none of
  /// the bonus ones.
  /// </summary>
  public static void TestAllWorldsComplete(){

    var earned = SteamAchievements.GetAchievements(new(){
        historyByLevel = new(){
          {"1.1",new PH{firstCompletion=1,shardsCollected=new()}},
          {"2.1",new PH{firstCompletion=1,shardsCollected=new()}},
          {"2.2",new PH{firstCompletion=1,shardsCollected=new()}},
          {"3.1",new PH{firstCompletion=1,shardsCollected=new()}},
          {"3.2",new PH{firstCompletion=1,shardsCollected=new()}},
          {"3.3",new PH{firstCompletion=1,shardsCollected=new()}},
          {"4.1",new PH{firstCompletion=1,shardsCollected=new()}}
        },
        logsReadByHandle = new()
    }, WorldListFixture(), LogsFixture());

    List<String> achievements = new(){
      "AREA_COMPLETE_1",
      "AREA_COMPLETE_2",
      "AREA_COMPLETE_3",
      "AREA_COMPLETE_4",
    };
    AssertAchievements(achievements, earned);
  }

  /// <summary>
  /// One bonus clear (2.3) should earn BONUS_ANY. With 2.2 unplayed there is no AREA_COMPLETE_2,
  /// and with 2.4 unplayed there is no BONUS_AREA_2.
  /// </summary>
  public static void TestBonusAny(){

    var earned = SteamAchievements.GetAchievements(new(){
        historyByLevel = new(){
          {"2.1",new PH{firstCompletion=1,shardsCollected=new()}},
          {"2.3",new PH{firstCompletion=1,shardsCollected=new()}}
        },
        logsReadByHandle = new()
    }, WorldListFixture(), LogsFixture());

    List<String> achievements = new(){"BONUS_ANY"};
    AssertAchievements(achievements, earned);
  }

  /// <summary>
  /// World 1 has a single bonus level, 1.2, so clearing 1.1 and 1.2 earns the area, any-bonus and
  /// per-area bonus entries together.
  /// </summary>
  public static void TestBonusWorld1(){
    List<string> achievements = new(){
      "AREA_COMPLETE_1",
      "BONUS_ANY",
      "BONUS_AREA_1",
    };


    var earned = SteamAchievements.GetAchievements(new(){
        historyByLevel = new(){
          {"1.1",new PH{firstCompletion=1,shardsCollected=new()}},
          {"1.2",new PH{firstCompletion=1,shardsCollected=new()}}
        },
        logsReadByHandle = new()
    }, WorldListFixture(), LogsFixture());
    AssertAchievements(achievements, earned);

  }

  /// <summary>
  /// A per-area bonus needs every bonus level of its area: the first call clears 2.3 but not 2.4,
  /// so BONUS_AREA_2 is withheld.
  /// </summary>
  public static void TestBonusWorldPartial(){
    List<string> achievements = new(){
      "AREA_COMPLETE_1",
      "BONUS_ANY",
      "BONUS_AREA_1",
    };

    var earned = SteamAchievements.GetAchievements(new(){
        historyByLevel = new(){
          {"1.1",new PH{firstCompletion=1,shardsCollected=new()}},
          {"1.2",new PH{firstCompletion=1,shardsCollected=new()}},
          {"2.1",new PH{firstCompletion=1,shardsCollected=new()}},
          {"2.3",new PH{firstCompletion=1,shardsCollected=new()}}
        },
        logsReadByHandle = new()
    }, WorldListFixture(), LogsFixture());
    AssertAchievements(achievements, earned);

    // Adding 2.4 completes world 2's bonus set, so BONUS_AREA_2 appears. AREA_COMPLETE_2 still
    // does not, because 2.2 is unplayed.
    achievements = new(){
      "AREA_COMPLETE_1",
      "BONUS_ANY",
      "BONUS_AREA_1",
      "BONUS_AREA_2"
    };

    earned = SteamAchievements.GetAchievements(new(){
        historyByLevel = new(){
          {"1.1",new PH{firstCompletion=1,shardsCollected=new()}},
          {"1.2",new PH{firstCompletion=1,shardsCollected=new()}},
          {"2.1",new PH{firstCompletion=1,shardsCollected=new()}},
          {"2.3",new PH{firstCompletion=1,shardsCollected=new()}},
          {"2.4",new PH{firstCompletion=1,shardsCollected=new()}}
        },
        logsReadByHandle = new()
    }, WorldListFixture(), LogsFixture());
    AssertAchievements(achievements, earned);
  }

  /// <summary>
  /// All 14 levels are played with minHits 0, which should earn every area and bonus entry plus
  /// both all-level entries. shardsCollected stays empty, so no shard entry is expected.
  /// </summary>
  public static void TestAllLevelsComplete(){

    PlayerSession session = new(){
      historyByLevel = new(){
        {"1.1",new PH{firstCompletion=1,shardsCollected=new(), minHits=0}},
        {"1.2",new PH{firstCompletion=1,shardsCollected=new(), minHits=0}},
        {"2.1",new PH{firstCompletion=1,shardsCollected=new(), minHits=0}},
        {"2.2",new PH{firstCompletion=1,shardsCollected=new(), minHits=0}},
        {"2.3",new PH{firstCompletion=1,shardsCollected=new(), minHits=0}},
        {"2.4",new PH{firstCompletion=1,shardsCollected=new(), minHits=0}},
        {"3.1",new PH{firstCompletion=1,shardsCollected=new(), minHits=0}},
        {"3.2",new PH{firstCompletion=1,shardsCollected=new(), minHits=0}},
        {"3.3",new PH{firstCompletion=1,shardsCollected=new(), minHits=0}},
        {"3.4",new PH{firstCompletion=1,shardsCollected=new(), minHits=0}},
        {"3.5",new PH{firstCompletion=1,shardsCollected=new(), minHits=0}},
        {"3.6",new PH{firstCompletion=1,shardsCollected=new(), minHits=0}},
        {"4.1",new PH{firstCompletion=1,shardsCollected=new(), minHits=0}},
        {"4.2",new PH{firstCompletion=1,shardsCollected=new(), minHits=0}}
      },
      logsReadByHandle = new()
    };

    List<string> achievements = new(){
      "AREA_COMPLETE_1",
      "AREA_COMPLETE_2",
      "AREA_COMPLETE_3",
      "AREA_COMPLETE_4",
      "BONUS_ANY",
      "BONUS_AREA_1",
      "BONUS_AREA_2",
      "BONUS_AREA_3",
      "BONUS_AREA_4",
      "ALL_LEVELS_COMPLETE",
      "ALL_LEVELS_NOHIT"
    };

    var earned = SteamAchievements.GetAchievements(session, WorldListFixture(), LogsFixture());
    AssertAchievements(achievements, earned);

    // Raising one level's minHits from 0 to 1 must drop only ALL_LEVELS_NOHIT. The record is read,
    // changed and stored back, which updates the dictionary whether PH is a struct or a class.
    PH history = session.historyByLevel["2.1"];
    history.minHits = 1;
    session.historyByLevel["2.1"] = history;
    // The same session is reused, so this call differs from the first only in that one minHits
    // value.
    earned = SteamAchievements.GetAchievements(session, WorldListFixture(), LogsFixture());

    achievements = new(){
      "AREA_COMPLETE_1",
      "AREA_COMPLETE_2",
      "AREA_COMPLETE_3",
      "AREA_COMPLETE_4",
      "BONUS_ANY",
      "BONUS_AREA_1",
      "BONUS_AREA_2",
      "BONUS_AREA_3",
      "BONUS_AREA_4",
      "ALL_LEVELS_COMPLETE"
    };
    AssertAchievements(achievements, earned);
  }

  /// <summary>
  /// Five of 16 shards (shard1, 2, 5, 6 and 8) is about 31%, which should reach SHARDS_P25 but not
  /// SHARDS_P50. World 1's only shard is taken, giving SHARDS_AREA_1, while world 2 has 4 of 7, so
  /// SHARDS_AREA_2 is withheld.
  /// </summary>
  public static void TestShardsBasic(){
    List<string> achievements = new(){
      "AREA_COMPLETE_1",
      "BONUS_ANY",
      "BONUS_AREA_1",
      "BONUS_AREA_2",
      "SHARDS_BASIC",
      "SHARDS_P25",
      "SHARDS_AREA_1"
    };

    var earned = SteamAchievements.GetAchievements(new(){
        historyByLevel = new(){
          {"1.1",new PH{firstCompletion=1,shardsCollected=new()}},
          {"1.2",new PH{firstCompletion=1,shardsCollected=new(){"shard1"}}},
          {"2.1",new PH{firstCompletion=1,shardsCollected=new(){"shard2"}}},
          {"2.3",new PH{firstCompletion=1,shardsCollected=new(){"shard5"}}},
          {"2.4",new PH{firstCompletion=1,shardsCollected=new(){"shard6","shard8"}}}
        },
        logsReadByHandle = new()
    }, WorldListFixture(), LogsFixture());
    AssertAchievements(achievements, earned);
  }

  /// <summary>
  /// Adding shard9, shard12 and shard13 makes 8 of 16, exactly 50%, which should reach SHARDS_P50.
  /// World 3 then has 3 of 7, so SHARDS_AREA_3 is withheld.
  /// </summary>
  public static void TestShardsP50(){
    List<string> achievements = new(){
      "AREA_COMPLETE_1",
      "BONUS_ANY",
      "BONUS_AREA_1",
      "BONUS_AREA_2",
      "SHARDS_BASIC",
      "SHARDS_P25",
      "SHARDS_P50",
      "SHARDS_AREA_1"
    };

    var earned = SteamAchievements.GetAchievements(new(){
        historyByLevel = new(){
          {"1.1",new PH{firstCompletion=1,shardsCollected=new()}},
          {"1.2",new PH{firstCompletion=1,shardsCollected=new(){"shard1"}}},
          {"2.1",new PH{firstCompletion=1,shardsCollected=new(){"shard2"}}},
          {"2.3",new PH{firstCompletion=1,shardsCollected=new(){"shard5"}}},
          {"2.4",new PH{firstCompletion=1,shardsCollected=new(){"shard6","shard8"}}},
          {"3.1",new PH{firstCompletion=1,shardsCollected=new(){"shard9"}}},
          {"3.4",new PH{firstCompletion=1,shardsCollected=new(){"shard12","shard13"}}}
        },
        logsReadByHandle = new()
    }, WorldListFixture(), LogsFixture());
    AssertAchievements(achievements, earned);
  }

  /// <summary>
  /// All 16 shards are collected, but the shardless levels 3.2, 3.5 and 4.1 are unplayed. So
  /// SHARDS_AREA_3 and SHARDS_AREA_4 are expected while AREA_COMPLETE_3, AREA_COMPLETE_4 and
  /// BONUS_AREA_3 are not, which shows shard entries depend on shards alone.
  /// </summary>
  public static void TestShardsP100(){

    string[] achievements = new [] {
      "AREA_COMPLETE_1",
      "AREA_COMPLETE_2",
      "BONUS_ANY",
      "BONUS_AREA_1",
      "BONUS_AREA_2",
      "BONUS_AREA_4",
      "SHARDS_BASIC",
      "SHARDS_P25",
      "SHARDS_P50",
      "SHARDS_P100",
      "SHARDS_AREA_1",
      "SHARDS_AREA_2",
      "SHARDS_AREA_3",
      "SHARDS_AREA_4"
    };

    var earned = SteamAchievements.GetAchievements(new(){
        historyByLevel = new(){
          {"1.1",new PH{firstCompletion=1,shardsCollected=new()}},
          {"1.2",new PH{firstCompletion=1,shardsCollected=new(){"shard1"}}},
          {"2.1",new PH{firstCompletion=1,shardsCollected=new(){"shard2"}}},
          {"2.2",new PH{firstCompletion=1,shardsCollected=new(){"shard3","shard4"}}},
          {"2.3",new PH{firstCompletion=1,shardsCollected=new(){"shard5"}}},
          {"2.4",new PH{firstCompletion=1,shardsCollected=new(){"shard6","shard7","shard8"}}},
          {"3.1",new PH{firstCompletion=1,shardsCollected=new(){"shard9"}}},
          {"3.3",new PH{firstCompletion=1,shardsCollected=new(){"shard10"}}},
          {"3.4",new PH{firstCompletion=1,shardsCollected=new(){"shard11","shard12","shard13"}}},
          {"3.6",new PH{firstCompletion=1,shardsCollected=new(){"shard14","shard15"}}},
          {"4.2",new PH{firstCompletion=1,shardsCollected=new(){"shard16"}}}
        },
        logsReadByHandle = new()
    }, WorldListFixture(), LogsFixture());
    AssertAchievements(achievements, earned);
  }

  /// <summary>
  /// Every call here has an empty history, so any entry must come from logs alone. worldList and
  /// logs are built once and shared by all six calls.
  /// </summary>
  public static void TestLogsAll(){

    // Based on alphabetical order in logsFixture
    List<string> handles = new(){"beckett-01"};
    List<string> utrien = new(){"utrien-01","utrien-02"};
    // LOGS_SKWAK should need all five logs of tarsk, skwak-ad and skwak-top together.
    List<string> tarsk = new(){"skwak-tarsk-01","skwak-ad-01","skwak-ad-02","skwak-top-01","skwak-top-02"};
    // Baas and activists earn no entry of their own in these expectations; they count only toward
    // LOGS_ALL.
    List<string> baasActivists = new(){"baas-01","activists-01"};

    WorldList worldList = WorldListFixture();
    ILogContainer logs = LogsFixture();

    var earned = SteamAchievements.GetAchievements(new(){
        historyByLevel = new(),
        logsReadByHandle = handles
    }, worldList, logs);
    // beckett has a single log, so reading it completes that character.
    AssertAchievements(new List<string>{"LOGS_BECKETT"}, earned);

    earned = SteamAchievements.GetAchievements(new(){
        historyByLevel = new(),
        logsReadByHandle = utrien
    }, worldList, logs);
    // utrien has two logs, and both are read here.
    AssertAchievements(new List<string>{"LOGS_UTRIEN"}, earned);

    earned = SteamAchievements.GetAchievements(new(){
        historyByLevel = new(),
        logsReadByHandle = tarsk
    }, worldList, logs);
    AssertAchievements(new List<string>{"LOGS_SKWAK"}, earned);

    // Dropping skwak-tarsk-01 leaves all four skwak-ad and skwak-top logs read, yet nothing is
    // expected, so tarsk's one log is required for LOGS_SKWAK.
    List<string> theRestOfTarsk = new(tarsk);
    theRestOfTarsk.RemoveAt(0);
    earned = SteamAchievements.GetAchievements(new(){
        historyByLevel = new(),
        logsReadByHandle = theRestOfTarsk
    }, worldList, logs);
    AssertAchievements(new List<string>(), earned);

    // The four lists share no handle, so Union keeps all 10, every log in the fixture, and that
    // should add LOGS_ALL.
    List<string> fullCharacters = handles.Union(utrien).Union(tarsk).Union(baasActivists).ToList();
    earned = SteamAchievements.GetAchievements(new(){
        historyByLevel = new(),
        logsReadByHandle = fullCharacters
    }, worldList, logs);
    AssertAchievements(new List<string>{"LOGS_BECKETT","LOGS_UTRIEN","LOGS_SKWAK","LOGS_ALL"}, earned);

    // Nine of the 10 logs, without activists-01, keep the three character entries but should
    // withhold LOGS_ALL.
    List<string> halfCharacters = handles.Union(utrien).Union(tarsk).ToList();
    halfCharacters.Add(baasActivists[0]);
    earned = SteamAchievements.GetAchievements(new(){
        historyByLevel = new(),
        logsReadByHandle = halfCharacters
    }, worldList, logs);
    AssertAchievements(new List<string>{"LOGS_BECKETT","LOGS_UTRIEN","LOGS_SKWAK"}, earned);
  }

}

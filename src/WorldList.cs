/*
 * Holds the ordered worlds and levels as an asset loaded once from Resources by Get, which then
 * calls Init to build lookup tables by level id, scene name and world index. Init splits each
 * world's levels into regular ones (unlockCost zero or less) and unlockable ones, and collects
 * every shard id into one set. Progression queries follow only the regular lists, while level
 * lookups and GetLevelIndex also see unlockables. The tables are non-serialized, so they are
 * filled only by Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public struct Level
{
    public SceneRef sceneRef;
    /// <summary>
    /// A level's id is its scene asset's GUID, so every id-keyed table relies on it being unique.
    /// </summary>
    public string id => sceneRef.assetGuid;
    public string levelName; // nicer title
    public string[] shards;

    public int unlockCost;

    public static Level Default()
    {
      return new Level
      {
        levelName = "Unknown Level",
        shards = new string[0],
      };
    }

    /// <summary>
    /// A blank or whitespace-only levelName falls back to the scene's name.
    /// </summary>
    public string Name()
    {
      if (!string.IsNullOrWhiteSpace(levelName))
      {
        return levelName;
      }
      return sceneRef.GetSceneName();
    }

    /// <summary>
    /// Only a prefix of exactly two digits followed by a dash is removed, so "1-Intro" and
    /// "001-Intro" come back unchanged.
    /// </summary>
    public static string StripOrderingPrefix(string name)
    {
      // 01-Fancy Level Name -> Fancy Level Name
      if (name.Length >= 3 && char.IsDigit(name[0]) && char.IsDigit(name[1]) && name[2] == '-')
      {
        return name[3..];
      }

      return name;
    }
}

[Serializable]
public struct World
{
    public string title;
    public Color color;
    public Level[] levels;

    /// <summary>
    /// Counts shard entries across all of the world's levels, regular or unlockable.
    /// </summary>
    public int shardCount => levels.Sum(l => l.shards.Length);
}

[CreateAssetMenu(fileName = "WorldList", menuName = "ScriptableObjects/Menus/WorldList", order = 1)]
public class WorldList : ScriptableObject
{
  const string ResourcePath = "Settings/WorldList";

    public World[] worlds;
    private static WorldList _instance;

    [NonSerialized] private readonly Dictionary<string, Level> _levelsById = new Dictionary<string, Level>();
    [NonSerialized] private readonly Dictionary<string, Level> _levelsBySceneName = new Dictionary<string, Level>();
    [NonSerialized] private readonly Dictionary<string, int> _worldsByLevelId = new Dictionary<string, int>();
    [NonSerialized] private readonly Dictionary<int, List<Level>> _regularLevelsByWorld = new Dictionary<int, List<Level>>();
    [NonSerialized] private readonly Dictionary<int, List<Level>> _unlockableLevelsByWorld = new Dictionary<int, List<Level>>();
    [NonSerialized] private readonly HashSet<string> _allShards = new HashSet<string>();

    // Return the singleton instance of the world list asset.
    public static WorldList Get()
    {
      // Loads and initializes lazily on the first call; a missing asset throws instead of
      // returning null.
      if (_instance == null)
      {
        _instance = Resources.Load<WorldList>(ResourcePath);

        if (_instance == null)
        {
          throw new Exception($"unable to load WorldList from {ResourcePath}");
        }
        _instance.Init();
      }
      return _instance;
    }

    /// <summary>
    /// Must run once per instance. Dictionary.Add throws on a key already present, so a second
    /// call, or two levels sharing an id or scene name, raises an exception.
    /// </summary>
    public void Init()
    {
      for (int i = 0; i < worlds.Length; i++)
      {
        var world = worlds[i];
        var regularLevels = new List<Level>();
        var unlockableLevels = new List<Level>();

        foreach (var level in world.levels)
        {
          _levelsById.Add(level.id, level);
          _levelsBySceneName.Add(level.sceneRef.GetSceneName(), level);
          _worldsByLevelId.Add(level.id, i);

          if (level.unlockCost > 0)
          {
            unlockableLevels.Add(level);
          }
          else
          {
            regularLevels.Add(level);
          }

          foreach (var shard in level.shards)
          {
            _allShards.Add(shard);
          }
        }

        // Every world index gets an entry in both tables even when a list is empty, so lookups for
        // indices 0 to worlds.Length-1 never miss.
        _regularLevelsByWorld[i] = regularLevels;
        _unlockableLevelsByWorld[i] = unlockableLevels;
      }
    }

    // The next regular level after the given level, if any; may be in another world.
    private SceneRef? NextLevel(string id)
    {
      if (!_worldsByLevelId.TryGetValue(id, out int worldIndex))
      {
        return null;
      }

      List<Level> regularLevels = _regularLevelsByWorld[worldIndex];
      int levelIndex = Util.FindIndex(regularLevels, lvl => lvl.id == id);
      // Unlockable levels are not in the regular list, so they have no next level and yield null.
      if (levelIndex < 0)
      {
        return null;
      }

      int nextLevelIndex = levelIndex + 1;
      if (nextLevelIndex < regularLevels.Count)
      {
        // next level is within the same world
        return regularLevels[nextLevelIndex].sceneRef;
      }

      int? fromWorld = GetWorldForLevel(id);
      if (fromWorld == null)
      {
        return null;
      }

      // Suppose world 0 has regular levels [A, B], world 1 has only unlockables, and world 2 has
      // [C]. From B, index 2 is past the end, world 1 is skipped, and C is returned.
      int nextWorldIndex = fromWorld.Value + 1;
      // Worlds holding only unlockable levels are skipped.
      while (nextWorldIndex < worlds.Length && _regularLevelsByWorld[nextWorldIndex].Count == 0)
      {
        nextWorldIndex++;
      }
      if (nextWorldIndex < worlds.Length)
      {
        // next level is the first regular level of the next world that has one
        return _regularLevelsByWorld[nextWorldIndex][0].sceneRef;
      }

      // no more levels
      return null;
    }

    /// <summary>
    /// Try-pattern wrapper over the nullable overload; next is default when this returns false.
    /// </summary>
    public bool NextLevel(string id, out SceneRef next)
    {
      SceneRef? res = NextLevel(id);
      if (res != null)
      {
        next = res.Value;
        return true;
      }
      next = default;
      return false;
    }

    public bool IsLastLevel(string levelId)
    {
        // Requires the final world to hold a regular level, since Last() throws on an empty list.
        // Unlockable levels never count as last.
        var last = _regularLevelsByWorld[worlds.Length - 1].Last();
        return last.id == levelId;
    }

    public int? GetWorldForLevel(string levelId)
    {
      if (_worldsByLevelId.TryGetValue(levelId, out int worldIndex))
      {
        return worldIndex;
      }

      return null;
    }

    public bool GetWorldForLevel(string levelId, out int worldIndex)
    {
      // Null is checked before the lookup because Dictionary.TryGetValue throws on a null key.
      if (levelId == null)
      {
        worldIndex = -1;
        return false;
      }
      return _worldsByLevelId.TryGetValue(levelId, out worldIndex);
    }

    public Level? GetLevel(string levelId)
    {
      if (_levelsById.TryGetValue(levelId, out Level level))
      {
        return level;
      }

      return null;
    }

    // Get the level for the given id. Includes unlockable levels.
    public bool GetLevel(string levelId, out Level level)
    {
      return _levelsById.TryGetValue(levelId, out level);
    }

    // Get the level for the given scene name (scene name only, not path).
    public bool GetLevelBySceneName(string sceneName, out Level level)
    {
      return _levelsBySceneName.TryGetValue(sceneName, out level);
    }

    public int GetLevelShardCount(string levelId)
    {
      var level = GetLevel(levelId);
      // An unknown id counts as zero shards.
      if (level == null) return 0;

      return level.Value.shards.Length;
    }

    public bool EndOfArea(string levelId)
    {
      if (!_worldsByLevelId.TryGetValue(levelId, out int worldIndex))
      {
        return false;
      }

      var worldLevels = _regularLevelsByWorld[worldIndex];
      // True only for the last regular level of its world; an unlockable level never ends an area.
      return levelId == worldLevels.Last().id;
    }

    // Return a string indicating the "Sequence" of the level in the world as (world#).(level#)
    // This is returned as a string as levels can re-order around in the future and we should not
    // use this to track anything important.
    public string GetSequenceString(string levelId)
    {
      int? world = GetWorldForLevel(levelId);
      if (world == null || world < 0)
      {
        return "?.?";
      }

      if (!GetLevelIndex(levelId, out int level) || level < 0)
      {
        return "?.?";
      }

      // Both indices are zero-based, so world index 1 with level index 2 gives "2.3".
      return $"{world + 1}.{level + 1}";
    }

    public bool GetLevelIndex(string levelId, out int res)
    {
      res = -1;

      if (!_worldsByLevelId.TryGetValue(levelId, out int worldIndex))
      {
        return false;
      }

      // check the normal levels first
      List<Level> regularLevels = _regularLevelsByWorld[worldIndex];
      int regularIndex = Util.FindIndex(regularLevels, lvl => lvl.id == levelId);
      if (regularIndex >= 0)
      {
        res = regularIndex;
        return true;
      }

      // check unlockables
      var unlockableLevels = _unlockableLevelsByWorld[worldIndex];
      int unlockableIndex = Util.FindIndex(unlockableLevels, lvl => lvl.id == levelId);
      if (unlockableIndex >= 0)
      {
        // Unlockables are numbered after the regular levels. With 3 regular levels, the unlockable
        // at position 1 gets index 4.
        res = regularLevels.Count + unlockableIndex;
        return true;
      }

      return false;
    }

    public bool IsLevelScene(string scenePath)
    {
      foreach (var world in worlds)
      {
        foreach (var level in world.levels)
        {
          // Scans every level linearly, including unlockables, and accepts either the full asset
          // path or the bare scene name.
          if (level.sceneRef.assetPath == scenePath ||
              level.sceneRef.GetSceneName() == scenePath)
          {
            return true;
          }
        }
      }

      return false;
    }

    public IEnumerable<Level> RegularLevels(int world)
    {
      return _regularLevelsByWorld[world];
    }

    public bool FirstLevel(int world, out string levelId)
    {
      // Returns false only for a world index past the end.
      if (world >= worlds.Length)
      {
        levelId = null;
        return false;
      }

      levelId = _regularLevelsByWorld[world].First().id;
      return true;
    }

    public IEnumerable<Level> UnlockableLevels(int world) 
    {
      // Init gives both tables the same keys, so any world index outside the list yields an empty
      // sequence.
      if (!_regularLevelsByWorld.ContainsKey(world))
      {
        return Enumerable.Empty<Level>();
      }

      return _unlockableLevelsByWorld[world];
    }

    public int TotalShards()
    {
      // Counts shard entries as listed, so a shard id that appears in two levels counts twice,
      // unlike the deduplicated set used for filtering.
      return worlds.Sum(w => w.levels.Sum(lvl => lvl.shards.Length));
    }

    // Master count of standard levels only (does NOT include unlockables).
    public int TotalStandardLevels()
    {
      return worlds.Sum(w => w.levels.Count(lvl => lvl.unlockCost == 0));
    }
    public int TotalBonusLevels()
    {
      return worlds.Sum(w => w.levels.Count(lvl => lvl.unlockCost > 0));
    }

    // Keep only shards that belong to a level in this world list.
    public void FilterWorldShards(HashSet<string> shards)
    {
      // Changes the caller's set in place, dropping any shard id that no level lists.
      shards.IntersectWith(_allShards);
    }
}

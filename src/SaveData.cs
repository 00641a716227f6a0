using System;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Saves are UTF-8 JSON with a version field. Their path depends on the platform and, optionally,
/// on the Steam user.
/// </summary>
public static class SaveData
{
    // for testing purposes:
    // these need to be accessible
    public static string saveFile = DefaultSaveFile;
    private const string DefaultSaveFile = "savedata0";

    // we need to pass this along to the load/save methods because it's apparently
    // not accessible from netstandard... lmao?
    private static ulong? _steamUserId;

    /// <summary>
    /// Used only to read the version field before picking a concrete format.
    /// </summary>
    public struct Wrapper
    {
        public string version;
    }

    // high-level abstraction: translates back/forth from PlayerSession
    // from/into some serialized form

    public static PlayerSession ToPlayerSession(byte[] data)
    {
        // at the moment, every save data version is json encoded
        try
        {
            var s = Encoding.UTF8.GetString(data);
            var w = JsonConvert.DeserializeObject<Wrapper>(s);

            // Unknown or missing versions return null, the same as a JSON error. A V0 save is
            // always migrated on load, and the next save writes V1.
            return w.version switch
            {
                SaveDataV0.Version => SaveDataV1.FromSaveDataV0(SaveDataV0.FromJson(s)).ToPlayerSession(), // migrate v0 -> v1
                SaveDataV1.Version => SaveDataV1.FromJson(s).ToPlayerSession(),
                _ => null
            };
        }
        catch (JsonException e)
        {
            Debug.Log($"JSON exception while decoding savedata: {e}");
            return null;
        }
    }

    /// <summary>
    /// Always writes the latest format.
    /// </summary>
    public static byte[] ToSerialized(PlayerSession ps)
    {
        return Encoding.UTF8.GetBytes(SaveDataV1.FromPlayerSession(ps).ToJson());
    }

    // low-level abstraction: reads/writes to file in raw bytes

    private static string SaveDataParentDir()
    {
        var p = CanonicalPersistentDataPath();
        
        if (_steamUserId != null)
        {
            // With a Steam user set, saves go to per-user subfolders, so each account keeps a
            // separate save.
            p = System.IO.Path.Join(p, "steam", _steamUserId.Value.ToString());
        }

        return p;
    }

    public static string SaveDataPath()
    {
        return System.IO.Path.Join(SaveDataParentDir(), saveFile);
    }

    // "sanitized" means "remove the cruft that Unity bakes into this path on some platforms"
    // we use this path to ensure compatibility with old save data, as you will see
    public static string CanonicalPersistentDataPath()
    {
        // Only Mac paths are rewritten. Other platforms use the Unity path unchanged.
        if (GameManager.Get().GetPlatform() != GameManager.Platform.Mac)
            return Application.persistentDataPath;
        
        var p = Application.persistentDataPath;
        // Only this one folder name is replaced; any other Mac path passes through unchanged.
        if (p.Contains("games.talsavio.StereoBoy"))
        {
            p = p.Replace("games.talsavio.StereoBoy", "TalsaVio Games/Stereo Boy");
        }

        return p;
    }

    // Note: it's not really safe to call this while a Save/Load is in-progress (even though we have our own
    // JS-accurate file-move routine, there's no way to *copy* directories with System.IO...). it should
    // only be run before first Load at program startup.
    public static void EnsureCanonicalPersistentDataPath()
    {
        if (GameManager.Get().GetPlatform() != GameManager.Platform.Mac)
            return;
        
        // don't use the cruft if not needed
        var dirty = Application.persistentDataPath;
        // When no rename applies, canonical equals dirty and nothing moves.
        var canonical = CanonicalPersistentDataPath();

        if (canonical == dirty)
        {
            Debug.Log("Mac data path uses canonical variant...");
            return;
        }

        // When both folders exist, neither is touched, so no data is overwritten.
        if (System.IO.Directory.Exists(canonical))
        {
            Debug.LogError($"unexpected Mac data path: `{canonical}` exists, but `{dirty}` is actual persistent data path");
            return;
        }

        if (System.IO.Directory.Exists(dirty))
        {
            Debug.Log("Mac data path uses non-canonical variant, moving data to canonical path...");
            // I tried to avoid using the copy routine, but this is bad API design
            Util.CopyDirRecursive(dirty, canonical);
            // The old folder is deleted only after the copy returns.
            System.IO.Directory.Delete(dirty, true);
        }
        else
        {
            Debug.Log("Mac data path uses non-canonical variant, creating canonical path...");
            System.IO.Directory.CreateDirectory(canonical);
        }
    }

    public static void UseSteamSaveDir(ulong steamUserId)
    {
        _steamUserId = steamUserId;
    }

    public static void PersistSync(byte[] data)
    {
        var parentDir = SaveDataParentDir();
        // The per-user Steam folder may not exist yet on the first save.
        if (!System.IO.Directory.Exists(parentDir))
            System.IO.Directory.CreateDirectory(parentDir);

        System.IO.File.WriteAllBytes(SaveDataPath(), data);
    }

    public static void PersistSync(PlayerSession ps)
    {
        PersistSync(ToSerialized(ps));
    }

    // ReSharper disable once MemberCanBePrivate.Global
    public static byte[] LoadSync()
    {
        var path = SaveDataPath();

        // A missing file returns null, so loading treats it like undecodable data.
        if (!System.IO.File.Exists(path))
            return null;

        return System.IO.File.ReadAllBytes(path);
    }

    public static void ClearSync()
    {
        var dest = SaveDataPath();
        if (System.IO.File.Exists(dest))
            System.IO.File.Delete(dest);
    }

    // logs the path to the save file for debugging purposes
    // accessible from the debug console
    public static void LogDataPath()
    {
        Debug.Log(SaveDataPath());
    }

    public static string CreateBackup()
    {
        var backupDir = SaveDataParentDir();
        var prefix = $"{saveFile}.";
        var suffix = ".bak";
        // The backup name has the form "<saveFile>.<free datestamp>.bak" in the same folder as the
        // save.
        var backupName = Util.GetFreeDatestampedFilename(backupDir, prefix, suffix);
        var backupPath = System.IO.Path.Join(backupDir, backupName);

        // Copies the current save file, so it must exist; overwrite covers a name collision.
        System.IO.File.Copy(SaveDataPath(), backupPath, true);

        return backupPath;
    }
}

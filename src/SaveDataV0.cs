/*
 * Legacy save layout, read only so it can be migrated to V1. FromJson replaces missing collections
 * and settings with empty values or defaults. It also defines the V0 mouse-sensitivity scale that
 * the migration rescales from.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public struct SaveDataV0
{
    public const string Version = "SaveDataV0";

    public string version;
    public Dictionary<string, PlayerSession.LevelHistory> levelHistory;
    public List<string> unlockedLevels;
    // 4 most recent
    // first entry is most recently played
    public List<string> recentlyPlayed;
    public List<string> logsReadByHandle;

    public SettingsV0? settings;

    /// <summary>
    /// Stored settings of 0, 0.5 and 1 stand for these min, mid and max values; on X that is
    /// 0.0075, 0.015 and 0.03.
    /// </summary>
    public static readonly Vector2 MouseSensitivityMid = new(0.015f, 0.0075f);
    public static readonly Vector2 MouseSensitivityMin = 0.5f * MouseSensitivityMid;
    public static readonly Vector2 MouseSensitivityMax = 2f * MouseSensitivityMid;

    public struct SettingsV0
    {
        public int qualityLevel;
        public float volumeMusic;
        public float volumeSfx;

        // gameplay parameters
        public int playerHealth;

        // gamepad
        public bool gamepadCameraInvertX;
        public bool gamepadCameraInvertY;
        public float gamepadCameraSensitivityX;
        public float gamepadCameraSensitivityY;

        // mouse
        public bool mouseCameraInvertX;
        public bool mouseCameraInvertY;
        public float mouseCameraSensitivityX;
        public float mouseCameraSensitivityY;

        /// <summary>
        /// Fields not listed stay at zero or false. Mouse sensitivity 0.5 is the midpoint of the V0
        /// scale.
        /// </summary>
        public static SettingsV0 Default()
        {
            return new SettingsV0
            {
                qualityLevel = 0,
                volumeMusic = 1f,
                volumeSfx = 1f,
                playerHealth = 3,
                mouseCameraSensitivityX = 0.5f,
                mouseCameraSensitivityY = 0.5f
            };
        }
    }

    public string ToJson()
    {
        return JsonConvert.SerializeObject(this);
    }

    public static SaveDataV0 FromJson(string json)
    {
        // Any field absent from the JSON comes back null here and is filled in by the lines below.
        var x = JsonConvert.DeserializeObject<SaveDataV0>(json);

        x.levelHistory ??= new Dictionary<string, PlayerSession.LevelHistory>();
        x.unlockedLevels ??= new List<string>();
        x.recentlyPlayed ??= new List<string>();
        x.logsReadByHandle ??= new List<string>();
        x.settings ??= SettingsV0.Default();

        return x;
    }
}

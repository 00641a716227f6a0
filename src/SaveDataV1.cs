/*
 * Current save format and its conversions. Loading decodes JSON with FromJson, or builds the
 * record from an older V0 file with FromSaveDataV0, then calls ToPlayerSession. Saving goes the
 * other way, through FromPlayerSession and then ToJson. The migration rescales the single V0 mouse
 * sensitivity twice, once onto the Windows range in CameraController and once onto the Mac range.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public struct SaveDataV1
{
    public const string Version = "SaveDataV1";

    public string version;

    /// <summary>
    /// Named levelHistory in V0; FromSaveDataV0 carries the contents across under this name.
    /// </summary>
    public Dictionary<string, PlayerSession.LevelHistory> historyByLevel;
    public List<string> unlockedLevels;
    // 4 most recent
    // first entry is most recently played
    public List<string> recentlyPlayed;
    public List<string> logsReadByHandle;

    public PlayerSession.Settings? settings;

    public static SaveDataV1 FromJson(string json)
    {
        var x = JsonConvert.DeserializeObject<SaveDataV1>(json);

        x.historyByLevel ??= new Dictionary<string, PlayerSession.LevelHistory>();
        x.unlockedLevels ??= new List<string>();
        x.recentlyPlayed ??= new List<string>();
        x.logsReadByHandle ??= new List<string>();
        // As in V0, missing settings fall back to Default() and not zeros.
        x.settings ??= PlayerSession.Settings.Default();

        return x;
    }

    public string ToJson()
    {
        return JsonConvert.SerializeObject(this);
    }

    /// <summary>
    /// Only the history dictionary is copied. The three lists and the settings value are assigned
    /// directly, so this record shares list instances with the session.
    /// </summary>
    public static SaveDataV1 FromPlayerSession(PlayerSession ps)
    {
        return new SaveDataV1
        {
            version = Version,
            historyByLevel = new Dictionary<string, PlayerSession.LevelHistory>(ps.historyByLevel),
            unlockedLevels = ps.unlockedLevels,
            recentlyPlayed = ps.recentlyPlayed,
            logsReadByHandle = ps.logsReadByHandle,
            settings = ps.settings
        };
    }

    /// <summary>
    /// Copies every collection, so the returned session shares no collection with this record. Null
    /// settings, possible only when FromJson was bypassed, fall back to Default().
    /// </summary>
    public PlayerSession ToPlayerSession()
    {
        return new PlayerSession
        {
            historyByLevel = new Dictionary<string, PlayerSession.LevelHistory>(historyByLevel),
            unlockedLevels = new List<string>(unlockedLevels),
            recentlyPlayed = new List<string>(recentlyPlayed),
            logsReadByHandle = new List<string>(logsReadByHandle),
            settings = settings ?? PlayerSession.Settings.Default(),
        };
    }

    /// <summary>
    /// History, lists and non-mouse settings carry over as they are. The collection constructors
    /// throw on null, so the V0 record must already have its gaps filled, as SaveDataV0.FromJson
    /// does.
    /// </summary>
    public static SaveDataV1 FromSaveDataV0(SaveDataV0 old)
    {
        // migrate mouse orbit sensitivity
        var x = old.settings ?? SaveDataV0.SettingsV0.Default();
        // Packs both axes so each one is mapped independently against its own min, mid and max.
        var vV0 = new Vector2(x.mouseCameraSensitivityX, x.mouseCameraSensitivityY);
        var vMigratedWindows = MigrateSensitivitySetting(
            SaveDataV0.MouseSensitivityMin,
            SaveDataV0.MouseSensitivityMid,
            SaveDataV0.MouseSensitivityMax,
            CameraController.MouseOrbitSensitivityWindowsMin,
            CameraController.MouseOrbitSensitivityWindowsMid,
            CameraController.MouseOrbitSensitivityWindowsMax,
            vV0);
        var vMigratedMac = MigrateSensitivitySetting(
            SaveDataV0.MouseSensitivityMin,
            SaveDataV0.MouseSensitivityMid,
            SaveDataV0.MouseSensitivityMax,
            CameraController.MouseOrbitSensitivityMacMin,
            CameraController.MouseOrbitSensitivityMacMid,
            CameraController.MouseOrbitSensitivityMacMax,
            vV0);

        return new SaveDataV1
        {
            version = Version,
            historyByLevel = new Dictionary<string, PlayerSession.LevelHistory>(old.levelHistory),
            unlockedLevels = new List<string>(old.unlockedLevels),
            recentlyPlayed = new List<string>(old.recentlyPlayed),
            logsReadByHandle = new List<string>(old.logsReadByHandle),

            settings = new PlayerSession.Settings
            {
                qualityLevel = x.qualityLevel,
                volumeMusic = x.volumeMusic,
                volumeSfx = x.volumeSfx,

                playerHealth = x.playerHealth,

                gamepadCameraInvertX = x.gamepadCameraInvertX,
                gamepadCameraInvertY = x.gamepadCameraInvertY,
                gamepadCameraSensitivityX = x.gamepadCameraSensitivityX,
                gamepadCameraSensitivityY = x.gamepadCameraSensitivityY,

                mouseCameraInvertX = x.mouseCameraInvertX,
                mouseCameraInvertY = x.mouseCameraInvertY,
                windowsMouseCameraSensitivityX = vMigratedWindows.x,
                windowsMouseCameraSensitivityY = vMigratedWindows.y,
                macMouseCameraSensitivityX = vMigratedMac.x,
                macMouseCameraSensitivityY = vMigratedMac.y,
            }
        };
    }

    /// <summary>
    /// Works in two steps. First each axis of the 0 to 1 V0 setting becomes a raw sensitivity on
    /// the V0 scale. Then VecUtil.TwoSegmentInverseLerp places that raw value on the target
    /// min/mid/max scale. For example, a setting of 0.5 becomes the raw V0 mid, (0.015, 0.0075),
    /// before the target mapping.
    /// </summary>
    private static Vector2 MigrateSensitivitySetting(
        Vector2 minV0, Vector2 midV0, Vector2 maxV0,
        Vector2 minTarget, Vector2 midTarget, Vector2 maxTarget,
        Vector2 settingV0
    )
    {
        return VecUtil.TwoSegmentInverseLerp(minTarget, midTarget, maxTarget,
            new Vector2(
                TwoSegmentLerpV0(minV0.x, midV0.x, maxV0.x, settingV0.x),
                TwoSegmentLerpV0(minV0.y, midV0.y, maxV0.y, settingV0.y)
            ));
    }

    /// <summary>
    /// Piecewise mapping: 0 to 0.5 spans min to mid, and 0.5 to 1 spans mid to max. With X values
    /// 0.0075/0.015/0.03, a = 0.25 gives 0.01125 and a = 0.75 gives 0.0225. Exactly 0.5 returns mid
    /// directly. Mathf.Lerp clamps its factor, so inputs below 0 or above 1 stick at min or max.
    /// </summary>
    private static float TwoSegmentLerpV0(float min, float mid, float max, float a)
    {
        if (a < 0.5f)
            return Mathf.Lerp(min, mid, 2f * a);
        else if (a > 0.5f)
            return Mathf.Lerp(mid, max, 2f * a - 1f);
        else
            return mid;
    }
}

/*
 * Holds build settings read as JSON from the "BuildConfig" text resource. It falls back to a
 * development default when that resource is absent, and names the build variant from the Steam and
 * demo flags.
 */
using Newtonsoft.Json;
using UnityEngine;

public struct BuildConfig {
    public enum RunMode {
        Standard = 0,
        SceneLoadStressTest
    }

    public string version;
    public uint? steamAppId;
    public bool demo;
    public bool enableBuildOverlay;
    public bool enableDebug;
    public bool enableCrashReporter;
    public bool enableAnalytics;
    public bool enableMetricsLog;
    public RunMode runMode;

    const string ResourcePath = "BuildConfig";

    public static BuildConfig Default() {
        // The version is the current date in yyyyMMdd form followed by ".dev". Fields not set
        // here, such as demo and steamAppId, keep their zero or null values.
        return new BuildConfig {
            enableBuildOverlay = true,
            version = System.DateTime.Now.ToString("yyyyMMdd") + ".dev",
            enableDebug = true,
            runMode = RunMode.Standard
        };
    }

    static BuildConfig FromJson(string json) {
        var result = JsonConvert.DeserializeObject<BuildConfig>(json);
        // Fields missing from the JSON keep their defaults; only version gets a substitute.
        result.version ??= "unknown";
        return result;
    }

    string ToJson() {
        return JsonConvert.SerializeObject(this);
    }

    public static BuildConfig Load() {
        var asset = Resources.Load<TextAsset>(ResourcePath);
        if (asset == null) {
            // Not expected for real builds. Services will be considered not configured.
            return Default();
        }

        return FromJson(asset.text);
    }

    public string BuildVariant() {
        // The combined case is checked first because a Steam demo sets both. For example,
        // steamAppId set with demo false gives "steam", and neither set gives "default".
        if (steamAppId != null && demo) {
            return "steamdemo";
        }

        if (steamAppId != null) {
            return "steam";
        }

        if (demo) {
            return "demo";
        }

        return "default";
    }
}

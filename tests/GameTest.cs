using System;
using System.IO;
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on a fresh engine, a fresh data folder and the game's statics as a new process has them.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Directory.CreateDirectory(DataDir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
        Directory.CreateDirectory(OverlayDir);
        Environment.SetEnvironmentVariable("GAME_RESOURCES_OVERLAY", OverlayDir);
        Engine.Reset();
        SetStatic(typeof(SaveData), "saveFile", "savedata0");
        SetStatic(typeof(SaveData), "_steamUserId", null);
        SetStatic(typeof(SteamManager), "_initialized", null);
        SetStatic(typeof(Interactable), "_lastUpdateFrame", -1);
        ((IDictionary)typeof(Interactable).GetField("Map", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
    }

    public void Dispose()
    {
        Engine.Reset();
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }

    static void SetStatic(Type type, string field, object value) =>
        type.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);

    protected string OverlayDir => Path.Combine(DataDir, "overlay");

    /// <summary>The build pipeline's BuildConfig asset for this run (JSON fields of BuildConfig).</summary>
    protected void UseBuildConfig(string json) => File.WriteAllText(Path.Combine(OverlayDir, "BuildConfig.json"), json);

    /// <summary>Telemetry answer given on an earlier run.</summary>
    protected static void AnsweredPrivacyPrompt(bool optIn) => Telemetry.SetOptInPref(optIn);

    /// <summary>Starts the game from its entry scene, as host/ does, and runs until the requested scene is active.</summary>
    protected static void StartGame(string untilScene)
    {
        Program.LoadEntryScene();
        RunUntilScene(untilScene);
    }

    protected static void RunUntilScene(string scene, int maxFrames = 600) =>
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == scene, maxFrames),
            $"scene {scene} not reached; active: {SceneManager.GetActiveScene().name}\n" + string.Join("\n", Engine.Log));

    /// <summary>Runs a handler whenever the named scene loads, to make the objects that scene holds.</summary>
    protected static void OnSceneLoad(string scene, Action build) =>
        SceneManager.sceneLoaded += (s, mode) => { if (s.name == scene) build(); };

    protected static T Make<T>(string name = null, Transform parent = null) where T : Component
    {
        var go = new GameObject(name ?? typeof(T).Name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    protected static void AssertNoErrors() =>
        Assert.False(Engine.Log.Exists(l => l.StartsWith("[Error]") || l.StartsWith("[Exception]")), string.Join("\n", Engine.Log));
}

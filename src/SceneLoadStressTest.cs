/*
 * Loads every level scene of every world once in shuffled order, then quits the application. Each
 * scene stays up for about one second of game time after its fade-in completes. Only one run is
 * allowed at a time. OnFadeInComplete sets the flag that DoScene waits on, and DoScene clears it
 * after requesting the next scene.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MoreMountains.Tools;
using UnityEngine;

public class SceneLoadStressTest
{
    const int NumCircuits = 10;
    const float SceneDuration = 1;

    private bool _currentSceneStarted;

    private static SceneLoadStressTest _instance;

    public static async Task Start()
    {
        if (_instance != null)
        {
            throw new Exception("stress test already running!");
        }

        _instance = new SceneLoadStressTest();
        await _instance.Run();
        _instance = null;
    }

    private async Task Run()
    {
        GameManager.Get().onFadeInComplete += OnFadeInComplete;

        await DoCircuit();
        Application.Quit();
    }

    private async Task DoCircuit()
    {
        var scenes = new List<string>();

        foreach( var world in WorldList.Get().worlds)
        {
            foreach (Level level in world.levels)
            {
                scenes.Add(level.sceneRef.GetSceneName());
            }
        }

        scenes.MMShuffle();

        foreach (string scene in scenes)
        {
            await DoScene(scene);
        }
    }

    private async Task DoScene(string scene)
    {
        // The first iteration waits on the fade-in of whichever scene is current when the test
        // starts.
        while (!_currentSceneStarted)
        {
            await Task.Yield();
        }

        await WaitScaled(SceneDuration);

        GameManager.Get().RequestScene(scene);

        _currentSceneStarted = false;
    }

    private void OnFadeInComplete()
    {
        _currentSceneStarted = true;
    }

    /// <summary>
    /// Polls Time.time, so the wait follows scaled game time rather than real time.
    /// </summary>
    private static async Task WaitScaled(float seconds)
    {
        float start = Time.time;

        while (Time.time - start < seconds)
        {
            await Task.Yield();
        }
    }
}

// The start: does Unity's part and no more. It makes the entry scene "Startup" (one GameObject holding the
// Startup component) and runs the stand-in engine's frame loop until Application.Quit, or for the number of
// frames given as the first argument. The engine stand-in prints the game's log to the console.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public const string EntryScene = "Startup";

    public static void LoadEntryScene()
    {
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name == EntryScene) new GameObject("Startup").AddComponent<Startup>();
        };
        SceneManager.LoadScene(EntryScene);
    }

    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : int.MaxValue;
        Engine.Reset();
        LoadEntryScene();
        for (int i = 0; i < frames && !Engine.QuitRequested; i++) Engine.Step();
        Console.WriteLine(Engine.QuitRequested ? "Application quit" : $"Stopped after {frames} frames");
        return 0;
    }
}

// Stand-in for UnityEngine.SceneManagement: scenes have no content. A load (LoadScene or LoadSceneAsync) happens at
// the end of the frame it was requested in (or of the next frame, when requested between frames): every object whose
// root is not DontDestroyOnLoad is destroyed (every OnDisable, then every OnDestroy), the scene named by the last path segment becomes
// active, and sceneLoaded is raised, where a test can build the scene's objects. The AsyncOperation is done from the
// following frame.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        public readonly string name;
        public SceneData(string name) { this.name = name; }
    }

    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }

        public string name => data?.name;

        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            foreach (var go in Engine.gameObjects)
                if (!go.destroyed && go.transform.parentT == null && go.ownScene == data && data != null) list.Add(go);
            return list.ToArray();
        }
    }

    public class SceneManager
    {
        internal static SceneData active = new SceneData("");
        internal static SceneData ddol = new SceneData("DontDestroyOnLoad");
        private static readonly List<(string name, AsyncOperation op)> Pending = new List<(string, AsyncOperation)>();

        /// <summary>Raised after each load; cleared by Engine.Reset.</summary>
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(active);

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            Pending.Add((sceneName, op));
            return op;
        }

        internal static void ProcessLoads()
        {
            if (Pending.Count == 0) return;
            var due = Pending.ToArray();
            Pending.Clear();
            foreach (var (path, op) in due)
            {
                var roots = Engine.gameObjects.FindAll(go => !go.destroyed && go.transform.parentT == null && go.ownScene != ddol);
                // As in Unity, every behaviour of the scene gets OnDisable before any gets OnDestroy.
                foreach (var go in roots)
                    if (!go.destroyed && go.activeInHierarchy) Engine.DeactivateTree(go);
                foreach (var go in roots) Engine.DestroyNow(go);
                var name = path.Substring(path.LastIndexOf('/') + 1);
                if (name.EndsWith(".unity")) name = name.Substring(0, name.Length - ".unity".Length);
                active = new SceneData(name);
                Time.levelLoadD = Time.timeD;
                op.doneFrame = Time.frameCount + 1;
                try { sceneLoaded?.Invoke(new Scene(active), LoadSceneMode.Single); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
        }

        internal static void ResetState()
        {
            active = new SceneData("");
            ddol = new SceneData("DontDestroyOnLoad");
            Pending.Clear();
            sceneLoaded = null;
        }
    }
}

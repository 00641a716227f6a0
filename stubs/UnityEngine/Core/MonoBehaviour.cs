// Stand-in for UnityEngine.MonoBehaviour (coroutines, Invoke), the yield instructions (Coroutine, WaitForSeconds,
// WaitForSecondsRealtime), ScriptableObject, TextAsset, AsyncOperation and ResourceRequest.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>Runs the routine up to its first yield now; the scheduler resumes it in later frames.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (go == null || !go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            Engine.coroutines.Add(co);
            Engine.Advance(co);
            return co;
        }

        /// <summary>Calls the named method (public or private, no parameters) once scaled time has advanced by time.</summary>
        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(new Engine.InvokeEntry
                { owner = this, method = methodName, due = Time.timeD + time, frame = Time.frameCount + 1 });
        }

        public void StopAllCoroutines() => StopAllCoroutinesInternal();

        internal void StopAllCoroutinesInternal()
        {
            foreach (var co in coroutines) co.done = true;
            coroutines.Clear();
        }
    }

    /// <summary>Handle of a running coroutine; yielding it waits until that coroutine finishes.</summary>
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        internal int readyFrame;
        internal double waitScaled = -1, waitUnscaled = -1;
        internal Coroutine waitFor;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    /// <summary>Waits the given seconds of scaled time.</summary>
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Waits the given seconds of unscaled time.</summary>
    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        internal static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedFields.FillDefaults(so);
            return so;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
        public override string ToString() => text;
    }

    public class AsyncOperation
    {
        internal int doneFrame = int.MaxValue;

        /// <summary>True from the frame after the operation completed.</summary>
        public bool isDone => Time.frameCount >= doneFrame;
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}

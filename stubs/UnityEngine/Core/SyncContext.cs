// Stand-in for Unity's UnitySynchronizationContext: async continuations posted from the game's frame loop (for
// example after `await Task.Yield()`) run on the engine's thread, once per frame after the coroutines, as Unity's
// player loop runs them. A continuation posted while they run waits for the next frame. Dropped by Engine.Reset.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    internal sealed class EngineSynchronizationContext : SynchronizationContext
    {
        internal static readonly EngineSynchronizationContext Instance = new EngineSynchronizationContext();
        private readonly List<(SendOrPostCallback cb, object state)> _queue = new List<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_queue) _queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state) => d(state);

        internal void RunPending()
        {
            (SendOrPostCallback cb, object state)[] due;
            lock (_queue) { due = _queue.ToArray(); _queue.Clear(); }
            foreach (var (cb, state) in due)
            {
                try { cb(state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal void Clear()
        {
            lock (_queue) _queue.Clear();
        }
    }
}

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;

// EventLogger can log events of a certain type, and read out a tally of each event's occurrence periodically to reduce log spam.
public class EventLogger {
    private struct Entry {
        public string name;
        public int count;
    }

    private readonly float _period;
    private float _lastDump;
    private readonly List<Entry> _entries = new List<Entry>();
    private bool _writeOnDump;

    public EventLogger(float period) {
        _period = period;
        // The timer uses real time, so pausing or scaling game time does not delay dumps.
        _lastDump = Time.realtimeSinceStartup;
    }

    // Log the occurrence of an event with a given name.
    public void DoLog(string name) {
        // Only back-to-back repeats merge. The sequence A, B, A keeps three separate entries.
        if (_entries.Count > 0 && _entries[^1].name == name) {
            var tmp = _entries[^1];
            ++tmp.count;
            // Entry is a struct, so the copy has to be written back for the count to change.
            _entries[^1] = tmp;
            return;
        }

        _entries.Add(new Entry {
            name = name,
            count = 1,
        });
    }

    // Log the occurrence of an event, using the name of the function that called DoLog(). Not recommended for hot paths.
    public void DoLog() {
        var stackTrace = new StackTrace();
        var frames = stackTrace.GetFrames();
        if (frames != null && frames.Length > 1) {
            // Frame 0 is this method, so frame 1 is the caller. Inlining can change which name
            // appears.
            DoLog(frames[1].GetMethod().Name);
        }
    }

    // If our period has elapsed since the last log dump, dump events to log.
    public void Update() {
        float timeSinceStartup = Time.realtimeSinceStartup;
        if (timeSinceStartup - _lastDump >= _period) {
            DumpLog();
            // The timer resets to now instead of advancing by the period, so dump times drift with
            // frame timing.
            _lastDump = timeSinceStartup;
        }
    }

    // Unconditionally dump logs to console.
    public void DumpLog() {
        if (_writeOnDump) {
            Debug.Log(
                string.Join("\n", _entries.Select(
                    entry => $"{entry.name}: {entry.count}"
                ))
            );
        }

        // Entries are cleared whether or not they were written.
        _entries.Clear();
    }

    // By default, EventLogger discards all events it's logged at each log dump. If enabling,
    // it will log a summary table of all events when they would be discarded, and only discard
    // after the summary has been logged.
    public void EnableWriteOnDump(bool enable) {
        _writeOnDump = enable;
    }
}

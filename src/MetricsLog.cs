/*
 * Appends one JSON line per metric, holding a timestamp, a name and the data, to a single file.
 * InitSingleton creates the shared instance, and MaybeWrite quietly does nothing until that has
 * happened.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class MetricsLog
{
    private static MetricsLog _instance;
    private readonly string _dataPath;
    // Callers don't await their writes; appends wait their turn so lines from one frame don't overwrite each other.
    private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);

    public static void InitSingleton(string logPath)
    {
        _instance = new MetricsLog(logPath);
    }

    public static MetricsLog Get()
    {
        return _instance;
    }

    public static async Task MaybeWrite(string metric, object data, long? timestampMillis = null)
    {
        if (_instance == null)
        {
            return;
        }
        await _instance.Write(metric, data, timestampMillis);
    }

    public MetricsLog(string dataPath)
    {
        _dataPath = dataPath;
    }

    public async Task Write(string metric, object data, long? timestampMillis = null)
    {
        // When the caller gives no timestamp, the current UTC time in Unix milliseconds is used.
        long timestamp = timestampMillis ?? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        var entry = new LogEntry
        {
            ts = timestamp,
            metric = metric,
            data = data,
        };

        // The trailing newline keeps the file as one JSON object per line.
        string json = JsonConvert.SerializeObject(entry) + "\n";

        await _writeLock.WaitAsync();
        try { await File.AppendAllTextAsync(_dataPath, json, Encoding.UTF8); }
        finally { _writeLock.Release(); }
    }

    private struct LogEntry
    {
        public long ts;
        public string metric;
        public object data;
    }
}

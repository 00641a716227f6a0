// Stand-in for the Bugsnag Unity notifier (namespace BugsnagUnity). It is a stand-in that sends
// nothing: Bugsnag.Start only records that it started and with which Configuration (Bugsnag.Started,
// Bugsnag.StartedWith, for tests). Cleared on Engine.Resetting.
using UnityEngine;

namespace BugsnagUnity
{
    public class Configuration
    {
        public string ApiKey;
        public string AppVersion;

        public Configuration(string apiKey)
        {
            ApiKey = apiKey;
        }
    }

    /// <summary>The settings asset, loaded from Resources "Bugsnag/BugsnagSettingsObject" when present.</summary>
    public class BugsnagSettingsObject : ScriptableObject
    {
        public string ApiKey;
        public string AppVersion;

        public static Configuration LoadConfiguration()
        {
            var settings = Resources.Load<BugsnagSettingsObject>("Bugsnag/BugsnagSettingsObject");
            if (settings == null)
            {
                return new Configuration("");
            }
            return new Configuration(settings.ApiKey) { AppVersion = settings.AppVersion };
        }
    }

    public static class Bugsnag
    {
        /// <summary>Test-facing: true once Start was called (since the last reset).</summary>
        public static bool Started { get; private set; }

        /// <summary>Test-facing: the Configuration given to Start, or null.</summary>
        public static Configuration StartedWith { get; private set; }

        static Bugsnag()
        {
            Engine.Resetting += () =>
            {
                Started = false;
                StartedWith = null;
            };
        }

        public static void Start(Configuration configuration)
        {
            Started = true;
            StartedWith = configuration;
        }
    }
}

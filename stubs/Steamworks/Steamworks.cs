// Stand-in for Steamworks.NET (namespace Steamworks): SteamAPI, SteamUser, SteamUserStats, CSteamID.
// It is a stand-in that talks to no Steam client and sends nothing. SteamAPI.Init() fails unless a
// test has set SteamAPI.AllowInitForTests first; achievements and StoreStats calls are kept in memory
// for tests to read. All of it (the allow flag too) is cleared on Engine.Resetting, so a test sets
// the flag after Engine.Reset().
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong id) { m_SteamID = id; }
    }

    public static class SteamAPI
    {
        /// <summary>Test-only: when true, Init() succeeds.</summary>
        public static bool AllowInitForTests;

        /// <summary>True after a successful Init() and until Shutdown().</summary>
        public static bool IsInitialized { get; private set; }

        static SteamAPI()
        {
            Engine.Resetting += () =>
            {
                AllowInitForTests = false;
                IsInitialized = false;
                SteamUserStats.Clear();
            };
        }

        public static bool Init()
        {
            IsInitialized = AllowInitForTests;
            return IsInitialized;
        }

        public static void Shutdown()
        {
            IsInitialized = false;
        }

        public static void RunCallbacks()
        {
        }
    }

    public static class SteamUser
    {
        /// <summary>The fixed id the stand-in reports for the signed-in user.</summary>
        public const ulong StandInSteamID = 76561197960265729UL;

        public static CSteamID GetSteamID() => new CSteamID(StandInSteamID);
    }

    public static class SteamUserStats
    {
        private static readonly HashSet<string> achievements = new HashSet<string>();

        /// <summary>Test-facing: the names given to SetAchievement since the last reset.</summary>
        public static IReadOnlyCollection<string> AchievementsSet => achievements;

        /// <summary>Test-facing: how many times StoreStats was called since the last reset.</summary>
        public static int StoreStatsCount { get; private set; }

        static SteamUserStats()
        {
            // Touch SteamAPI so its static constructor (which registers the reset) has run.
            _ = SteamAPI.IsInitialized;
        }

        public static bool SetAchievement(string name)
        {
            achievements.Add(name);
            return true;
        }

        public static bool StoreStats()
        {
            StoreStatsCount++;
            return true;
        }

        internal static void Clear()
        {
            achievements.Clear();
            StoreStatsCount = 0;
        }
    }
}

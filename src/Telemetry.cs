/*
 * Stores telemetry consent as two PlayerPrefs ints, where 1 means true. Keys that were never set
 * read as 0, so both queries start false. SetOptInPref also marks the prompt as shown. ClearPrefs
 * returns to the never-prompted state.
 */
using UnityEngine;

public static class Telemetry {
    private const string PrefOptInPromptDisplayed = "telemetryOptInPromptDisplayed";
    private const string PrefOptedIn = "telemetryOptedIn";

    public static bool WasOptInPromptDisplayed() {
        return PlayerPrefs.GetInt(PrefOptInPromptDisplayed) == 1;
    }
    
    public static bool IsOptedIn() {
        return PlayerPrefs.GetInt(PrefOptedIn) == 1;
    }

    public static void SetOptInPref(bool optIn) {
        PlayerPrefs.SetInt(PrefOptInPromptDisplayed, 1);
        PlayerPrefs.SetInt(PrefOptedIn, optIn ? 1 : 0);
        PlayerPrefs.Save();
    }
    
    public static void ClearPrefs() {
        PlayerPrefs.DeleteKey(PrefOptInPromptDisplayed);
        PlayerPrefs.DeleteKey(PrefOptedIn);
        PlayerPrefs.Save();
    }
}

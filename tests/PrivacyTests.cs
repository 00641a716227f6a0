/*
 * Drives the first-run privacy prompt and checks what each answer leaves behind. Both answers
 * record in PlayerPrefs.json that the prompt was shown. Only opting in starts the crash reporter
 * and analytics named in the build config; opting out starts neither, even when the config enables
 * both.
 */
using System.IO;
using System.Reflection;
using BugsnagUnity;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class PrivacyTests : GameTest
{
    const string AnalyticsEnabled = "[Log] Enabling Unity analytics service...";

    /// <summary>First run: the PrivacyMenu scene holds the menu with its link text; the player picks a button.</summary>
    PrivacyMenu AnswerPrompt(bool optIn)
    {
        PrivacyMenu menu = null;
        // The menu is built inactive so that its private linkText field, set by reflection, is in
        // place before the component wakes.
        OnSceneLoad("PrivacyMenu", () =>
        {
            var go = new GameObject("PrivacyMenu");
            go.SetActive(false);
            menu = go.AddComponent<PrivacyMenu>();
            typeof(PrivacyMenu).GetField("linkText", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(menu, Make<TextMeshProUGUI>("Link", go.transform));
            go.SetActive(true);
        });
        StartGame("PrivacyMenu");
        // A few frames let the menu start before a button is picked; either answer then leads to
        // the title.
        Engine.Run(5);
        if (optIn) menu.OptIn(); else menu.OptOut();
        RunUntilScene("TitleMenu");
        return menu;
    }

    JObject SavedPrefs() => JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "PlayerPrefs.json")));

    [Fact]
    public void OptInStartsCrashReporterAndAnalytics()
    {
        UseBuildConfig("{\"enableAnalytics\": true, \"enableCrashReporter\": true, \"version\": \"1.2\"}");
        var menu = AnswerPrompt(true);
        Assert.Equal("https://studio.example/privacy", menu.GetComponentInChildren<TextMeshProUGUI>().text);
        Assert.Equal(1, (int)SavedPrefs()["telemetryOptInPromptDisplayed"]);
        Assert.Equal(1, (int)SavedPrefs()["telemetryOptedIn"]);
        // The crash reporter is started with the version string from the build config.
        Assert.Equal("1.2", Bugsnag.StartedWith.AppVersion);
        Assert.Contains(AnalyticsEnabled, Engine.Log);
        AssertNoErrors();
    }

    [Fact]
    public void OptOutStartsNothing()
    {
        UseBuildConfig("{\"enableAnalytics\": true, \"enableCrashReporter\": true}");
        AnswerPrompt(false);
        Assert.Equal(1, (int)SavedPrefs()["telemetryOptInPromptDisplayed"]);
        Assert.Equal(0, (int)SavedPrefs()["telemetryOptedIn"]);
        Assert.False(Bugsnag.Started);
        Assert.DoesNotContain(AnalyticsEnabled, Engine.Log);
        AssertNoErrors();
    }
}

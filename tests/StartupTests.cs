/*
 * Checks both ways startup can end. With no recorded privacy answer, it shows the privacy prompt
 * and writes no save. Once the prompt is answered, it writes a fresh V1 save with default settings
 * (3 health) and opens the title.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartupTests : GameTest
{
    [Fact]
    public void FirstRunShowsThePrivacyPrompt()
    {
        StartGame("PrivacyMenu");
        Assert.Contains("[Log] No Steam app ID, skipping Steamworks init...", Engine.Log);
        Assert.False(File.Exists(Path.Combine(DataDir, "savedata0")));
        AssertNoErrors();
    }

    [Fact]
    public void LaterRunCreatesTheSaveAndGoesToTheTitle()
    {
        AnsweredPrivacyPrompt(false);
        StartGame("TitleMenu");
        var save = JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "savedata0")));
        Assert.Equal("SaveDataV1", (string)save["version"]);
        Assert.Equal(3, (int)save["settings"]["playerHealth"]);
        AssertNoErrors();
    }
}

/*
 * Builds a minimal SettingsMenu scene, opens it from the title, and drives it with navigation,
 * Submit and Cancel input. A volume row that is edited and confirmed applies to the player
 * settings and the mixer at once, and reaches the save file when the menu closes to the title. A
 * value only previewed while editing is undone by Cancel, which leaves the menu open.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class SettingsMenuTests : GameTest
{
    /// <summary>The SettingsMenu scene: a MenuManager and the menu; its option prefab is a row kept under an inactive holder.</summary>
    static void BuildSettingsScene()
    {
        Make<MenuManager>();
        var templates = new GameObject("Templates");
        // The holder is inactive so the template row itself never becomes a live menu row.
        templates.SetActive(false);
        var row = new GameObject("Option");
        row.transform.SetParent(templates.transform, false);
        row.AddComponent<EventTrigger>();
        var option = row.AddComponent<SettingsMenuOptionWithConfirm>();
        option.settingName = Make<TextMeshProUGUI>("Name", row.transform);
        option.currentValue = Make<TextMeshProUGUI>("Value", row.transform);
        option.selectionIndicator = Make<CanvasRenderer>("Selector", row.transform);
        option.editingBackground = Make<CanvasRenderer>("EditingBackground", row.transform);
        option.nextOptionImage = Make<Image>("Next", row.transform);
        option.prevOptionImage = Make<Image>("Prev", row.transform);
        option.confirmButton = Make<Button>("Confirm", row.transform);

        var menuObject = new GameObject("SettingsMenu");
        // The menu stays inactive while its fields are set, then is activated so it starts with
        // its prefab, container and close behaviour in place.
        menuObject.SetActive(false);
        var menu = menuObject.AddComponent<SettingsMenuWithConfirm>();
        menu.menuOptionPrefab = option;
        menu.itemsContainer = new GameObject("Items").transform;
        menu.itemsContainer.SetParent(menuObject.transform, false);
        // Cancel at the top level returns to the title, which the first test relies on to get the
        // save written.
        menu.closeBehavior = SettingsMenuWithConfirm.CloseBehavior.TitleMenu;
        menuObject.SetActive(true);
    }

    static void OpenSettingsFromTitle()
    {
        AnsweredPrivacyPrompt(false);
        // The scene builder must be registered before the game starts so that it runs when
        // SettingsMenu loads.
        OnSceneLoad("SettingsMenu", BuildSettingsScene);
        StartGame("TitleMenu");
        Engine.Run(10);
        GameManager.Get().RequestScene(GameManager.SceneSettingsMenu);
        RunUntilScene("SettingsMenu");
        // Input is taken only once the menu is in Menu mode. Up to 100 frames are allowed for
        // that, then 10 more to settle.
        Assert.True(Engine.RunUntil(() => GameManager.Get().input.inputMode == GameInputManager.InputMode.Menu, 100));
        Engine.Run(10);
    }

    static void Navigate(float x, float y)
    {
        // Setting the direction for 3 frames and then clearing it for 3 makes each call one
        // separate press.
        InputTest.SetValue("Navigate", new Vector2(x, y));
        Engine.Run(3);
        InputTest.SetValue("Navigate", Vector2.zero);
        Engine.Run(3);
    }

    static void Tap(string action)
    {
        InputTest.Tap(action);
        Engine.Run(4);
    }

    static float Attenuation(UnityEngine.Audio.AudioMixer mixer, string param)
    {
        // The success flag is ignored and the value read is returned as it is.
        mixer.GetFloat(param, out var att);
        return att;
    }

    [Fact]
    public void ConfirmedMusicVolumeIsAppliedAndSavedOnCloseToTitle()
    {
        OpenSettingsFromTitle();
        Navigate(1, 0);    // sideways: stays on Resolution
        Navigate(0, -1);   // Resolution -> Graphics quality
        Navigate(0, -1);   // -> Music volume
        Tap("Submit");     // edit
        Navigate(-1, 0);   // 100 -> 90
        Navigate(-1, 0);   // -> 80
        Tap("Submit");     // confirm

        Assert.Equal(0.8f, GameManager.Get().playerSession.settings.volumeMusic);
        // Music uses the -38 to -14 range; the 0.8 comes from two 10-point steps down from 100.
        Assert.Equal(AudioUtil.ScaleToAttenuation(0.8f, -38f, -14f), Attenuation(MusicManager.Get().mixer, "musicVolume"));

        Tap("Cancel");     // close
        RunUntilScene("TitleMenu");
        var save = JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "savedata0")));
        // Checked only after closing, since the save is written on the way back to the title.
        Assert.Equal(0.8f, (float)save["settings"]["volumeMusic"]);
        AssertNoErrors();
    }

    [Fact]
    public void CancelledSfxVolumeComesBack()
    {
        OpenSettingsFromTitle();
        for (var i = 0; i < 3; i++) Navigate(0, -1); // Resolution -> Sfx volume
        Tap("Submit");
        Navigate(-1, 0);   // previewed: 100 -> 90
        // While editing, the new value is already applied to the sfx mixer, which uses the -23 to
        // 0 range.
        Assert.Equal(AudioUtil.ScaleToAttenuation(0.9f, -23f, 0f), Attenuation(SfxManager.Get().mixer, "sfxVolume"));
        Tap("Cancel");

        // Cancel while editing restores the setting, the mixer and the row's shown text to 100,
        // and the game stays on the settings menu.
        Assert.Equal(1f, GameManager.Get().playerSession.settings.volumeSfx);
        Assert.Equal(AudioUtil.ScaleToAttenuation(1f, -23f, 0f), Attenuation(SfxManager.Get().mixer, "sfxVolume"));
        var row = System.Array.Find(Object.FindObjectsOfType<SettingsMenuOptionWithConfirm>(),
            r => r.itemType == SettingsMenuWithConfirm.ItemType.SfxVolume);
        Assert.Equal("100", row.currentValue.text);
        Assert.Equal("SettingsMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        AssertNoErrors();
    }
}

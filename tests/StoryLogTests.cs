/*
 * Plays level one with a story log tile and a hand-built log overlay, and checks reading an entry.
 * Interacting pauses the game and opens the overlay, and Submit prints the entry paragraph by
 * paragraph across its pages. The last Submit, or an early Cancel, closes the overlay and resumes
 * time. The log's handle is saved only once the level is completed, and level logs are filtered by
 * their exact sequence prefix.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using RedBlueGames.Tools.TextTyper;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>A story log tile in a level opens its entry in the log overlay.</summary>
public class StoryLogTests : GameTest
{
    const string Level1 = "01-First Steps";

    /// <summary>
    /// Set by the level-load callback; the first test reads its mesh.
    /// </summary>
    StoryLogTile _tile;
    /// <summary>
    /// Expected in the tile's second material slot once its entry has been opened.
    /// </summary>
    readonly Material _readMaterial = new Material { name = "Read" };
    readonly List<string> _shown = new();   // the paragraph slots, each time a paragraph finishes printing

    /// <summary>
    /// Level 1.1: the player starts east of tile 01 (entry "1.1-01", two pages of two paragraphs), the exit two
    /// cells on; the GameUI holds the log overlay with two paragraph typers.
    /// </summary>
    public StoryLogTests()
    {
        // xUnit builds a new instance for each test, so every test registers its own callback and
        // starts with an empty _shown.
        LevelKit.OnLevelLoad(Level1, new[] { ".E.X" }, extra: lv =>
        {
            // The tile sits at column 0, one cell west of the entrance at column 1.
            _tile = LevelKit.Inactive<StoryLogTile>("StoryLogTile", lv.root.transform, t =>
            {
                t.transform.position = LevelKit.Cell(WorldHalf.Left, 0, 0).center;
                t.logIndex = 1;
                t.highlightEffect = LevelKit.New("Highlight", t.transform);
                t.mesh = t.gameObject.AddComponent<MeshRenderer>();
                // Two empty slots; the second one is where the read material goes.
                t.mesh.sharedMaterials = new Material[2];
                t.readMaterial = _readMaterial;
                t.gameObject.AddComponent<Interactable>().onInteract.AddListener(t.OnInteract);
            });
            var overlay = LevelKit.New("LogOverlay", lv.ui.transform);
            overlay.SetActive(false);
            var log = lv.ui.logOverlay = overlay.AddComponent<LogOverlay>();
            log.avatar = LevelKit.Ui<Image>("Avatar", overlay.transform);
            log.characterName = LevelKit.Ui<TextMeshProUGUI>("Name", overlay.transform);
            log.date = LevelKit.Ui<TextMeshProUGUI>("Date", overlay.transform);
            log.entryType = LevelKit.Ui<TextMeshProUGUI>("EntryType", overlay.transform);
            log.heading = LevelKit.Ui<TextMeshProUGUI>("Heading", overlay.transform);
            log.inputHint = LevelKit.Ui<TextMeshProUGUI>("Hint", overlay.transform);
            log.continueTextData = new InputTextData { @default = "continue" };
            log.doneTextData = new InputTextData { @default = "done" };
            log.contentTypers = new[] { 0, 1 }.Select(i =>
            {
                var typer = LevelKit.Ui<TextTyper>("Paragraph" + i, overlay.transform);
                typer.gameObject.AddComponent<TextMeshProUGUI>();
                // Each record joins the texts of both slots, so the second slot is still empty
                // when a page's first paragraph finishes.
                typer.PrintCompleted.AddListener(() => _shown.Add(Shown(log)));
                return typer;
            }).ToArray();
        });
    }

    /// <summary>
    /// Joins the two slot texts with "|"; while only the first slot is filled this gives "first
    /// text|".
    /// </summary>
    static string Shown(LogOverlay log) => string.Join("|", log.contentTypers.Select(t => t.GetComponent<TextMeshProUGUI>().text));

    static LevelManager.State State => LevelManager.Get().state;

    static void Tap(string action)
    {
        InputTest.Tap(action);
        Engine.Run(4);
    }

    static void OpenTile()
    {
        Tap("Interact");
        Assert.Equal(LevelManager.State.LogOverlay, State);
        // A time scale of 0 means the game is paused while the overlay is open.
        Assert.Equal(0f, Time.timeScale);
    }

    JArray SavedLogs() => (JArray)JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "savedata0")))["logsReadByHandle"];

    [Fact]
    public void TwoPageEntryReadToTheEndCountsAfterCompletion()
    {
        LevelKit.PlayFromTitle(Level1);
        OpenTile();
        var log = GameUI.Get().logOverlay;
        Assert.Equal("BT-4 \"Beckett\"", log.characterName.text);
        Assert.Equal("Cycle 412.3", log.date.text);
        Assert.Equal("Arrival", log.heading.text);
        Assert.Equal("portrait-beckett", log.avatar.sprite.name);
        // The tile is marked read as soon as the entry opens.
        Assert.Equal(_readMaterial, _tile.mesh.sharedMaterials[1]);

        // The first paragraph prints on opening. The three Submits then bring its second
        // paragraph, page two's first and page two's second, after which the hint reads "done".
        for (int i = 0; i < 3; i++) Tap("Submit");
        Assert.Equal("done", log.inputHint.text);
        Assert.Equal(new[]
        {
            "The buoy woke up on schedule.|", "The buoy woke up on schedule.|Nothing else did.",
            "The two halves of the site do not agree.|", "The two halves of the site do not agree.|I will keep recording anyway.",
        }, _shown);
        // The fourth Submit closes the overlay.
        Tap("Submit");
        Assert.Equal(LevelManager.State.Gameplay, State);
        Assert.Equal(1f, Time.timeScale);
        // Closing alone saves nothing; the handle is written only when the level is completed
        // below.
        Assert.Empty(SavedLogs());

        // Holding right walks from the entrance to the exit two cells east.
        LevelKit.Hold(Vector3.right);
        Assert.True(Engine.RunUntil(() => State == LevelManager.State.Completed, 200));
        Assert.Equal(new[] { "beckett-01" }, SavedLogs().Select(t => (string)t));
        AssertNoErrors();
    }

    [Fact]
    public void LevelLogsAreThoseOfItsOwnSequenceOnly()
    {
        // The file is written before the manager is first asked for handles.
        File.WriteAllText(Path.Combine(OverlayDir, "storyLog.json"), "{'1.1-01': {'handle': 'a'}, '1.10-01': {'handle': 'b'}}");
        // The "1.1" sequence matches "1.1-01" but not "1.10-01", so sharing a prefix is not
        // enough.
        Assert.Equal(new[] { "a" }, StoryLogManager.Get().GetLevelLogHandles("1.1"));
    }

    [Fact]
    public void CancelClosesTheEntryEarly()
    {
        LevelKit.PlayFromTitle(Level1);
        OpenTile();
        Tap("Cancel");
        Assert.Equal(LevelManager.State.Gameplay, State);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(GameUI.Get().logOverlay.gameObject.activeSelf);
        // Only the opening paragraph had printed when Cancel closed the entry.
        Assert.Single(_shown);
        AssertNoErrors();
    }
}

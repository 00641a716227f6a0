/*
 * Plays the key tutorial and the interact prompt in real levels. The HUD widgets, key, key door
 * and hint volume are built in code inside the OnLevelLoad callback, which is registered before
 * PlayFromTitle. Each widget fade adds one entry to a shared list. The tests assert on that list
 * after walking, tapping Interact and running frames.
 */
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class TutorialTests : GameTest
{
    const string KeysLevel = "01-Keys";

    /// <summary>The HUD's two tutorial widgets; each fade the widget plays is logged as "A:text" (in) or "A:-" (out).</summary>
    static void TutorialWidgets(GameplayHUD hud, List<string> fades)
    {
        TutorialTextWidget Widget(WorldHalf half) => LevelKit.Inactive<TutorialTextWidget>("TutorialText" + half, hud.transform, w =>
        {
            w.gameObject.AddComponent<RectTransform>();
            w.worldHalf = half;
            w.background = LevelKit.Ui<Image>("Background", w.transform);
            w.pulsingBorder = LevelKit.Ui<Image>("Pulse", w.transform);
            w.pulsingBorder.gameObject.AddComponent<MMF_Player>();
            var text = LevelKit.Ui<TextMeshProUGUI>("Text", w.transform);
            var fade = w.gameObject.AddComponent<MMF_Player>();
            // The text is read when the fade starts, so the entry shows what the widget put in its
            // Text child before playing; any direction other than top-to-bottom is logged as a
            // fade-out.
            fade.Events.OnPlay.AddListener(() => fades.Add((half == WorldHalf.Left ? "A" : "B") + ":" + (fade.Direction == MMFeedbacks.Directions.TopToBottom ? text.text : "-")));
            fade.Events.OnComplete.AddListener(w.OnFadeComplete);
        });
        hud.tutorialTextA = Widget(WorldHalf.Left);
        hud.tutorialTextB = Widget(WorldHalf.Right);
    }

    /// <summary>
    /// UnityEvent listeners run in the order they were added, so one Interact both starts and
    /// completes the pickup.
    /// </summary>
    static Key KeyAt(Cell3 cell) => LevelKit.Inactive<Key>("Key", LevelKit.Current.root.transform, k =>
    {
        k.transform.position = cell.center;
        LevelKit.New("Mesh", k.transform).AddComponent<MeshRenderer>();
        var i = k.gameObject.AddComponent<Interactable>();
        i.onInteract.AddListener(k.StartPickup);
        i.onInteract.AddListener(k.CompletePickup);
    });

    /// <summary>
    /// The door is a wall-shaped terrain block at the cell's center. It carries keyhole, open and
    /// fail feedbacks for the door to use, and Interact is routed to its OnInteract.
    /// </summary>
    static KeyDoor DoorAt(Cell3 cell) => LevelKit.Inactive<KeyDoor>("KeyDoor", LevelKit.Current.root.transform, d =>
    {
        d.transform.position = cell.center;
        var b = d.gameObject.AddComponent<TerrainBlock>();
        b.traversability = TerrainBlock.Traversability.Flat;
        b.shape = TerrainBlock.Shape.Wall;
        d.gameObject.AddComponent<BoxCollider>();
        d.keyhole = LevelKit.New("Keyhole", d.transform).AddComponent<MeshRenderer>();
        d.openFeedback = LevelKit.New("Open", d.transform).AddComponent<MMF_Player>();
        d.failFeedback = LevelKit.New("Fail", d.transform).AddComponent<MMF_Player>();
        var i = d.gameObject.AddComponent<Interactable>();
        i.onInteract.AddListener(d.OnInteract);
    });

    /// <summary>The key tutorial: door hint in its volume, the key's pickup swaps in the unlock hint, the unlock ends it.</summary>
    [Fact]
    public void KeyTutorialFollowsThePickupAndTheUnlock()
    {
        var fades = new List<string>();
        KeyDoor door = null;
        // A single row of cells with the key at x=2 and the door at x=5; the 3x1x1 hint volume is
        // placed on the key's cell, where the player first stops.
        LevelKit.OnLevelLoad(KeysLevel, new[] { "E....." }, extra: lv =>
        {
            TutorialWidgets(lv.hud, fades);
            KeyAt(LevelKit.Cell(WorldHalf.Left, 2, 0));
            door = DoorAt(LevelKit.Cell(WorldHalf.Left, 5, 0));
            var hint = LevelKit.Inactive<VolumeMarker>("Hint", lv.root.transform, v => v.size = new Vector3Int(3, 1, 1));
            hint.transform.position = LevelKit.Cell(WorldHalf.Left, 2, 0).center;
            LevelKit.Inactive<LevelTutorialKeys>("Tutorial", lv.root.transform, t => t.hintVolume = hint);
        });
        LevelKit.PlayFromTitle(KeysLevel);

        Assert.True(LevelKit.WalkTo(LevelKit.Cell(WorldHalf.Left, 2, 0)));
        Engine.Run(10);
        Assert.Equal(new[] { "A:This door requires a key" }, fades);

        // Interacting on the key's cell picks the key up: the door hint fades out ("A:-") before
        // the unlock hint fades in.
        InputTest.Tap("Interact");
        Engine.Run(10);
        Assert.Equal(new[] { "A:This door requires a key", "A:-", "A:Use the key to unlock the door" }, fades);

        // Cell 4 is next to the door at cell 5, so this Interact reaches the door; holding the
        // key, it opens and the unlock hint fades out.
        Assert.True(LevelKit.WalkTo(LevelKit.Cell(WorldHalf.Left, 4, 0)));
        InputTest.Tap("Interact");
        Engine.Run(10);
        Assert.True(door.isOpen);
        Assert.Equal(new[] { "A:This door requires a key", "A:-", "A:Use the key to unlock the door", "A:-" }, fades);
        AssertNoErrors();
    }

    /// <summary>The interact prompt beside a shard shows the mouse icon, then the pad's once input comes from a pad.</summary>
    [Fact]
    public void InteractPromptSwitchesIconsWithTheScheme()
    {
        LevelKit.OnLevelLoad("01-First Steps", new[] { "ES." });
        LevelKit.PlayFromTitle("01-First Steps");
        var prompt = LevelKit.Current.hud.interactPrompt;

        Engine.Run(2);
        Assert.Equal("<sprite=\"Mouse\" name=\"LeftClick\">", prompt.buttonPrompt.text);
        InputTest.UseScheme("Gamepad");
        Engine.Run(2);
        Assert.Equal("<sprite=\"Xbox-Filled\" name=\"Button-South\">", prompt.buttonPrompt.text);

        // A pad's type given with the mouse scheme still gives the mouse text and icons.
        var hint = new InputTextData { @default = "Press <Interact>", gamepadSpecific = "Hold <Interact>" };
        // Under the mouse scheme the gamepadSpecific text is ignored even though an XBox pad type
        // is passed, so "Press" stays and the tag becomes the mouse sprite.
        Assert.Equal("Press <sprite=\"Mouse\" name=\"LeftClick\">", hint.ToTMPString(GameInput.Scheme.MouseKb, GameInput.GamepadType.XBox));
        AssertNoErrors();
    }
}

/*
 * These tests cover keys, key doors, a switch-driven remote door and a collider trigger. Every
 * piece is built inactive under the level root by Piece and placed at a cell centre before its own
 * init runs. Wall gives doors and blocks a wall-shaped terrain block and a box collider. Each test
 * then walks or interacts through simulated input, and checks the player's keys, the door state,
 * the terrain database or a callback count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using MoreMountains.Feedbacks;
using Xunit;

public class KeysDoorsTests : GameTest
{
    const string Level = "01-Keys";

    /// <summary>
    /// The piece is placed at the cell centre before init runs, so init already sees the final
    /// position.
    /// </summary>
    static T Piece<T>(string name, Cell3 cell, System.Action<T> init) where T : Component =>
        LevelKit.Inactive<T>(name, LevelKit.Current.root.transform, c => { c.transform.position = cell.center; init(c); });

    static void Wall(Component c, TerrainBlock.Presence presence = TerrainBlock.Presence.Static)
    {
        // An existing TerrainBlock is reused, and a new one is added only when none is present.
        var b = c.GetComponent<TerrainBlock>() ?? c.gameObject.AddComponent<TerrainBlock>();
        b.traversability = TerrainBlock.Traversability.Flat;
        b.shape = TerrainBlock.Shape.Wall;
        // Presence differs by piece: Static by default, Openable for the remote door and Movable
        // for the pushable block.
        b.presence = presence;
        c.gameObject.AddComponent<BoxCollider>();
    }

    static Key KeyAt(Cell3 cell) => Piece<Key>("Key", cell, k =>
    {
        // Key and door are both red, so this key fits the door built by DoorAt.
        k.color = KeyColor.Red;
        LevelKit.New("Model", k.transform).AddComponent<MeshRenderer>();
        var i = k.gameObject.AddComponent<Interactable>();
        // Both pickup steps are listeners of the same interaction and run in the order they were
        // added.
        i.onInteract.AddListener(k.StartPickup);
        i.onInteract.AddListener(k.CompletePickup);
    });

    static KeyDoor DoorAt(Cell3 cell) => Piece<KeyDoor>("KeyDoor", cell, d =>
    {
        d.color = KeyColor.Red;
        Wall(d);
        d.keyhole = LevelKit.New("Keyhole", d.transform).AddComponent<MeshRenderer>();
        d.openFeedback = LevelKit.New("Open", d.transform).AddComponent<MMF_Player>();
        d.failFeedback = LevelKit.New("Fail", d.transform).AddComponent<MMF_Player>();
        // Interacting with the door calls OnInteract, which checks the player's keys.
        d.gameObject.AddComponent<Interactable>().onInteract.AddListener(d.OnInteract);
    });

    [Fact]
    public void KeyOpensItsDoor()
    {
        KeyDoor door = null;
        LevelKit.OnLevelLoad(Level, new[] { "E..." }, extra: lv =>
        {
            KeyAt(LevelKit.Cell(WorldHalf.Left, 1, 0));
            door = DoorAt(LevelKit.Cell(WorldHalf.Left, 3, 0));
        });
        LevelKit.PlayFromTitle(Level);

        // The player walks onto the key's cell before interacting; the key must then be in the
        // list, and the first HUD key slot active.
        Assert.True(LevelKit.WalkTo(LevelKit.Cell(WorldHalf.Left, 1, 0)));
        InputTest.Tap("Interact");
        Engine.Run(3);
        Assert.Equal(new List<KeyColor> { KeyColor.Red }, Player.Get().GetKeys());
        Assert.True(LevelKit.Current.hud.playerInfo.keySlots[0].gameObject.activeSelf);

        // The player stands next to the door at x = 2 to use the key. After 50 frames the door is
        // open, the key is spent, and the door cell can be walked into.
        Assert.True(LevelKit.WalkTo(LevelKit.Cell(WorldHalf.Left, 2, 0)));
        InputTest.Tap("Interact");
        Engine.Run(50);
        Assert.True(door.isOpen);
        Assert.Empty(Player.Get().GetKeys());
        Assert.True(LevelKit.WalkTo(LevelKit.Cell(WorldHalf.Left, 3, 0)));
        AssertNoErrors();
    }

    [Fact]
    public void DoorWithoutKeyStaysShut()
    {
        KeyDoor door = null;
        // Here the door is directly east of the start, and the player has no key.
        LevelKit.OnLevelLoad(Level, new[] { "E." }, extra: lv => door = DoorAt(LevelKit.Cell(WorldHalf.Left, 1, 0)));
        LevelKit.PlayFromTitle(Level);

        InputTest.Tap("Interact");
        Engine.Run(50);
        Assert.False(door.isOpen);
        // Walking into the shut door's cell fails within a 60-frame limit.
        Assert.False(LevelKit.WalkTo(LevelKit.Cell(WorldHalf.Left, 1, 0), 60));
        AssertNoErrors();
    }

    [Fact]
    public void BlockOnSwitchOpensRemoteDoorUntilItLeaves()
    {
        RemoteDoor door = null;
        MovableTerrainBlock block = null;
        var doorCell = LevelKit.Cell(WorldHalf.Left, 3, 0);
        LevelKit.OnLevelLoad(Level, new[] { "E..." }, extra: lv =>
        {
            // The door must exist before the switch is built, because the switch's list captures
            // it.
            door = Piece<RemoteDoor>("RemoteDoor", doorCell, d =>
            {
                Wall(d, TerrainBlock.Presence.Openable);
                d.animator = d.gameObject.AddComponent<Animator>();
                d.lightRenderer = LevelKit.New("Light", d.transform).AddComponent<MeshRenderer>();
                d.wiggleFeedback = LevelKit.New("Wiggle", d.transform).AddComponent<MMF_Player>();
            });
            var cell = LevelKit.Cell(WorldHalf.Left, 2, 0);
            Piece<Switch>("Switch", cell, s =>
            {
                // The switch's collider is turned into a trigger.
                s.GetComponent<Collider>().isTrigger = true;
                s.animator = s.gameObject.AddComponent<Animator>();
                s.indicator = LevelKit.New("Indicator", s.transform);
                s.indicator.AddComponent<MeshRenderer>();
                s.remoteDoors = new List<RemoteDoor> { door };
            });
            // The block shares the switch's cell, so the switch is pressed from the first frame.
            block = Piece<MovableTerrainBlock>("Block", cell, b =>
            {
                Wall(b, TerrainBlock.Presence.Movable);
                b.gameObject.layer = LayerMask.NameToLayer("NonStaticTerrain");
            });
        });
        LevelKit.PlayFromTitle(Level);

        var db = TerrainDb.Get();
        // An open door's cell disappears from the terrain database.
        Assert.True(Engine.RunUntil(() => !db.Has(doorCell), 100), "door not opened");
        // Removing the block leaves the switch, and within 20 frames the door cell returns as Flat
        // terrain.
        Object.Destroy(block.gameObject);
        Assert.True(Engine.RunUntil(() => db.Has(doorCell) && db[doorCell].traversability == TerrainBlock.Traversability.Flat, 20),
            "door not closed");
        AssertNoErrors();
    }

    [Fact]
    public void ColliderTriggerFiresWhenThePlayerEnters()
    {
        int fired = 0;
        LevelKit.OnLevelLoad(Level, new[] { "E.." }, extra: lv => Piece<Trigger>("Trigger", LevelKit.Cell(WorldHalf.Left, 1, 0), t =>
        {
            // useCollider makes the trigger fire on the trigger collider added next.
            t.useCollider = true;
            t.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            t.callback.AddListener(() => fired++);
        }));
        LevelKit.PlayFromTitle(Level);

        // Walking through x = 1 to x = 2 must fire the callback exactly once.
        Assert.True(LevelKit.WalkTo(LevelKit.Cell(WorldHalf.Left, 2, 0)));
        Assert.Equal(1, fired);
        AssertNoErrors();
    }
}

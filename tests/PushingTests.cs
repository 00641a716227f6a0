using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class PushingTests : GameTest
{
    const string Level1 = "01-First Steps", Level1Id = "c3ec8a382c4f4165dbd45acd918ea499";

    /// <summary>A pushable block in a cell, as a level holds it: movable terrain, interactable, direction indicators.</summary>
    static Pushable PushBlock(Cell3 cell) =>
        LevelKit.Inactive<TerrainBlock>("Pushable " + cell, LevelKit.Current.root.transform, b =>
        {
            b.transform.position = cell.center;
            b.presence = TerrainBlock.Presence.Movable;
            b.traversability = TerrainBlock.Traversability.Flat;
            b.shape = TerrainBlock.Shape.Wall;
            var ind = b.gameObject.AddComponent<Pushable>().indicators = LevelKit.New("Indicators", b.transform).AddComponent<PushableDirectionIndicators>();
            GameObject G(string name) => LevelKit.New(name, ind.transform);
            (ind.northIndicator, ind.southIndicator, ind.eastIndicator, ind.westIndicator) = (G("N"), G("S"), G("E"), G("W"));
            (ind.northHintFocus, ind.southHintFocus, ind.eastHintFocus, ind.westHintFocus) = (G("NH"), G("SH"), G("EH"), G("WH"));
        }).GetComponent<Pushable>();

    Pushable block;

    void Play(string[] map, Cell3 blockCell)
    {
        LevelKit.OnLevelLoad(Level1, map, extra: lv =>
        {
            // the HUD's four direction prompts (the pushable manager clears them each frame), made like its interact prompt
            var hud = lv.hud;
            PromptIcon P() => Object.Instantiate(hud.interactPrompt, hud.transform);
            (hud.dirPrompt1, hud.dirPrompt2, hud.dirPrompt3, hud.dirPrompt4) = (P(), P(), P(), P());
            block = PushBlock(blockCell);
        });
        LevelKit.PlayFromTitle(Level1);
    }

    /// <summary>
    /// Grabs the block east of the player with Interact and, holding it, presses W: with the level's camera (world east
    /// up and to the right on screen) and the player on the block's west side, W pushes the block away, east.
    /// </summary>
    static void GrabAndPushEast()
    {
        InputTest.Press("Interact");
        Engine.Run(2);
        InputTest.SetValue("Move", Vector2.up);
        Engine.Run(2);
        LevelKit.Stop();
        Engine.Run(30);
    }

    static Cell3 A(int col, int row, int y = 1) => LevelKit.Cell(WorldHalf.Left, col, row, y);

    [Fact]
    public void GrabbedBlockIsPushedACellAndThePushCounts()
    {
        Play(new[] { "...X", "E..." }, A(1, 0));
        GrabAndPushEast();

        Assert.Equal(A(2, 0), block.transform.position.ToCell3());
        Assert.Same(block.GetComponent<TerrainBlock>(), TerrainDb.Get()[A(2, 0)]);
        Assert.False(TerrainDb.Get().Has(A(1, 0)));
        Assert.Equal(A(1, 0), LevelKit.PlayerCell);

        InputTest.Release("Interact");
        Assert.True(LevelKit.WalkTo(A(1, 1)));
        LevelKit.Hold(Vector3.right);
        Assert.True(Engine.RunUntil(() => LevelManager.Get().state == LevelManager.State.Completed, 200));
        var save = JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "savedata0")));
        Assert.Equal(1, (int)save["historyByLevel"][Level1Id]["totalBlockPushes"]);
        AssertNoErrors();
    }

    [Fact]
    public void BlockDisabledAndEnabledAgainKeepsOneMoverAndIsPushed()
    {
        Play(new[] { "E.." }, A(1, 0));
        block.gameObject.SetActive(false);
        block.gameObject.SetActive(true);
        Engine.Run(2);
        GrabAndPushEast();

        Assert.Single(block.GetComponentsInChildren<MovableTerrainBlock>());
        Assert.Single(block.GetComponentsInChildren<UnityEngine.AI.NavMeshObstacle>());
        Assert.Equal(A(2, 0), block.transform.position.ToCell3());
        Assert.Same(block.GetComponent<TerrainBlock>(), TerrainDb.Get()[A(2, 0)]);
        AssertNoErrors();
    }

    [Fact]
    public void BlockPushedIntoAGapFallsAndLandsOneLevelDown()
    {
        Play(new[] { "E._" }, A(1, 0));
        GrabAndPushEast();

        Assert.Equal(A(2, 0, 0), block.transform.position.ToCell3());
        Assert.Equal(0.5f, block.transform.position.y, 3);
        Assert.Same(block.GetComponent<TerrainBlock>(), TerrainDb.Get()[A(2, 0, 0)]);
        Assert.False(block.moving || block.falling);
        AssertNoErrors();
    }

    [Fact]
    public void BlockAgainstAWallStays()
    {
        Play(new[] { "E.#" }, A(1, 0));
        GrabAndPushEast();

        Assert.Equal(A(1, 0), block.transform.position.ToCell3());
        Assert.Same(block.GetComponent<TerrainBlock>(), TerrainDb.Get()[A(1, 0)]);
        Assert.Equal(A(0, 0), LevelKit.PlayerCell);
        AssertNoErrors();
    }

    [Fact]
    public void TwoKeysAtOnceAreNoPushDirection()
    {
        // W+D lies between the world directions that W and D push (east and south here), as W+A does between north and
        // east: neither is a push.
        Play(new[] { "...", "E..", "..." }, A(1, 1));
        InputTest.Press("Interact");
        Engine.Run(2);
        InputTest.SetValue("Move", new Vector2(1, 1).normalized);
        Engine.Run(30);

        Assert.True(block.isGrabbed);
        Assert.Equal(A(1, 1), block.transform.position.ToCell3());
        Assert.Equal(A(0, 1), LevelKit.PlayerCell);
        AssertNoErrors();
    }
}

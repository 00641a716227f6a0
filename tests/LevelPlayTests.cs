/*
 * These tests lay out one-row levels and play them: a shard and the exit complete the level,
 * record it in the save and lead on to the next scene. A wall blocks a move short of the next
 * cell, and a drop lowers the player by a level.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class LevelPlayTests : GameTest
{
    const string Level1 = "01-First Steps", Level1Id = "c3ec8a382c4f4165dbd45acd918ea499";

    [Fact]
    public void ShardAndExitCompleteTheLevelAndGoOn()
    {
        // The shard is at x = 2 and the exit at x = 4 of the row.
        LevelKit.OnLevelLoad(Level1, new[] { "E.S.X" });
        LevelKit.PlayFromTitle(Level1);

        Assert.True(LevelKit.WalkTo(LevelKit.Cell(WorldHalf.Left, 2, 0)));
        InputTest.Tap("Interact");
        Engine.Run(3);
        Assert.Equal(LevelKit.Cell(WorldHalf.Left, 2, 0), LevelKit.PlayerCell);
        Assert.False(LevelKit.Current.shards[0]);
        var icons = LevelKit.Current.hud.playerInfo.shards.transform;
        // After pickup the first HUD shard icon takes world 0's colour, and the second keeps
        // another colour.
        Assert.Equal(new[] { true, false }, Enumerable.Range(0, icons.childCount).Select(i => icons.GetChild(i).GetComponent<UnityEngine.UI.Image>().color == WorldColors.GetWorldColor(0)));

        LevelKit.Hold(Vector3.right);
        Assert.True(Engine.RunUntil(() => LevelManager.Get().state == LevelManager.State.Completed, 200));
        var save = JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "savedata0")));
        var history = save["historyByLevel"][Level1Id];
        Assert.Equal(1, (int)history["totalCompletions"]);
        // The save records one completion and the collected shard's id.
        Assert.Equal(new[] { "shard-1-1-a" }, history["shardsCollected"].Select(t => (string)t));

        // Submit on the completion screen loads the next level.
        InputTest.Tap("Submit");
        RunUntilScene("02-Two Sides");
        AssertNoErrors();
    }

    [Fact]
    public void WallStopsTheMove()
    {
        LevelKit.OnLevelLoad(Level1, new[] { "E#" });
        LevelKit.PlayFromTitle(Level1);

        LevelKit.Hold(Vector3.right);
        Engine.Run(40);
        Assert.Equal(LevelKit.Cell(WorldHalf.Left, 0, 0), LevelKit.PlayerCell);
        // The player stays in its cell, and its x stops 0.8 past AX.
        Assert.Equal(LevelKit.AX + 0.8f, Player.Get().transform.position.x, 3);
        AssertNoErrors();
    }

    [Fact]
    public void DropMakesThePlayerFallALevel()
    {
        LevelKit.OnLevelLoad(Level1, new[] { "E_" });
        LevelKit.PlayFromTitle(Level1);

        LevelKit.Hold(Vector3.right);
        Engine.Run(40);
        // The fourth argument of Cell gives the level; the player ends one level down, with y at
        // 0.5.
        Assert.Equal(LevelKit.Cell(WorldHalf.Left, 1, 0, 0), LevelKit.PlayerCell);
        Assert.Equal(0.5f, Player.Get().transform.position.y, 3);
        AssertNoErrors();
    }
}

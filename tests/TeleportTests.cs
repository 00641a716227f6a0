/*
 * Plays a level with one row in each world half and checks teleporting. The player moves to the
 * mirrored cell in the other half and leaves a residue effect behind, and the teleport is counted
 * in the saved level history on completion. A second press during a teleport is ignored, and a
 * blocked target cell is refused. A telefollower block crosses with the player, and a probe
 * appears in both halves with a shadow only where teleporting is blocked.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using MoreMountains.Feedbacks;
using Xunit;

public class TeleportTests : GameTest
{
    /// <summary>
    /// The id is the key under historyByLevel in the save file.
    /// </summary>
    const string Level = "02-Two Sides", LevelId = "4e1048db76f54611e77b8bd0db0bac20";

    [Fact]
    public void TeleportMovesToTheMirroredCellAndCountsInTheSession()
    {
        // The left row has the entrance at column 0 and the right row the exit at column 2, so
        // after teleporting the player walks east to finish.
        LevelKit.OnLevelLoad(Level, new[] { "E.." }, new[] { "..X" });
        LevelKit.PlayFromTitle(Level);

        InputTest.Tap("Teleport");
        Engine.Run(20);
        Assert.Equal(LevelKit.Cell(WorldHalf.Right, 0, 0), LevelKit.PlayerCell);
        // The residue stays where the player left.
        var residue = Object.FindObjectsOfType<Transform>().Single(t => t.name == "EffectTeleportResidue(Clone)");
        // The residue is found by its clone name and must lie on the cell the player left.
        Assert.Equal(LevelKit.Cell(WorldHalf.Left, 0, 0), residue.position.ToCell3());

        LevelKit.Hold(Vector3.right);
        Assert.True(Engine.RunUntil(() => LevelManager.Get().state == LevelManager.State.Completed, 200), string.Join("\n", Engine.Log));
        var save = JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "savedata0")));
        // The count reaches the save only when the level is completed.
        Assert.Equal(1, (int)save["historyByLevel"][LevelId]["totalTeleports"]);
        AssertNoErrors();
    }

    [Fact]
    public void ASecondPressWhileTeleportingIsIgnored()
    {
        LevelKit.OnLevelLoad(Level, new[] { "E.." }, new[] { "..X" });
        LevelKit.PlayFromTitle(Level);

        InputTest.Tap("Teleport");
        Engine.Run(2);
        // The second tap comes 2 frames into the first teleport.
        InputTest.Tap("Teleport");
        Engine.Run(150); // past the music's two second crossfade
        Assert.Equal(LevelKit.Cell(WorldHalf.Right, 0, 0), LevelKit.PlayerCell);
        var music = MusicManager.Get();
        // Track B being louder shows the player ended in the right half; the saved count below
        // shows only one teleport happened.
        Assert.True(music.sourceDualB.volume > music.sourceDualA.volume);

        LevelKit.Hold(Vector3.right);
        Assert.True(Engine.RunUntil(() => LevelManager.Get().state == LevelManager.State.Completed, 200));
        var save = JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "savedata0")));
        Assert.Equal(1, (int)save["historyByLevel"][LevelId]["totalTeleports"]);
        AssertNoErrors();
    }

    [Fact]
    public void TeleportIntoABlockedCellIsRefused()
    {
        // The mirrored cell holds '#', so the teleport target is blocked.
        LevelKit.OnLevelLoad(Level, new[] { "E" }, new[] { "#" });
        LevelKit.PlayFromTitle(Level);

        InputTest.Tap("Teleport");
        Engine.Run(20);
        Assert.Equal(LevelKit.Cell(WorldHalf.Left, 0, 0), LevelKit.PlayerCell);
        // The failure effect is spawned as a child of the player.
        Assert.NotNull(Player.Get().transform.Find("EffectTeleportFail(Clone)"));
        AssertNoErrors();
    }

    [Fact]
    public void TelefollowerCarriesThePlayerAcross()
    {
        // The telefollower block stands on a low floor in A; its mirrored cell in B is free above a low floor.
        LevelKit.OnLevelLoad(Level, new[] { "E_" }, new[] { "._" }, lv => Telefollower(LevelKit.Cell(WorldHalf.Left, 1, 0, 0)));
        LevelKit.PlayFromTitle(Level);
        // The player first walks onto the cell above the telefollower.
        Assert.True(LevelKit.WalkTo(LevelKit.Cell(WorldHalf.Left, 1, 0)));

        InputTest.Tap("Teleport");
        Engine.Run(20);
        // The follower block must now be at the mirrored low cell; the null-conditional makes a
        // missing block fail the assertion instead of throwing.
        Assert.NotNull(TerrainDb.Get()[LevelKit.Cell(WorldHalf.Right, 1, 0, 0)]?.GetComponent<TeleportFollower>());
        Assert.Equal(LevelKit.Cell(WorldHalf.Right, 1, 0), LevelKit.PlayerCell);
        AssertNoErrors();
    }

    [Fact]
    public void ProbeShowsTheShadowInTheOtherHalfWhereTeleportIsBlocked()
    {
        LevelKit.OnLevelLoad(Level, new[] { "E" }, new[] { "#" });
        LevelKit.PlayFromTitle(Level);

        Engine.Run(40); // past the probe cooldown from the start of game time
        InputTest.Tap("Probe");
        Engine.Run(3);
        var probes = Object.FindObjectsOfType<Probe>().OrderBy(p => p.transform.position.x).ToArray();
        // Sorted by x, the left probe is at the player's cell and the right one at the mirrored
        // cell.
        Assert.Equal(new[] { LevelKit.Cell(WorldHalf.Left, 0, 0), LevelKit.Cell(WorldHalf.Right, 0, 0) }, probes.Select(p => p.transform.position.ToCell3()));
        // Only the probe in the blocked half shows the player's shadow.
        Assert.Equal(new[] { false, true }, probes.Select(p => p.playerShadow.activeSelf));
        Engine.Run(500); // the particles' duration and lifetime, 5 s each
        // Once their particles finish, the probes are removed.
        Assert.Empty(Object.FindObjectsOfType<Probe>());
        AssertNoErrors();
    }

    /// <summary>A movable block that follows the player's teleport.</summary>
    static TeleportFollower Telefollower(Cell3 cell) =>
        LevelKit.Inactive<TeleportFollower>("Telefollower", LevelKit.Current.root.transform, t =>
        {
            t.transform.position = cell.center;
            var b = t.gameObject.AddComponent<TerrainBlock>();
            // A movable, flat terrain block, so the terrain lookup after the teleport finds it
            // under its new cell.
            b.presence = TerrainBlock.Presence.Movable;
            b.traversability = TerrainBlock.Traversability.Flat;
            t.mesh = t.gameObject.AddComponent<MeshRenderer>();
            t.chargeEffect = LevelKit.New("Charge", t.transform);
            t.shadow = LevelKit.New("Shadow", t.transform);
            t.teleportFeedback = LevelKit.New("Feedback", t.transform).AddComponent<MMF_Player>();
        });
}

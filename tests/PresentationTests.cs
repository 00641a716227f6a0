/*
 * Checks how a loaded level is dressed. Skin configs map a block's shape and variant to a prefab,
 * and a scene decorator adds one decal per dropdown direction. The saved sfx volume sets the
 * mixer, the persistent sound player is made only once, and the two music tracks swap volume when
 * the player teleports. Each test registers its level layout with LevelKit before starting from
 * the title, then reads state through the managers' Get accessors.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>What dresses a level: block skins, dropdown decals, the sound mix and the music per world half.</summary>
public class PresentationTests : GameTest
{
    const string Level1 = "01-First Steps";

    /// <summary>
    /// Builds an unsaved skin config of the given kind. Its single ramp prefab is named after the
    /// skin, so a Lab config's ramp is called "Lab ramp". The assertions below expect the second
    /// wall for HighlightWalkable and the first for HighlightNonWalkable.
    /// </summary>
    static T Config<T>(BlockSkin.Type skin, params GameObject[] walls) where T : SkinConfig
    {
        var c = ScriptableObject.CreateInstance<T>();
        c.skinType = skin;
        c.wallPrefabs = walls;
        c.rampPrefabs = new[] { new GameObject(skin + " ramp") };
        return c;
    }

    [Fact]
    public void BlockPrefabIsChosenBySkinShapeAndVariant()
    {
        GameObject wall = new("Lab wall"), highlighted = new("Lab wall walkable"), stone = new("Stone wall");
        var skins = ScriptableObject.CreateInstance<SkinList>();
        skins.skinConfigs = new SkinConfig[] { Config<CrumblingSkinConfig>(BlockSkin.Type.Stone, stone), Config<HighTechSkinConfig>(BlockSkin.Type.Lab, wall, highlighted) };
        TerrainBlock block = null;
        // The callback runs when the level loads, so the block exists only after PlayFromTitle; it
        // is kept for the lookups below.
        LevelKit.OnLevelLoad(Level1, new[] { "E." }, extra: lv =>
        {
            block = LevelKit.Block(LevelKit.Cell(WorldHalf.Left, 1, 0), lv.root.transform);
            block.skinType = BlockSkin.Type.Lab;
        });
        LevelKit.PlayFromTitle(Level1);

        // The skin list is built here and never handed to the game; only the block's shape and
        // skin type come from the level.
        var config = skins.GetSkinConfig(block.skinType);
        Assert.Same(highlighted, config.GetPrefab(block.shape, TerrainBlock.Variant.HighlightWalkable));
        Assert.Same(wall, config.GetPrefab(block.shape, TerrainBlock.Variant.HighlightNonWalkable));
        Assert.Equal("Lab ramp", config.GetPrefab(TerrainBlock.Shape.Ramp, TerrainBlock.Variant.Default).name);
        // A config with a single wall prefab still answers the walkable variant with that prefab.
        Assert.Same(stone, skins.GetSkinConfig(BlockSkin.Type.Stone).GetPrefab(block.shape, TerrainBlock.Variant.HighlightWalkable));
        AssertNoErrors();
    }

    [Fact]
    public void DropdownDecalsArePlacedPerDirection()
    {
        // The entrance floor drops to the east and to the west; the first floor has no drop.
        LevelKit.OnLevelLoad(Level1, new[] { ".._E_" }, extra: lv => Make<SceneDecorator>("SceneDecorator"));
        LevelKit.PlayFromTitle(Level1);

        // Column 3 holds the entrance; its floor block is the cell below it.
        var block = TerrainDb.Get()[LevelKit.Cell(WorldHalf.Left, 3, 0).down];
        Assert.Equal(Dir.Flag.East | Dir.Flag.West, block.dropdowns);
        var decalDirs = Enumerable.Range(0, block.transform.childCount).Select(i => Dir.FromRotation(block.transform.GetChild(i).rotation));
        // Directions are sorted before comparing, so the order of the decal children does not
        // matter.
        Assert.Equal(new Dir.Flag?[] { Dir.Flag.West, Dir.Flag.East }, decalDirs.OrderBy(d => d));
        // Column 0's neighbour at column 1 is a plain cell, so its floor gets no decals.
        Assert.Equal(0, TerrainDb.Get()[LevelKit.Cell(WorldHalf.Left, 0, 0).down].transform.childCount);
        AssertNoErrors();
    }

    [Fact]
    public void SoundMixSetsTheSfxAttenuation()
    {
        // The save holds only the sfx volume, which is read at startup before the title loads.
        File.WriteAllText(Path.Combine(DataDir, "savedata0"), "{'version': 'SaveDataV0', 'settings': {'volumeSfx': 0.5}}");
        AnsweredPrivacyPrompt(false);
        StartGame("TitleMenu");

        var sfx = SfxManager.Get();
        Assert.True(sfx.mixer.GetFloat("sfxVolume", out var att));
        // A volume of 0.5 lands on -11.5, halfway between the -23 and 0 bounds the settings tests
        // use for the sfx mixer; the comparison uses three decimals.
        Assert.Equal(-11.5f, att, 3);
        sfx.SetMixScale(0);
        sfx.mixer.GetFloat("sfxVolume", out att);
        // A scale of zero gives the fixed mute value, not the low end of that range.
        Assert.Equal(AudioUtil.MuteAttenuation, att);
        AssertNoErrors();
    }

    [Fact]
    public void PersistentSoundPlayerIsMadeOnce()
    {
        var prefab = Resources.Load<GameObject>("Prefabs/SfxPlayer");
        // The first call creates the player and reports true; a second call with the same prefab
        // reports false.
        Assert.True(MonoBehaviourPersistentSingleton<SfxManager>.InitWithPrefab(prefab));
        Assert.False(MonoBehaviourPersistentSingleton<SfxManager>.InitWithPrefab(prefab));
        Engine.Run(1);
        // After a frame exactly one manager exists, so the second call made nothing.
        Assert.Single(Object.FindObjectsOfType<SfxManager>());
    }

    [Fact]
    public void MusicFollowsThePlayersWorldHalf()
    {
        LevelKit.OnLevelLoad(Level1, new[] { "E." }, new[] { ".." });
        LevelKit.PlayFromTitle(Level1);
        // The teleport's effects: blank objects.
        var prefabs = GameManager.Get().prefabs;
        // Both teleport effects point at one blank object, so teleporting spawns no effect
        // content.
        prefabs.effectTeleport = prefabs.effectTeleportResidue = new GameObject("TeleportEffect");
        var music = MusicManager.Get();
        Assert.Equal(("musicAPMLevel1", "musicAPMLevel2"), (music.sourceDualA.clip.name, music.sourceDualB.clip.name));
        Assert.True(music.sourceDualA.isPlaying && music.sourceDualB.isPlaying);
        // In the left half, track A plays at full volume and track B is silent though already
        // running.
        Assert.Equal((1f, 0f), (music.sourceDualA.volume, music.sourceDualB.volume));

        InputTest.Tap("Teleport");
        Assert.True(Engine.RunUntil(() => LevelKit.PlayerCell == LevelKit.Cell(WorldHalf.Right, 0, 0), 50));
        // The extra frames let the crossfade finish before the volumes are read.
        Engine.Run(110);
        Assert.Equal((0f, 1f), (music.sourceDualA.volume, music.sourceDualB.volume));
        AssertNoErrors();
    }
}

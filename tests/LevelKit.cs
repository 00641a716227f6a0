// LevelKit: builds a level scene in code, the way the game's level scenes hold it, and plays it from the title.
// How to use (in a GameTest subclass):
//   LevelKit.OnLevelLoad("01-First Steps", new[] { "E.S.X" }, new[] { "....." }, lv => { /* own objects */ });
//   LevelKit.PlayFromTitle("01-First Steps");          // title -> RequestScene -> runs until LevelManager Gameplay
//   Assert.True(LevelKit.WalkTo(LevelKit.Cell(WorldHalf.Left, 2, 0)));  // walks by Move input; Hold/Stop for raw input
// Layout: one string per row, top row = north (highest z), column = x; "mapA" is world half A (x < 0), "mapB" half B
// (x >= 0). Column c, row z of A is cell x = AX + c, of B x = BX + c: the two are each other's dual cells
// (Util.GetDualCell with the default camera offset 199.5). The floor blocks are at y = 0 and the player stands in
// y = 1. Chars: '.' floor, '#' wall (a floor with a block on top), '_' low floor (y = -1; a floor next to it gets a
// dropdown toward it), 'E' entrance, 'S' shard (ids taken in order from the level's WorldList shards), 'X' exit door,
// ' ' nothing. Camera rig: CameraController/CameraRig/WorldA_Camera and WorldB_Camera (orthographic).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using TMPro;
using Xunit;

public static class LevelKit
{
    public const int AX = -200, BX = 199;

    /// <summary>The objects of the level scene built last (valid after its load).</summary>
    public class Scene
    {
        public GameObject root;          // parent of terrain, shards and exit (not of the singletons)
        public GameplayHUD hud;
        public GameUI ui;
        public CameraController cam;
        public LevelManager levelManager;
        public readonly List<Shard> shards = new();
        public ExitDoor exit;
    }

    public static Scene Current { get; private set; }
    static Transform templates; // inactive originals of the icons and health segments the UI instantiates

    /// <summary>The cell the player stands in (y = 1 on the floor) at column x, row z of a half's layout.</summary>
    public static Cell3 Cell(WorldHalf half, int x, int z, int y = 1) =>
        new Vector3Int((half == WorldHalf.Left ? AX : BX) + x, y, z).ToCell3();

    public static Cell3 PlayerCell => Player.Get().transform.position.ToCell3();

    /// <summary>Builds the level each time the scene loads; extra runs last, with LevelManager already there.</summary>
    public static void OnLevelLoad(string scene, string[] mapA, string[] mapB = null, Action<Scene> extra = null) =>
        SceneManager.sceneLoaded += (s, mode) =>
        {
            if (s.name != scene) return;
            Current = Build(scene, mapA, mapB ?? new string[0]);
            extra?.Invoke(Current);
        };

    /// <summary>From a later run's title (privacy answered) to the level, until the player has control.</summary>
    public static void PlayFromTitle(string scene)
    {
        Telemetry.SetOptInPref(false);
        Program.LoadEntryScene();
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "TitleMenu", 600), "no title");
        bool shown = false;
        GameManager.Get().onFadeInComplete += () => shown = true;
        Assert.True(Engine.RunUntil(() => shown, 100), "title not faded in");
        GameManager.Get().RequestScene(scene);
        Assert.True(Engine.RunUntil(() => LevelManager.TryGet(false) is { state: LevelManager.State.Gameplay }, 600),
            "no gameplay\n" + string.Join("\n", Engine.Log));
    }

    /// <summary>Holds the Move input that walks the player along worldDir, as seen by the camera of its half.</summary>
    public static void Hold(Vector3 worldDir)
    {
        var p = Player.Get().transform.position;
        var cam = CameraController.Get().GetCameraForPos(p.x);
        var screen = cam.WorldToScreenPoint(p + worldDir) - cam.WorldToScreenPoint(p);
        InputTest.SetValue("Move", new Vector2(screen.x, screen.y).normalized);
    }

    public static void Stop() => InputTest.SetValue("Move", Vector2.zero);

    /// <summary>Walks by input to the middle of a cell (steering every frame), then lets go; false if not reached.</summary>
    public static bool WalkTo(Cell3 target, int maxFrames = 300)
    {
        bool reached = Engine.RunUntil(() =>
        {
            var d = target.center - Player.Get().transform.position;
            d.y = 0;
            if (PlayerCell == target && d.magnitude < 0.15f) return true;
            Hold(d);
            return false;
        }, maxFrames);
        Stop();
        Engine.Run(2);
        return reached;
    }

    static Scene Build(string scene, string[] mapA, string[] mapB)
    {
        var lv = new Scene { root = new GameObject("Level") };
        templates = New("Templates", null).transform;
        templates.gameObject.SetActive(false);
        new GameObject("TerrainDb").AddComponent<TerrainDb>();
        lv.cam = Inactive<CameraController>("CameraController", null, c =>
        {
            foreach (var n in new[] { "WorldA_Camera", "WorldB_Camera" })
                New("CameraRig/" + n, c.transform).AddComponent<Camera>().orthographic = true;
        });
        new GameObject("PushableHelper").AddComponent<PushableHelper>();
        lv.hud = BuildHud();
        lv.ui = BuildUi();

        WorldList.Get().GetLevelBySceneName(scene, out var level);
        var shardIds = new Queue<string>(level.shards ?? new string[0]);
        var entrances = Inactive<BlockMap>("Block Map - Entrance", null, m => m.type = BlockMapType.Entrance);
        Layout(lv, mapA, AX, shardIds, entrances.transform);
        Layout(lv, mapB, BX, shardIds, entrances.transform);

        lv.levelManager = Inactive<LevelManager>("LevelManager", null, m =>
        {
            m.musicA = new AudioClip { name = "musicAPMLevel1" };
            m.musicB = new AudioClip { name = "musicAPMLevel2" };
        });
        return lv;
    }

    static void Layout(Scene lv, string[] rows, int x0, Queue<string> shardIds, Transform entrances)
    {
        var floors = new List<(Cell3 cell, TerrainBlock block)>();
        for (int r = 0; r < rows.Length; r++)
            for (int x = 0; x < rows[r].Length; x++)
            {
                char ch = rows[r][x];
                if (ch == ' ') continue;
                var stand = new Vector3Int(x0 + x, 1, rows.Length - 1 - r).ToCell3();
                var floor = ch == '_' ? stand.down.down : stand.down;
                floors.Add((floor, Block(floor, lv.root.transform)));
                if (ch == '#') Block(stand, lv.root.transform);
                if (ch == 'E') New("Entrance", entrances).AddComponent<PlayerEntrance>().transform.position = stand.ToVector3() + new Vector3(0.5f, 0, 0.5f);
                if (ch == 'S') lv.shards.Add(Shard(stand, shardIds.Count > 0 ? shardIds.Dequeue() : "shard-" + stand, lv.root.transform));
                if (ch == 'X') lv.exit = Exit(stand, lv.root.transform);
            }
        var tdb = TerrainDb.Get();
        foreach (var (cell, block) in floors)
            foreach (var dir in Dir.All)
                if (!tdb.Has(cell.Neighbor(dir)) && !tdb.Has(cell.Neighbor(dir).up) && tdb.IsFlat(cell.Neighbor(dir).down))
                    block.dropdowns |= dir;
    }

    /// <summary>A static flat block filling a cell (registers itself in TerrainDb).</summary>
    public static TerrainBlock Block(Cell3 cell, Transform parent = null) =>
        Inactive<TerrainBlock>("Block " + cell, parent, b =>
        {
            b.transform.position = cell.center;
            b.traversability = TerrainBlock.Traversability.Flat;
            b.shape = TerrainBlock.Shape.Wall;
        });

    /// <summary>A ramp in a cell, rising toward up (the player walks up it from the cell on the other side).</summary>
    public static TerrainBlock Ramp(Cell3 cell, Dir.Flag up, Transform parent = null) =>
        Inactive<TerrainBlock>("Ramp " + cell, parent, b =>
        {
            b.transform.position = cell.center;
            b.transform.rotation = Dir.ToRotation(up);
            b.traversability = TerrainBlock.Traversability.Ramp;
            b.shape = TerrainBlock.Shape.Ramp;
        });

    /// <summary>A shard picked up with Interact (its Interactable runs StartPickup, then CompletePickup).</summary>
    public static Shard Shard(Cell3 cell, string guid, Transform parent = null) =>
        Inactive<Shard>("Shard " + guid, parent, s =>
        {
            s.transform.position = cell.center;
            s.guid = guid;
            s.gameObject.AddComponent<MeshRenderer>();
            var i = s.gameObject.AddComponent<Interactable>();
            i.onInteract.AddListener(s.StartPickup);
            i.onInteract.AddListener(s.CompletePickup);
        });

    /// <summary>An exit door whose cell Trigger calls ExitDoor.OnTriggered.</summary>
    public static ExitDoor Exit(Cell3 cell, Transform parent = null) =>
        Inactive<ExitDoor>("ExitDoor", parent, d =>
        {
            d.transform.position = cell.center;
            d.gameObject.AddComponent<Trigger>().callback.AddListener(d.OnTriggered);
        });

    static GameplayHUD BuildHud()
    {
        return Inactive<GameplayHUD>("GameplayHUD", null, h =>
        {
            h.gameObject.AddComponent<RectTransform>();
            h.divider = New("Divider", h.transform);
            h.playerInfo = Ui<PlayerInfo>("PlayerInfo", h.transform);
            h.playerInfo.shards = ShardRow(h.playerInfo.transform);
            h.playerInfo.keyInfo = Ui<RectTransform>("Keys", h.playerInfo.transform);
            h.playerInfo.keySlots = new[] { Ui<Image>("Slot", h.playerInfo.keyInfo) };
            var p = h.pickupIndicator = Ui<PickupIndicator>("PickupIndicator", h.transform);
            p.container = p.gameObject;
            p.pickupImage = Ui<Image>("Image", p.transform);
            p.pickupPlusOne = Ui<Image>("PlusOne", p.transform);
            p.pickupFeedback = New("Feedback", p.transform).AddComponent<MMF_Player>();
            var prompt = h.interactPrompt = Ui<PromptIcon>("InteractPrompt", h.transform);
            prompt.buttonText = New("ButtonText", prompt.transform);
            prompt.buttonPrompt = Ui<TextMeshProUGUI>("Prompt", prompt.buttonText.transform);
            prompt.buttonLabel = Ui<TextMeshProUGUI>("Label", prompt.buttonText.transform);
            prompt.indicatorImage = New("Indicator", prompt.transform);
            prompt.bgShadow = New("Shadow", prompt.transform);
            Inactive<HealthBar>("HealthBar", h.transform, b =>
            {
                b.healthBarPrefab = New("Segment", templates).AddComponent<MMProgressBar>();
                b.invincibleIndicator = Ui<Image>("Invincible", b.transform);
                b.segmentContainer = New("Segments", b.transform).transform;
            });
        });
    }

    static GameUI BuildUi()
    {
        var ui = Inactive<GameUI>("GameUI", null, g =>
        {
            g.gameObject.AddComponent<RectTransform>();
            g.gameObject.AddComponent<ScreenBlur>().globalVolume = g.gameObject.AddComponent<UnityEngine.Rendering.Volume>();
        });
        ui.levelComplete = Overlay<LevelComplete>("LevelComplete", ui.transform, c => c.shards = ShardRow(c.transform),
            () => LevelManager.Get().OnEndMenuContinue());
        ui.areaComplete = Overlay<AreaComplete>("AreaComplete", ui.transform, a =>
        {
            a.shards = ShardRow(a.transform);
            a.completionText = a.nextWorldButtonText = a.regularCompletedText = a.regularTotalText = a.unlockableCompletedText =
                a.unlockableTotalText = a.shardsCollectedText = a.shardsTotalText = a.playtimeValueText = Ui<TextMeshProUGUI>("Text", a.transform);
            a.displayFeedback = New("Display", a.transform).AddComponent<MMF_Player>();
            for (int i = 0; i < 3; i++) a.displayFeedback.FeedbacksList.Add(new MMF_TMPCountTo());
        }, () => LevelManager.Get().OnEndMenuContinue());
        return ui;
    }

    /// <summary>A row of shard icons, made from inactive icon templates.</summary>
    public static ShardDisplay ShardRow(Transform parent)
    {
        var row = Ui<ShardDisplay>("Shards", parent);
        row.gameObject.AddComponent<HorizontalLayoutGroup>();
        row.collectedPrefab = Ui<Image>("Collected", templates).gameObject;
        row.uncollectedPrefab = Ui<Image>("Uncollected", templates).gameObject;
        return row;
    }

    /// <summary>
    /// An inactive overlay (end-of-level screen, menu...) with a MenuOptionController and one MenuOption per action, in
    /// order (submit clicks the focused one), the way the game's overlays are wired.
    /// </summary>
    public static T Overlay<T>(string name, Transform parent, Action<T> init, params UnityAction[] options) where T : Component
    {
        var overlay = Inactive<T>(name, parent, o =>
        {
            init(o);
            var menu = New("Menu", o.transform).AddComponent<MenuOptionController>();
            foreach (var action in options)
            {
                var option = Inactive<MenuOption>("Option", menu.transform, m => m.label = Ui<TextMeshProUGUI>("Label", m.transform));
                option.GetComponent<Button>().onClick.AddListener(option.OnButtonClick);
                option.clickCallback.AddListener(action);
            }
        });
        overlay.gameObject.SetActive(false);
        return overlay;
    }

    /// <summary>Adds T to a new object while it is inactive, so its fields are set before Awake/OnEnable run.</summary>
    public static T Inactive<T>(string name, Transform parent, Action<T> init) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        var c = go.GetComponent<T>() ?? go.AddComponent<T>();
        init(c);
        go.SetActive(true);
        return c;
    }

    /// <summary>A UI object (RectTransform) under parent with component T.</summary>
    public static T Ui<T>(string name, Transform parent) where T : Component
    {
        var go = New(name, parent);
        if (go.GetComponent<RectTransform>() == null) go.AddComponent<RectTransform>();
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    /// <summary>The object at path under parent ("A/B": a chain of children), made where missing.</summary>
    public static GameObject New(string path, Transform parent)
    {
        foreach (var name in path.Split('/'))
        {
            var found = parent != null ? parent.Find(name) : null;
            var go = found != null ? found.gameObject : new GameObject(name);
            if (found == null && parent != null) go.transform.SetParent(parent, false);
            parent = go.transform;
        }
        return parent.gameObject;
    }
}

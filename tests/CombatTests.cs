/*
 * These tests build a turret into a level scene by hand and check the combat around it. A fully
 * charged heavy shot destroys the turret, and the shot counts in the saved history. The turret's
 * shots lower the player's health and the HUD bars. The health bar drops one bar per lost point.
 * Death opens the failed screen, whose second option restarts the level with one more health
 * point. Turret, Feedback and Failed build objects inside OnLevelLoad callbacks, and History
 * re-reads this level's entry from the save file after each step that writes it.
 */
using System.IO;
using System.Linq;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class CombatTests : GameTest
{
    /// <summary>
    /// The id is the key of this level's entry under historyByLevel in the save file.
    /// </summary>
    const string Level1 = "01-First Steps", Level1Id = "c3ec8a382c4f4165dbd45acd918ea499";

    /// <summary>A turret standing in a cell as level scenes hold it: body, beam, fire point, feedbacks wired back.</summary>
    static Turret Turret(Cell3 cell) =>
        LevelKit.Inactive<Turret>("Turret", LevelKit.Current.root.transform, t =>
        {
            t.gameObject.layer = LayerMask.NameToLayer("StationaryEnemy");
            t.transform.position = cell.center;
            t.gameObject.AddComponent<BoxCollider>();
            t.turretBody = LevelKit.New("Body", t.transform).AddComponent<MeshRenderer>();
            // The body gets a two-slot material array whose slots are left empty.
            t.turretBody.sharedMaterials = new Material[2];
            t.turretBeam = LevelKit.New("Body/Beam", t.transform).AddComponent<MeshRenderer>();
            t.firePos = LevelKit.New("Body/FirePos", t.transform).transform;
            // Each feedback reports its completion back to the turret, so the turret's startle and
            // recharge steps finish when these players complete.
            t.startledFeedback = Feedback("Startled", t.transform, t.StartleComplete);
            t.rechargeFeedback = Feedback("Recharge", t.transform, t.rechargeComplete,
                new MMF_Scale(), new MMF_Scale(), new MMF_Pause { PauseDuration = 2.75f });
            t.damagedFeedback = Feedback("Damaged", t.transform, null);
            t.damage1effect = LevelKit.New("Smoke", t.transform).AddComponent<ParticleSystem>();
            t.damage2effect = LevelKit.New("Sparks", t.transform).AddComponent<ParticleSystem>();
            // The turret has 3 max health, and every damage event is passed to the turret's
            // onTakeDamage.
            var health = t.gameObject.AddComponent<Damageable>();
            health.maxHealth = 3;
            health.onTakeDamage.AddListener(t.onTakeDamage);
        });

    static MMF_Player Feedback(string name, Transform parent, UnityAction onComplete, params MMF_Feedback[] list)
    {
        // The player goes under a "Feedbacks/" path below the parent, and the given feedbacks keep
        // their order. A null onComplete adds no listener, as for damagedFeedback.
        var f = LevelKit.New("Feedbacks/" + name, parent).AddComponent<MMF_Player>();
        f.FeedbacksList.AddRange(list);
        if (onComplete != null) f.Events.OnComplete.AddListener(onComplete);
        return f;
    }

    /// <summary>The failed screen with its options in order: retry, retry with more health, level select.</summary>
    static LevelFailed Failed(GameUI ui)
    {
        // The three actions map to the menu options in order. Index 1, retry with more health, is
        // the one the button lookup below takes.
        var failed = LevelKit.Overlay<LevelFailed>("LevelFailed", ui.transform, f =>
            {
                f.menuContainer = LevelKit.Ui<Image>("Container", f.transform);
                f.retryWithHealthText = LevelKit.Ui<TextMeshProUGUI>("RetryText", f.transform);
            },
            () => LevelManager.Get().OnEndMenuReplay(), () => LevelManager.Get().OnEndMenuReplayPlusHealth(),
            () => LevelManager.Get().OnEndMenuLevelSelect());
        // Overlay is expected to have built a "Menu" child holding the MenuOptionController.
        failed.menu = failed.transform.Find("Menu").GetComponent<MenuOptionController>();
        failed.retryWithHealthButton = failed.menu.transform.GetChild(1).GetComponent<Button>();
        return failed;
    }

    /// <summary>
    /// The save file is read again on every call, so each assert sees the latest write.
    /// </summary>
    JToken History() => JObject.Parse(File.ReadAllText(Path.Combine(DataDir, "savedata0")))["historyByLevel"][Level1Id];

    static void AimAt(Vector3 pos)
    {
        // The camera is chosen by the target's x position; the z of the screen point is dropped.
        var cam = CameraController.Get().GetCameraForPos(pos.x);
        var screen = cam.WorldToScreenPoint(pos);
        InputTest.MoveMouse(new Vector2(screen.x, screen.y));
    }

    [Fact]
    public void HeavyShotDestroysTheTurret()
    {
        Turret turret = null;
        LevelKit.OnLevelLoad(Level1, new[] { "E...X" }, extra: lv => turret = Turret(LevelKit.Cell(WorldHalf.Left, 2, 0)));
        LevelKit.PlayFromTitle(Level1);

        AimAt(turret.transform.position);
        InputTest.Press("Interact");
        // Holding Interact for 70 frames charges the shot to Heavy before it is fired by the
        // release.
        Engine.Run(70);
        Assert.Equal(Player.ShotPower.Heavy, Player.Get().GetShotPower());
        InputTest.Release("Interact");
        // The check relies on Unity's overloaded null test: a destroyed turret compares as false.
        Assert.True(Engine.RunUntil(() => !turret, 50), "turret still standing");

        LevelKit.Hold(Vector3.right);
        Assert.True(Engine.RunUntil(() => LevelManager.Get().state == LevelManager.State.Completed, 200));
        // The save counts exactly one shot fired and one hit.
        Assert.Equal(1, (int)History()["totalShots"]);
        Assert.Equal(1, (int)History()["totalShotsHit"]);
        AssertNoErrors();
    }

    [Fact]
    public void TurretShotHurtsThePlayer()
    {
        // The turret stands three cells east of the start, in the same row.
        LevelKit.OnLevelLoad(Level1, new[] { "E..." }, extra: lv => Turret(LevelKit.Cell(WorldHalf.Left, 3, 0)));
        LevelKit.PlayFromTitle(Level1);

        var health = Player.Get().GetComponent<Damageable>();
        Assert.Equal(Player.DefaultHPSetting, health.currentHealth);
        Assert.True(Engine.RunUntil(() => health.currentHealth < Player.DefaultHPSetting, 100), "not hit");
        Engine.Run(2);
        // After the hit, health is 2, which shows as two full bars and one empty one.
        Assert.Equal(2, health.currentHealth);
        var bars = LevelKit.Current.hud.GetComponentsInChildren<MMProgressBar>();
        Assert.Equal(new[] { 1f, 1f, 0f }, bars.Select(b => b.BarTarget));
        AssertNoErrors();
    }

    [Fact]
    public void HealthBarShowsEveryLostPoint()
    {
        LevelKit.OnLevelLoad(Level1, new[] { "E..." });
        LevelKit.PlayFromTitle(Level1);
        float[] Bars() => LevelKit.Current.hud.GetComponentsInChildren<MMProgressBar>().Select(b => b.BarTarget).ToArray();

        var health = Player.Get().GetComponent<Damageable>();
        // Two points are taken in a single call, and the bars must still drop by two, to [1, 0,
        // 0].
        health.TakeDamage(2);   // two points in one frame
        Engine.Run(2);
        Assert.Equal(new[] { 1f, 0f, 0f }, Bars());

        // Rebuilding the display while below max health must give the same bars.
        HealthBar.Get().UpdateHealthDisplay();   // rebuilt below max health
        Engine.Run(2);
        Assert.Equal(new[] { 1f, 0f, 0f }, Bars());
    }

    [Fact]
    public void DeathFailsTheLevelAndReplayRestartsIt()
    {
        LevelKit.OnLevelLoad(Level1, new[] { "E..." }, extra: lv =>
        {
            Turret(LevelKit.Cell(WorldHalf.Left, 3, 0));
            lv.ui.levelFailed = Failed(lv.ui);
        });
        LevelKit.PlayFromTitle(Level1);

        // The level may take up to 600 frames of turret fire to fail.
        Assert.True(Engine.RunUntil(() => LevelManager.Get().state == LevelManager.State.Failed, 600), "not failed");
        var failed = LevelKit.Current.ui.levelFailed;
        Assert.True(failed.gameObject.activeSelf);
        Assert.Equal("Retry with +1 health", failed.retryWithHealthText.text);
        Assert.Equal(1, (int)History()["totalDeaths"]);
        // One death and three hits are recorded by the time the failed screen shows.
        Assert.Equal(3, (int)History()["totalHits"]);

        Engine.Run(10);
        // One step down moves the focus from Retry to the +1 health option, which Submit then
        // picks.
        InputTest.SetValue("Navigate", new Vector2(0, -1));
        Engine.Run(2);
        InputTest.SetValue("Navigate", Vector2.zero);
        InputTest.Tap("Submit");
        // A new levelFailed instance shows that the level was rebuilt. TryGet(false) may return
        // null, and the property pattern then fails without throwing.
        Assert.True(Engine.RunUntil(() => LevelKit.Current.ui.levelFailed != failed &&
            LevelManager.TryGet(false) is { state: LevelManager.State.Gameplay }, 600), "no replay");
        // The extra point reaches both the player's health and the session setting, 4 in each.
        Assert.Equal(4, Player.Get().GetComponent<Damageable>().currentHealth);
        Assert.Equal(4, GameManager.Get().playerSession.settings.playerHealth);
        AssertNoErrors();
    }
}

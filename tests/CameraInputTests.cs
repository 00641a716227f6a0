/*
 * These tests drive the game only through simulated input and check what the camera and the
 * control scheme do with it. The first test turns the step camera by 90 degrees and shows that the
 * same screen-up push then moves a crate the other way. The second switches to the gamepad scheme
 * by stick input and back by a mouse click, checking the cursor each time. The third shows that a
 * click in the same frame a menu starts taking input does nothing. Levels and scenes are
 * registered in callbacks before the game starts; the engine is then stepped frame by frame.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

public class CameraInputTests : GameTest
{
    /// <summary>
    /// Both level tests load this scene; OnLevelLoad registers the layout under this name, and
    /// PlayFromTitle then enters it.
    /// </summary>
    const string Level1 = "01-First Steps";

    // A pushable block as the levels hold one: a terrain block that moves, with its direction indicators.
    static Pushable Crate(Cell3 cell) => LevelKit.Inactive<TerrainBlock>("Crate", null, b =>
    {
        b.transform.position = cell.center;
        b.traversability = TerrainBlock.Traversability.Flat;
        b.gameObject.AddComponent<MovableTerrainBlock>();
        // The Pushable's indicators object is created as a child of the block, and its four
        // direction children are assigned in one tuple assignment.
        var ind = b.gameObject.AddComponent<Pushable>().indicators = LevelKit.New("Indicators", b.transform).AddComponent<PushableDirectionIndicators>();
        (ind.northIndicator, ind.southIndicator, ind.eastIndicator, ind.westIndicator) =
            (LevelKit.New("N", ind.transform), LevelKit.New("S", ind.transform), LevelKit.New("E", ind.transform), LevelKit.New("W", ind.transform));
    }).GetComponent<Pushable>();

    // Grabs the crate, holds screen-up (W) until one push is done, lets go; the crate's cell after it.
    static Cell3 PushUp(Pushable crate)
    {
        // The start cell is recorded so the wait below can tell that a push happened.
        var from = crate.transform.position.ToCell3();
        InputTest.Press("Interact");
        // Two frames let the grab register before a move value is set.
        Engine.Run(2);
        InputTest.SetValue("Move", Vector2.up);
        // Both conditions are needed: the cell can change while the crate is still sliding. The
        // wait gives up after 100 frames, and the assert then fails.
        Assert.True(Engine.RunUntil(() => crate.transform.position.ToCell3() != from && !crate.moving, 100));
        // Movement is stopped before Interact is released. The two frames that follow let the
        // release be processed before the final cell is read.
        LevelKit.Stop();
        InputTest.Release("Interact");
        Engine.Run(2);
        return crate.transform.position.ToCell3();
    }

    [Fact]
    public void StepRotationTurnsTheCameraAndThePushFrame()
    {
        UseBuildConfig("{\"enableDebug\": true}");
        // The step camera, as a developer's debug settings file beside the program chooses it.
        Directory.CreateDirectory(Path.Combine(DataDir, "dev"));
        // The settings file is written under DataDir, which becomes the working directory on the
        // next line.
        File.WriteAllText(Path.Combine(DataDir, "dev", "debug-settings.json"), "{\"cameraControlMode\": \"Step\"}");
        Directory.SetCurrentDirectory(DataDir);
        Pushable crate = null;
        LevelKit.OnLevelLoad(Level1, new[] { "...", "...", ".E.", "..." }, extra: lv =>
        {
            crate = Crate(LevelKit.Cell(WorldHalf.Left, 1, 2));
            // The HUD's four direction prompt slots are filled with copies of its interact prompt,
            // each parented to the HUD.
            var h = lv.hud;
            (h.dirPrompt1, h.dirPrompt2, h.dirPrompt3, h.dirPrompt4) = (Object.Instantiate(h.interactPrompt, h.transform),
                Object.Instantiate(h.interactPrompt, h.transform), Object.Instantiate(h.interactPrompt, h.transform), Object.Instantiate(h.interactPrompt, h.transform));
        });
        LevelKit.PlayFromTitle(Level1);
        // GetCameraForPos takes a world x position, as AimAt in the combat tests passes one; here
        // it gets x = -1.
        var cam = LevelKit.Current.cam.GetCameraForPos(-1).transform;
        // The yaw is compared to two decimal places; 45 degrees is the south-west view the next
        // line relies on.
        Assert.Equal(45f, cam.rotation.eulerAngles.y, 2);
        Assert.Equal(LevelKit.Cell(WorldHalf.Left, 1, 3), PushUp(crate)); // seen from the south-west, W pushes north

        // One clockwise step turns the yaw from 45 to 135 degrees. The 60 frames let the turn
        // finish before it is measured.
        InputTest.Tap("CameraRotateClockwise");
        Engine.Run(60);
        Assert.Equal(135f, cam.rotation.eulerAngles.y, 2);
        // The same W input now takes the crate from row 3 back to row 2, so the push frame turned
        // together with the camera.
        Assert.Equal(LevelKit.Cell(WorldHalf.Left, 1, 2), PushUp(crate)); // seen from the north-west, W pulls it south
        AssertNoErrors();
    }

    [Fact]
    public void GamepadInputSwitchesToTheGamepadSchemeAndAMouseButtonBack()
    {
        LevelKit.OnLevelLoad(Level1, new[] { ".E." });
        LevelKit.PlayFromTitle(Level1);
        var input = GameManager.Get().input;
        var cam = LevelKit.Current.cam.GetCameraForPos(-1).transform;
        // Play starts on the mouse-and-keyboard scheme.
        Assert.Equal(GameInput.Scheme.MouseKb, input.GetCurrentScheme());

        InputTest.UseScheme("Gamepad");
        // The stick is held right for 10 frames and then released. The yaw, starting at 45, must
        // end between 50 and 60 degrees.
        InputTest.SetValue("CameraOrbitStickMove", new Vector2(1, 0));
        Engine.Run(10);
        InputTest.SetValue("CameraOrbitStickMove", Vector2.zero);
        Engine.Run(1);
        Assert.Equal(GameInput.Scheme.Gamepad, input.GetCurrentScheme());
        Assert.InRange(cam.rotation.eulerAngles.y, 50f, 60f); // the stick orbits the camera
        // Under the gamepad scheme the cursor is locked and hidden.
        Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));

        InputTest.ClickMouse(InputTest.MouseButton.Right);
        Engine.Run(2);
        Assert.Equal(GameInput.Scheme.MouseKb, input.GetCurrentScheme());
        // A mouse button alone brings back the mouse-and-keyboard scheme, with the cursor confined
        // and visible.
        Assert.Equal((CursorLockMode.Confined, true), (Cursor.lockState, Cursor.visible));
        AssertNoErrors();
    }

    [Fact]
    public void AClickRightAfterTheMenuTakesInputIsDropped()
    {
        AnsweredPrivacyPrompt(false);
        OnSceneLoad("TitleMenu", () => Make<MenuManager>());
        OnSceneLoad("EndMenu", () =>
        {
            var root = new GameObject("End");
            // The root stays inactive until every private TextMeshProUGUI and Image field of
            // EndMenu has been filled by reflection. Each field gets a new object named after the
            // field.
            root.SetActive(false);
            root.AddComponent<MenuManager>();
            var end = root.AddComponent<EndMenu>();
            foreach (var f in typeof(EndMenu).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (f.FieldType == typeof(TextMeshProUGUI) || f.FieldType == typeof(Image))
                    f.SetValue(end, new GameObject(f.Name).AddComponent(f.FieldType));
            root.SetActive(true);
        });
        StartGame("TitleMenu");
        var input = GameManager.Get().input;
        // The title menu must reach Menu input mode within 200 frames before the end menu is
        // requested.
        Assert.True(Engine.RunUntil(() => input.inputMode == GameInputManager.InputMode.Menu, 200));
        GameManager.Get().RequestScene("EndMenu");
        RunUntilScene("EndMenu");
        Assert.True(Engine.RunUntil(() => input.inputMode == GameInputManager.InputMode.Menu, 200));

        InputTest.ClickMouse(); // lands on the frame after the mode change
        Engine.Run(10);
        // Exactly one title request is in the log, so the first click added none.
        Assert.Single(Engine.Log, "[Log] Scene TitleMenu requested");
        // A second click, 10 frames later, is accepted and takes the game back to the title.
        InputTest.ClickMouse();
        RunUntilScene("TitleMenu");
        AssertNoErrors();
    }
}

/*
 * Shows one arrow per direction around a pushable object and, for mouse-and-keyboard players,
 * points the four HUD key prompts at the matching hint-focus objects. EnableForDir records the
 * allowed directions and toggles the arrows. ShowKeyboardTooltips reads that recorded set, so its
 * prompts reflect the most recent EnableForDir call. HideAll only turns the arrows off and leaves
 * the recorded set as it was.
 */
using UnityEngine;

public class PushableDirectionIndicators : MonoBehaviour
{
    public GameObject northIndicator;
    public GameObject southIndicator;
    public GameObject eastIndicator;
    public GameObject westIndicator;

    public GameObject northHintFocus;
    public GameObject southHintFocus;
    public GameObject eastHintFocus;
    public GameObject westHintFocus;

    /// <summary>
    /// Written only by EnableForDir and read only by ShowKeyboardTooltips; HideAll does not reset
    /// it, so prompts can still be built for directions whose arrows are hidden.
    /// </summary>
    private Dir.Flag enabledDirs = Dir.Flag.None;

    public void HideAll()
    {
        northIndicator.SetActive(false);
        southIndicator.SetActive(false);
        eastIndicator.SetActive(false);
        westIndicator.SetActive(false);
    }

    public void EnableForDir(Dir.Flag dir)
    {
        enabledDirs = dir;
        // Each arrow is tested on its own, so a combined flag such as North|East lights two arrows
        // at once.
        var n = Dir.AnyFlagEnabled(Dir.Flag.North, dir);
        var s = Dir.AnyFlagEnabled(Dir.Flag.South, dir);
        var e = Dir.AnyFlagEnabled(Dir.Flag.East, dir);
        var w = Dir.AnyFlagEnabled(Dir.Flag.West, dir);

        northIndicator.SetActive(n);
        southIndicator.SetActive(s);
        eastIndicator.SetActive(e);
        westIndicator.SetActive(w);
    }

    public void ShowKeyboardTooltips()
    {
        // Other input schemes return before the HUD is touched, so any prompts set earlier stay as
        // they were.
        if (GameManager.Get().input.GetCurrentScheme() != GameInput.Scheme.MouseKb) return;

        var hud = GameplayHUD.Get();
        var player = Player.TryGet(false);
        if (player == null) return;

        // clear all first
        hud.dirPrompt1.SetTarget(null);
        hud.dirPrompt2.SetTarget(null);
        hud.dirPrompt3.SetTarget(null);
        hud.dirPrompt4.SetTarget(null);


        // The player turns each screen-relative key direction into a Dir.Flag; the bool result is
        // ignored, so the checks below use whatever each call leaves in its out value.
        player.TryGetKeyboardPushDirRelative(Vector2.up, out var up);
        player.TryGetKeyboardPushDirRelative(Vector2.down, out var down);
        // Left and right map to A and D.
        player.TryGetKeyboardPushDirRelative(Vector2.left, out var left);
        player.TryGetKeyboardPushDirRelative(Vector2.right, out var right);

        // A prompt is filled only when the direction its key maps to is enabled; for example, if W
        // maps to East and only North and South are enabled, dirPrompt1 stays cleared.
        if (Dir.AnyFlagEnabled(up, enabledDirs))
        {
            hud.dirPrompt1.SetTarget(GetIndicatorForDir(up));
            hud.dirPrompt1.actionButtonText = new InputTextData
                { @default = "<sprite=\"Keyboard-Filled\" name=\"W\">" };
        }

        if (Dir.AnyFlagEnabled(down, enabledDirs))
        {
            hud.dirPrompt2.SetTarget(GetIndicatorForDir(down));
            hud.dirPrompt2.actionButtonText = new InputTextData
                { @default = "<sprite=\"Keyboard-Filled\" name=\"S\">" };
        }

        if (Dir.AnyFlagEnabled(left, enabledDirs))
        {
            hud.dirPrompt3.SetTarget(GetIndicatorForDir(left));
            hud.dirPrompt3.actionButtonText = new InputTextData
                { @default = "<sprite=\"Keyboard-Filled\" name=\"A\">" };
        }

        if (Dir.AnyFlagEnabled(right, enabledDirs))
        {
            hud.dirPrompt4.SetTarget(GetIndicatorForDir(right));
            hud.dirPrompt4.actionButtonText = new InputTextData
                { @default = "<sprite=\"Keyboard-Filled\" name=\"D\">" };
        }
    }

    /// <summary>
    /// Takes exactly one direction; a combined flag or None reaches the default arm and throws.
    /// </summary>
    private GameObject GetIndicatorForDir(Dir.Flag dir)
    {
        return dir switch
        {
            Dir.Flag.North => northHintFocus,
            Dir.Flag.South => southHintFocus,
            Dir.Flag.East => eastHintFocus,
            Dir.Flag.West => westHintFocus,
            _ => throw Util.InvalidEnumValue(dir)
        };
    }
}

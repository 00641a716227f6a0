/*
 * Turns authored hint text holding placeholder tags such as <Teleport> into TextMeshPro sprite
 * markup for the active input device. ToTMPString picks the default or gamepad text, GetTextScheme
 * folds the control scheme and gamepad type into a TextScheme, GetSchemeIcons picks one of five
 * static icon sets, and TranslateIconTags swaps each known tag for that set's sprite tag before
 * the result goes through Lang.T. The tag table and the icon sets are static, so every instance
 * shares them. A tag with no icon in the chosen set becomes empty text.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Serializable so the two text fields can be filled in the Unity inspector where a component
/// exposes this struct as a public field, as LogOverlay does.
/// </summary>
[Serializable]
public struct InputTextData
{
    /// <summary>
    /// The @ prefix lets the field be named default, which is a C# keyword; a null value is treated
    /// as empty text by ToTMPString.
    /// </summary>
    public string @default;
    public string gamepadSpecific;

    /// <summary>
    /// Reads the live scheme and gamepad type from GameManager's input on every call, so repeated
    /// calls, such as LogOverlay's once per frame, follow device switches.
    /// </summary>
    public string ToTMPString()
    {
        var input = GameManager.Get().input;
        return ToTMPString(input.GetCurrentScheme(), input.GetGamepadType());
    }
    
    /// <summary>
    /// Tags are replaced before Lang.T is called, so Lang.T receives sprite markup rather than
    /// placeholder tags. A Gamepad scheme with a null gpType skips the gamepad text but still
    /// reaches GetTextScheme, which throws.
    /// </summary>
    public string ToTMPString(GameInput.Scheme scheme, GameInput.GamepadType? gpType)
    {
        var textSrc = @default ?? "";
        // The gamepad text is used only in the gamepad scheme with a known gamepad type, when the
        // text has something other than whitespace; otherwise the default text serves both schemes.
        if (scheme == GameInput.Scheme.Gamepad && gpType != null && !string.IsNullOrWhiteSpace(gamepadSpecific))
        {
            textSrc = gamepadSpecific;
        }
        
        return Lang.T(TranslateIconTags(textSrc, GetTextScheme(scheme, gpType)));
    }
    
    #region Icon Data
    
    /// <summary>
    /// One sprite reference: sprite names the sprite asset and name the sprite inside it, as
    /// TextMeshPro's sprite tag expects.
    /// </summary>
    public struct TMPSprite
    {
        public string sprite;
        public string name;

        public override string ToString()
        {
            // An unset sprite, including a default TMPSprite, renders as nothing; sprite
            // "Keyboard" with name "W" gives <sprite="Keyboard" name="W">.
            if (string.IsNullOrEmpty(sprite)) return "";
            return $"<sprite=\"{sprite}\" name=\"{name}\">";
        }
    }

    /// <summary>
    /// One value per placeholder tag; a new value needs an entry in _iconsByTag to be found in text
    /// and a case in SchemeIcons.GetSprite, which otherwise throws.
    /// </summary>
    private enum InputIcon
    {
        Move, MoveUp, MoveDown, MoveLeft, MoveRight,
        Aim,
        Teleport, TeleportAlternate,
        Interact, InteractAlternate,
        CameraOrbit,
        Submit, Cancel,
        UIPagePrev, UIPageNext,
        Probe,
        Pause,
    }

    private class SchemeIcons
    {
        /// <summary>
        /// Nullable icons are the ones a set may leave out: the mouse-and-keyboard set has no move,
        /// and the gamepad sets have no moveUp, moveDown, moveLeft or moveRight. Left null,
        /// GetSprite returns null and the tag becomes empty.
        /// </summary>
        public TMPSprite?
            move, moveUp, moveDown, moveLeft, moveRight,
            teleportAlternate, interactAlternate,
            uiPagePrev, uiPageNext,
            probe,
            pause;

        /// <summary>
        /// Every icon set below fills these; one left out would stay a default TMPSprite, whose
        /// empty sprite also renders as empty text.
        /// </summary>
        public TMPSprite aim, teleport, interact, cameraOrbit, submit, cancel;

        /// <summary>
        /// Returns null for an unset nullable icon; a value outside InputIcon throws the exception
        /// from Util.InvalidEnumValue.
        /// </summary>
        public TMPSprite? GetSprite(InputIcon icon)
        {
            return icon switch
            {
                InputIcon.Move => move,
                InputIcon.MoveUp => moveUp,
                InputIcon.MoveDown => moveDown,
                InputIcon.MoveLeft => moveLeft,
                InputIcon.MoveRight => moveRight,
                InputIcon.Aim => aim,
                InputIcon.Teleport => teleport,
                InputIcon.TeleportAlternate => teleportAlternate,
                InputIcon.Interact => interact,
                InputIcon.InteractAlternate => interactAlternate,
                InputIcon.CameraOrbit => cameraOrbit,
                InputIcon.Submit => submit,
                InputIcon.Cancel => cancel,
                InputIcon.UIPagePrev => uiPagePrev,
                InputIcon.UIPageNext => uiPageNext,
                InputIcon.Probe => probe,
                InputIcon.Pause => pause,
                _ => throw Util.InvalidEnumValue(icon)
            };
        }
    }
    
    #endregion
    #region Tagname Mapping

    /// <summary>
    /// Keys include the angle brackets and are matched ordinally and case-sensitively, so
    /// &lt;move&gt; stays as typed. Because the closing bracket is part of each key, &lt;Move&gt;
    /// never matches inside &lt;MoveUp&gt;.
    /// </summary>
    private static Dictionary<string, InputIcon> _iconsByTag = new()
    {
        { "<Move>", InputIcon.Move },
        { "<MoveUp>", InputIcon.MoveUp },
        { "<MoveDown>", InputIcon.MoveDown },
        { "<MoveLeft>", InputIcon.MoveLeft },
        { "<MoveRight>", InputIcon.MoveRight },
        { "<Aim>", InputIcon.Aim },
        { "<Teleport>", InputIcon.Teleport },
        { "<TeleportAlternate>", InputIcon.TeleportAlternate },
        { "<Interact>", InputIcon.Interact },
        { "<InteractAlternate>", InputIcon.InteractAlternate },
        { "<CameraOrbit>", InputIcon.CameraOrbit },
        { "<Submit>", InputIcon.Submit },
        { "<Cancel>", InputIcon.Cancel },
        { "<UIPagePrev>", InputIcon.UIPagePrev },
        { "<UIPageNext>", InputIcon.UIPageNext },
        { "<Probe>", InputIcon.Probe },
        { "<Pause>", InputIcon.Pause },
    };
    
    #endregion
    #region Icon Set Data

    /// <summary>
    /// Movement shows as four separate keys here, and pause and cancel share the same Esc sprite.
    /// </summary>
    private static SchemeIcons _mouseKbSchemeIcons = new SchemeIcons
    {
        moveUp = new TMPSprite() { sprite = "Keyboard", name = "W" },
        moveDown = new TMPSprite() { sprite = "Keyboard", name = "S" },
        moveLeft = new TMPSprite() { sprite = "Keyboard", name = "A" },
        moveRight = new TMPSprite() { sprite = "Keyboard", name = "D" },
        aim = new TMPSprite() { sprite = "Mouse", name = "Mouse" },
        teleport = new TMPSprite() { sprite = "Mouse", name = "RightClick" },
        interact = new TMPSprite() { sprite = "Mouse", name = "LeftClick" },
        cameraOrbit = new TMPSprite() { sprite = "Mouse", name = "MiddleClick" },
        submit = new TMPSprite() { sprite = "Keyboard", name = "Enter" },
        cancel = new TMPSprite() { sprite = "Keyboard", name = "Esc" },
        probe =  new TMPSprite() { sprite = "Keyboard", name = "C" },
        pause = new TMPSprite() { sprite = "Keyboard", name = "Esc" },
    };
    
    /// <summary>
    /// The four gamepad sets share one layout and differ only in sprite asset names: move and aim
    /// both use the left-stick sprite, and interact alone uses the filled asset variant.
    /// </summary>
    private static SchemeIcons _xboxIcons = new SchemeIcons()
    {
        move = new TMPSprite() { sprite = "Xbox", name = "Stick-L" },
        aim = new TMPSprite() { sprite = "Xbox", name = "Stick-L" },
        teleport = new TMPSprite() { sprite = "Xbox", name = "Button-East" },
        teleportAlternate = new TMPSprite() { sprite = "Xbox", name = "Trigger-Left" },
        interact = new TMPSprite() { sprite = "Xbox-Filled", name = "Button-South" },
        interactAlternate = new TMPSprite() { sprite = "Xbox", name = "Trigger-Right" },
        cameraOrbit = new TMPSprite() { sprite = "Xbox", name = "Stick-R" },
        submit = new TMPSprite() { sprite = "Xbox", name = "Button-South" },
        cancel = new TMPSprite() { sprite = "Xbox", name = "Button-East" },
        uiPagePrev = new TMPSprite() { sprite = "Xbox", name = "Shoulder-Left" },
        uiPageNext = new TMPSprite() { sprite = "Xbox", name = "Shoulder-Right" },
        probe = new TMPSprite() { sprite = "Xbox", name = "Button-West" },
        pause = new TMPSprite() { sprite = "Xbox", name = "Start" },
    };
    
    private static SchemeIcons _dualShockIcons = new SchemeIcons
    {
        move = new TMPSprite() { sprite = "DualShock4", name = "Stick-L" },
        aim = new TMPSprite() { sprite = "DualShock4", name = "Stick-L" },
        teleport = new TMPSprite() { sprite = "DualShock4", name = "Button-East" },
        teleportAlternate = new TMPSprite() { sprite = "DualShock4", name = "Trigger-Left" },
        interact = new TMPSprite() { sprite = "DualShock4-Filled", name = "Button-South" },
        interactAlternate = new TMPSprite() { sprite = "DualShock4", name = "Trigger-Right" },
        cameraOrbit = new TMPSprite() { sprite = "DualShock4", name = "Stick-R" },
        submit = new TMPSprite() { sprite = "DualShock4", name = "Button-South" },
        cancel = new TMPSprite() { sprite = "DualShock4", name = "Button-East" },
        uiPagePrev = new TMPSprite() { sprite = "DualShock4", name = "Shoulder-Left" },
        uiPageNext = new TMPSprite() { sprite = "DualShock4", name = "Shoulder-Right" },
        probe = new TMPSprite() { sprite = "DualShock4", name = "Button-West" },
        pause = new TMPSprite() { sprite = "DualShock4", name = "Start" },
    };
    
    private static SchemeIcons _dualSenseIcons = new SchemeIcons()
    {
        move = new TMPSprite() { sprite = "DualSense", name = "Stick-L" },
        aim = new TMPSprite() { sprite = "DualSense", name = "Stick-L" },
        teleport = new TMPSprite() { sprite = "DualSense", name = "Button-East" },
        teleportAlternate = new TMPSprite() { sprite = "DualSense", name = "Trigger-Left" },
        interact = new TMPSprite() { sprite = "DualSense-Filled", name = "Button-South" },
        interactAlternate = new TMPSprite() { sprite = "DualSense", name = "Trigger-Right" },
        cameraOrbit = new TMPSprite() { sprite = "DualSense", name = "Stick-R" },
        submit = new TMPSprite() { sprite = "DualSense", name = "Button-South" },
        cancel = new TMPSprite() { sprite = "DualSense", name = "Button-East" },
        uiPagePrev = new TMPSprite() { sprite = "DualSense", name = "Shoulder-Left" },
        uiPageNext = new TMPSprite() { sprite = "DualSense", name = "Shoulder-Right" },
        probe = new TMPSprite() { sprite = "DualSense", name = "Button-West" },
        pause = new TMPSprite() { sprite = "DualSense", name = "Start" },
    };
    
    private static SchemeIcons _switchIcons = new SchemeIcons()
    {
        move = new TMPSprite() { sprite = "Joy-Con", name = "Stick-L" },
        aim = new TMPSprite() { sprite = "Joy-Con", name = "Stick-L" },
        teleport = new TMPSprite() { sprite = "Joy-Con", name = "Button-East" },
        teleportAlternate = new TMPSprite() { sprite = "Joy-Con", name = "Trigger-Left" },
        interact = new TMPSprite() { sprite = "Joy-Con-Filled", name = "Button-South" },
        interactAlternate = new TMPSprite() { sprite = "Joy-Con", name = "Trigger-Right" },
        cameraOrbit = new TMPSprite() { sprite = "Joy-Con", name = "Stick-R" },
        submit = new TMPSprite() { sprite = "Joy-Con", name = "Button-South" },
        cancel = new TMPSprite() { sprite = "Joy-Con", name = "Button-East" },
        uiPagePrev = new TMPSprite() { sprite = "Joy-Con", name = "Shoulder-Left" },
        uiPageNext = new TMPSprite() { sprite = "Joy-Con", name = "Shoulder-Right" },
        probe = new TMPSprite() { sprite = "Joy-Con", name = "Button-West" },
        pause = new TMPSprite() { sprite = "Joy-Con", name = "Start" },
    };
    
    #endregion
    
    /// <summary>
    /// One value per icon set; GetSchemeIcons maps each to its set.
    /// </summary>
    public enum TextScheme
    {
        MouseKb,
        GamepadXbox,
        GamepadDualShock,
        GamepadDualSense,
        GamepadSwitch,
    }
    
    /// <summary>
    /// Walks the tag table once and replaces every occurrence of each tag present, so repeated tags
    /// all change and unknown tags are left as typed. With MouseKb, "Press &lt;Teleport&gt; to
    /// teleport" becomes "Press &lt;sprite="Mouse" name="RightClick"&gt; to teleport". The inserted
    /// markup contains no table key, so later replacements never alter earlier ones. src must not
    /// be null, since Contains is called on it.
    /// </summary>
    public static string TranslateIconTags(string src, TextScheme scheme)
    {
        var icons = GetSchemeIcons(scheme);
        foreach (var (tag, type) in _iconsByTag)
        {
            if (!src.Contains(tag)) continue;
            var sprite = icons.GetSprite(type);
            // A null sprite means the set has no icon for this tag, so the tag is removed rather
            // than shown as raw text.
            var tagValue = sprite != null ? sprite.ToString() : "";
            src = src.Replace(tag, tagValue);
        }
        
        return src;
    }

    /// <summary>
    /// Throws rather than guessing: Gamepad without a gamepad type throws, as does any scheme or
    /// gamepad type value not listed.
    /// </summary>
    public static TextScheme GetTextScheme(GameInput.Scheme scheme, GameInput.GamepadType? gpType)
    {
        switch (scheme)
        {
            case GameInput.Scheme.MouseKb:
                return TextScheme.MouseKb;
            
            case GameInput.Scheme.Gamepad:
                if (gpType == null)
                    throw new Exception("gamepad scheme specified, but no gamepad type provided");
                return gpType.Value switch
                {
                    GameInput.GamepadType.XBox => TextScheme.GamepadXbox,
                    GameInput.GamepadType.DualShock => TextScheme.GamepadDualShock,
                    GameInput.GamepadType.DualSense => TextScheme.GamepadDualSense,
                    GameInput.GamepadType.Switch => TextScheme.GamepadSwitch,
                    _ => throw Util.InvalidEnumValue(gpType.Value),
                };
            
            default:
                throw Util.InvalidEnumValue(scheme);
        }
    }
    
    private static SchemeIcons GetSchemeIcons(TextScheme scheme)
    {
        return scheme switch
        {
            TextScheme.MouseKb => _mouseKbSchemeIcons,
            TextScheme.GamepadXbox => _xboxIcons,
            TextScheme.GamepadDualShock => _dualShockIcons,
            TextScheme.GamepadDualSense => _dualSenseIcons,
            TextScheme.GamepadSwitch => _switchIcons,
            _ => throw Util.InvalidEnumValue(scheme)
        };
    }
}

/// <summary>
/// Only builds sample values; nothing is translated or checked. Traced through ToTMPString on Xbox,
/// the gamepad sample becomes "Use &lt;sprite="Xbox" name="Stick-L"&gt; to move" before Lang.T,
/// while under MouseKb the default text yields the W, A, S, D key sprites in that order.
/// </summary>
public static class InputTextDataTest
{
    public static void TestDefault()
    {
        new InputTextData()
        {
            @default = "Press <Teleport> to teleport",
        };
    }
    
    public static void TestGamepadSpecific()
    {
        new InputTextData()
        {
            @default = "Press <MoveUp><MoveLeft><MoveDown><MoveRight> to move",
            gamepadSpecific = "Use <Move> to move",
        };
    }
}

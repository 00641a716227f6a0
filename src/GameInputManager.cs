/*
 * Relays input messages from the PlayerInput component to any number of subscribed components,
 * matching their handlers by method name and signature through reflection. Subscribe scans a
 * listener's public methods once and stores the matches in a CallbackMethods record; each private
 * On* method, named in the form PlayerInput uses for action messages, then invokes the stored
 * handler on every subscriber. SetInputMode picks which action map, Player or UI, is enabled and
 * which cursor texture shows, while Update sets cursor lock and visibility for the current control
 * scheme. Menu navigation is debounced with a repeat that speeds up while held, and is blocked
 * after entering Menu mode until the stick is released. Clicks right after a mode change are
 * dropped, and debug messages reach listeners only while GameManager's debug flag is on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;

/// <summary>
/// Awake fetches PlayerInput with GetComponent and later code dereferences it without a null check,
/// so the attribute guarantees the component exists on this object.
/// </summary>
[RequireComponent(typeof(PlayerInput))]
public class GameInputManager : MonoBehaviour
{
    /// <summary>
    /// Awake looks up maps named "Player" and "UI" and a "Navigate" action inside UI by name, so
    /// the asset must keep those exact names.
    /// </summary>
    public InputActionAsset inputActions;
    
    public Texture2D cursorMenu;
    /// <summary>
    /// Pixel offset within cursorMenu that acts as the click point, passed straight to
    /// Cursor.SetCursor.
    /// </summary>
    public Vector2Int cursorMenuHotspot;
    public Texture2D cursorGameplay;
    public Vector2Int cursorGameplayHotspot;

    /// <summary>
    /// Which action map, if any, is currently active?
    /// </summary>
    public InputMode inputMode { get; private set; }
    
    /// <summary>
    /// Source of the current control scheme and of the actions GetAction resolves.
    /// </summary>
    private PlayerInput _playerInput;
    /// <summary>
    /// One entry per listener pairing it with its resolved handlers; because Subscribe removes any
    /// existing entry first, a listener subscribed only through Subscribe appears at most once.
    /// </summary>
    private readonly List<(Component, CallbackMethods)> _subscriptions = new();

    private InputActionMap _playerActions;
    private InputActionMap _uiActions;

    /// <summary>
    /// Polled directly by DisableNavigationUntilZero, so release of a held direction is seen even
    /// while OnNavigate is ignoring messages.
    /// </summary>
    private InputAction _navAction;
    /// <summary>
    /// True while DisableNavigationUntilZero runs; OnNavigate drops every message while it is set.
    /// </summary>
    private bool _disableNav;
    
    /// <summary>
    /// Frame of the last SetInputMode call, compared against ClickCooldownFrames in OnClick.
    /// </summary>
    private int _lastModeChangeFrame = 0;
    private const int ClickCooldownFrames = 1;

    #region Utility Functions
    /// <summary>
    /// One slot per message this class can relay; a slot stays null when the listener has no
    /// matching public handler, and the dispatchers' null-conditional Invoke then skips that
    /// listener.
    /// </summary>
    private class CallbackMethods
    {
        public MethodInfo onMove;
        public MethodInfo onAimController;
        public MethodInfo onAimMouse;
        public MethodInfo onCameraRotateClockwise;
        public MethodInfo onCameraRotateCounterClockwise;
        public MethodInfo onCameraPitchUp;
        public MethodInfo onCameraPitchDown;
        public MethodInfo onCameraOrbitMouseMove;
        public MethodInfo onCameraOrbitStickMove;
        public MethodInfo onTeleport;
        public MethodInfo onInteract;
        public MethodInfo onGrab;
        public MethodInfo onPause;
        public MethodInfo onDebugLevelSkip;
        public MethodInfo onDebugWASDPushModeToggle;
        public MethodInfo onDebugScreenshot;
        public MethodInfo onProbe;
        public MethodInfo onBlink;

        public MethodInfo onNavigate;
        public MethodInfo onScrollWheel;
        public MethodInfo onSubmit;
        public MethodInfo onPoint;
        public MethodInfo onClick;
        public MethodInfo onCancel;
        public MethodInfo onNextPage;
        public MethodInfo onPrevPage;

        public MethodInfo onUIDebugKey1;
        public MethodInfo onUIDebugKey2;
        public MethodInfo onUIDebugKey3;
        public MethodInfo onUIDebugKey4;
        public MethodInfo onUIDebugKey9;
        public MethodInfo onUIDebugKey0;
    }
    
    /// <summary>
    /// The map and action lookups must finish before SetInputMode runs, because it enables and
    /// disables these maps.
    /// </summary>
    private void Awake()
    {
        _playerInput = GetComponent<PlayerInput>();
        _playerActions = inputActions.FindActionMap("Player");
        _uiActions = inputActions.FindActionMap("UI");
        _navAction = _uiActions.FindAction("Navigate");
        
        SetInputMode(InputMode.None); // sets cursor and such
    }

    /// <summary>
    /// Runs every frame, so cursor state is reapplied continually rather than only when the scheme
    /// changes.
    /// </summary>
    private void Update()
    {
        /*
         * When using gamepad, both the cursor and virtual mouse pointer can get out of whack.
         * Hide the system cursor and make sure the pointer is positioned at a reasonable starting position.
         */
        switch (GetCurrentScheme())
        {
            case GameInput.Scheme.Gamepad:
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
                
                /*
                 * Check for mouse resuming.
                 * As of 2025-11-18, using "has mouse moved" to check this is hopelessly unreliable, with strange noise coming from somewhere.
                 * Switch to only when a mouse button press is detected.
                 */
                var mouse = Mouse.current;
                if (mouse != null && (mouse.leftButton.wasPressedThisFrame || mouse.rightButton.wasPressedThisFrame || mouse.middleButton.wasPressedThisFrame))
                {
                    // This string must equal the name GetCurrentScheme maps to MouseKb, or the
                    // next Update throws from GetCurrentScheme.
                    _playerInput.SwitchCurrentControlScheme("Keyboard&Mouse");
                }
                
                break;
            case GameInput.Scheme.MouseKb:
                // Confined keeps a visible cursor inside the game window instead of hiding it as
                // the gamepad branch does.
                Cursor.lockState = CursorLockMode.Confined;
                Cursor.visible = true;
                break;
            default:
                throw Util.InvalidEnumValue(GetCurrentScheme());
        }
    }

    /// <summary>
    /// Each call records the current frame so OnClick can drop the click that may have caused this
    /// change.
    /// </summary>
    public void SetInputMode(InputMode mode)
    {
        inputMode = mode;
        _lastModeChangeFrame = Time.frameCount;
        
        switch (inputMode)
        {
            case InputMode.None:
                Cursor.SetCursor(cursorMenu, cursorMenuHotspot, CursorMode.Auto);
                _playerActions.Disable();
                _uiActions.Disable();
                break;
            case InputMode.Gameplay:
                Cursor.SetCursor(cursorGameplay, cursorGameplayHotspot, CursorMode.Auto);
                _playerActions.Enable();
                _uiActions.Disable();
                break;
            case InputMode.Menu:
                Cursor.SetCursor(cursorMenu, cursorMenuHotspot, CursorMode.Auto);
                _playerActions.Disable();
                _uiActions.Enable();
                // Started on every switch into Menu, so a direction still held from gameplay or
                // the previous screen isn't read as menu navigation.
                StartCoroutine(DisableNavigationUntilZero());
                break;
            default:
                throw Util.InvalidEnumValue(mode);
        }
    }
    
    /// <summary>
    /// Inline matching method signature checking.
    /// </summary>
    /// <param name="wantName">Name of the event to match</param>
    /// <param name="m">Method signature</param>
    /// <returns>true if the method signature represents a valid handler</returns>
    private static bool IsMatchingMethod(string wantName, MethodInfo m)
    {
        // Matches a parameterless void handler; the name comparison is exact and case-sensitive.
        if (m.Name != wantName) return false;
        if (m.ReturnType != typeof(void)) return false;
        return m.GetParameters().Length == 0;
    }
    /// <summary>
    /// Matches a void handler with exactly one parameter of exactly TParam; a parameter of another
    /// or derived type is rejected.
    /// </summary>
    private static bool IsMatchingMethod<TParam>(string wantName, MethodInfo m)
    {
        if (m.Name != wantName) return false;
        if (m.ReturnType != typeof(void)) return false;
        var parameters = m.GetParameters();
        if (parameters.Length != 1) return false;
        return parameters[0].ParameterType == typeof(TParam);
    }

    // Attach a component to receive callbacks from the GameInputManager.
    // What events get sent will depend on method prototypes
    public void Subscribe(Component listener)
    {
        // Unsubscribe first to avoid received double callbacks when the scene reloads
        // because OnEnable gets called after the level is recreated.
        Unsubscribe(listener);
        
        // GetType gives the runtime type, so handlers declared on a subclass are found as well.
        var type = listener.GetType();
        var entry = new CallbackMethods();
        
        // GetMethods with no binding flags returns only public methods, inherited ones included,
        // so private handlers are ignored. Each method fills at most one slot, the first branch it
        // matches. For example, OnMove(InputValue) fills onMove, but OnMove() matches no branch
        // and leaves onMove null, since each name requires the one signature its branch tests.
        foreach (var m in type.GetMethods())
        {
            // game logic
            if (IsMatchingMethod<InputValue>("OnMove", m)) entry.onMove = m;
            else if (IsMatchingMethod<InputValue>("OnAimController", m)) entry.onAimController = m;
            else if (IsMatchingMethod<InputValue>("OnAimMouse", m)) entry.onAimMouse = m;
            else if (IsMatchingMethod("OnCameraRotateClockwise", m)) entry.onCameraRotateClockwise = m;
            else if (IsMatchingMethod("OnCameraRotateCounterClockwise", m)) entry.onCameraRotateCounterClockwise = m;
            else if (IsMatchingMethod("OnCameraPitchUp", m)) entry.onCameraPitchUp = m;
            else if (IsMatchingMethod("OnCameraPitchDown", m)) entry.onCameraPitchDown = m;
            else if (IsMatchingMethod<InputValue>("OnCameraOrbitMouseMove", m)) entry.onCameraOrbitMouseMove = m;
            else if (IsMatchingMethod<InputValue>("OnCameraOrbitStickMove", m)) entry.onCameraOrbitStickMove = m;
            else if (IsMatchingMethod("OnTeleport", m)) entry.onTeleport = m;
            else if (IsMatchingMethod("OnGrab", m)) entry.onGrab = m;
            else if (IsMatchingMethod<InputValue>("OnInteract", m)) entry.onInteract = m;
            else if (IsMatchingMethod("OnPause", m)) entry.onPause = m;
            else if (IsMatchingMethod("OnDebugLevelSkip", m)) entry.onDebugLevelSkip = m;
            else if (IsMatchingMethod("OnDebugWASDPushModeToggle", m)) entry.onDebugWASDPushModeToggle = m;
            else if (IsMatchingMethod("OnDebugScreenshot", m)) entry.onDebugScreenshot = m;
            else if (IsMatchingMethod("OnProbe", m)) entry.onProbe = m;
            else if (IsMatchingMethod("OnBlink", m)) entry.onBlink = m;
            else if (IsMatchingMethod("OnPrevPage", m)) entry.onPrevPage = m;
            else if (IsMatchingMethod("OnNextPage", m)) entry.onNextPage = m;
            
            // GUI
            else if (IsMatchingMethod<InputValue>("OnNavigate", m)) entry.onNavigate = m;
            else if (IsMatchingMethod<InputValue>("OnScrollWheel", m)) entry.onScrollWheel = m;
            else if (IsMatchingMethod("OnSubmit", m)) entry.onSubmit = m;
            else if (IsMatchingMethod<InputValue>("OnPoint", m)) entry.onPoint = m;
            else if (IsMatchingMethod("OnClick", m)) entry.onClick = m;
            else if (IsMatchingMethod("OnCancel", m)) entry.onCancel = m;

            // Debug / cheat-related stuff
            else if (IsMatchingMethod("OnUIDebugKey1", m)) entry.onUIDebugKey1 = m;
            else if (IsMatchingMethod("OnUIDebugKey2", m)) entry.onUIDebugKey2 = m;
            else if (IsMatchingMethod("OnUIDebugKey3", m)) entry.onUIDebugKey3 = m;
            else if (IsMatchingMethod("OnUIDebugKey4", m)) entry.onUIDebugKey4 = m;
            else if (IsMatchingMethod("OnUIDebugKey9", m)) entry.onUIDebugKey9 = m;
            else if (IsMatchingMethod("OnUIDebugKey0", m)) entry.onUIDebugKey0 = m;
        }

        // The entry is stored even when no handler matched, in which case the listener receives
        // nothing.
        _subscriptions.Add((listener, entry));
    }

    // Remove a component from receiving callbacks.
    public void Unsubscribe(Component listener)
    {
        // Linear search by reference; only the first matching entry is removed, which is enough
        // given Subscribe's own call to Unsubscribe.
        for (int i = 0; i < _subscriptions.Count; ++i)
        {
            if (_subscriptions[i].Item1 == listener)
            {
                _subscriptions.RemoveAt(i);
                return;
            }
        }
    }
    
    // Retrieve the action object that can be polled. There are better ways to use actions if you want more powerful features
    public InputAction GetAction(String label)
    {
        // Resolves the label against PlayerInput's own action set rather than the inputActions
        // field.
        return _playerInput.actions[label];
    }

    // for some reason the API doesn't expose these strings
    public GameInput.Scheme GetCurrentScheme()
    {
        // The cases must match the control scheme names in the action asset exactly; a null or
        // unlisted name throws, and since Update calls this every frame, it would throw each frame
        // until a known scheme is active.
        switch (_playerInput.currentControlScheme)
        {
            case "Keyboard&Mouse":
                return GameInput.Scheme.MouseKb;
            case "Gamepad":
                 return GameInput.Scheme.Gamepad;
            default:
                throw new Exception($"unknown control scheme: {_playerInput.currentControlScheme}");
        }
    }
    
    /// <summary>
    /// Returns null whenever the scheme is keyboard and mouse.
    /// </summary>
    public GameInput.GamepadType? GetGamepadType()
    {
        // The DualSense arm comes before the DualShock arm because the DualSense class derives
        // from the DualShock one; any other pad, or a null Gamepad.current, falls to the discard
        // and reports XBox.
        return (GetCurrentScheme() != GameInput.Scheme.Gamepad)
            ? null
            : Gamepad.current switch
            {
                // These testings of 'Gamepad' are in the actual Unity examples
                DualSenseGamepadHID => GameInput.GamepadType.DualSense,
                DualShockGamepad => GameInput.GamepadType.DualShock,
                _ => GameInput.GamepadType.XBox
            };
    }
    #endregion

    #region Gameplay Action Dispatch
    private void OnMove(InputValue v)
    {
        // Iterates over a ToArray snapshot so a handler that subscribes or unsubscribes during
        // dispatch doesn't break the enumeration; the InputValue is passed through unchanged.
        // Every dispatcher below follows this pattern.
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onMove?.Invoke(listener, new object[]{v});
    }
    private void OnAimController(InputValue v)
    {
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onAimController?.Invoke(listener, new object[]{v});
    }
    private void OnAimMouse(InputValue v)
    {
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onAimMouse?.Invoke(listener, new object[]{v});
    }
    private void OnCameraRotateClockwise()
    {
        // Parameterless handlers are invoked with the shared empty argument array rather than a
        // new one per call.
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onCameraRotateClockwise?.Invoke(listener, Array.Empty<object>());
    }
    private void OnCameraRotateCounterClockwise()
    {
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onCameraRotateCounterClockwise?.Invoke(listener, Array.Empty<object>());
    }
    private void OnCameraPitchUp()
    {
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onCameraPitchUp?.Invoke(listener, Array.Empty<object>());
    }
    private void OnCameraPitchDown()
    {
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onCameraPitchDown?.Invoke(listener, Array.Empty<object>());
    }
    private void OnCameraOrbitMouseMove(InputValue v)
    {
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onCameraOrbitMouseMove?.Invoke(listener, new object[]{v});
    }
    private void OnCameraOrbitStickMove(InputValue v)
    {
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onCameraOrbitStickMove?.Invoke(listener, new object[]{v});
    }
    private void OnTeleport()
    {
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onTeleport?.Invoke(listener, Array.Empty<object>());
    }
    
    private void OnDebugLevelSkip()
    {
        // The flag is read on every press, so turning debug on or off takes effect from the next
        // message; while off, the message is dropped before any listener sees it.
        if (!GameManager.Get().debug.enabled)
            return;

        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onDebugLevelSkip?.Invoke(listener, Array.Empty<object>());
    }
    private void OnDebugWASDPushModeToggle()
    {
        if (!GameManager.Get().debug.enabled)
            return;

        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onDebugWASDPushModeToggle?.Invoke(listener, Array.Empty<object>());
    }
    private void OnDebugScreenshot()
    {
        if (!GameManager.Get().debug.enabled)
            return;

        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onDebugScreenshot?.Invoke(listener, Array.Empty<object>());
    }
    private void OnProbe()
    {
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onProbe?.Invoke(listener, Array.Empty<object>());
    }
    private void OnBlink()
    {
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onBlink?.Invoke(listener, Array.Empty<object>());
    }
    /// <summary>
    /// Unlike OnGrab, this message carries an InputValue, matching the one-parameter signature
    /// Subscribe requires for OnInteract.
    /// </summary>
    private void OnInteract(InputValue v)
    {
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onInteract?.Invoke(listener, new object[]{v});
    }
    private void OnGrab()
    {
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onGrab?.Invoke(listener, Array.Empty<object>());
    }
    private void OnPause()
    {
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onPause?.Invoke(listener, Array.Empty<object>());
    }
    private void OnPrevPage()
    {
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onPrevPage?.Invoke(listener, Array.Empty<object>());
    }
    private void OnNextPage()
    {
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onNextPage?.Invoke(listener, Array.Empty<object>());
    }
    #endregion

    #region GUI Action Dispatch

    /// <summary>
    /// Unscaled time of the last accepted navigation; reset to zero on release so the next push is
    /// accepted at once.
    /// </summary>
    private float _lastInputTime = 0;
    /// <summary>
    /// Count of accepted navigations since the stick last returned to the dead zone, used to
    /// shorten the repeat interval.
    /// </summary>
    private int _sequentialInputs = 0;
    
    /// <summary>
    /// Base repeat interval in seconds, before the held-direction speed-up is subtracted.
    /// </summary>
    private const float _debounceTime = 0.3f;
    private void OnNavigate(InputValue v)
    {
        if (_disableNav)
            return;
        
        // Read once and used only for the dead-zone and timing checks; listeners receive the
        // original InputValue.
        var stickDir = v.Get<Vector2>();

        // A slight dead zone, in case it is far enough off-center that an arrow key wouldn't be triggered
        if (stickDir.magnitude < 0.1f)
        {
            // Returning to the dead zone resets both repeat counters, so the next push starts over
            // at the slow 0.3 s interval.
            _lastInputTime = 0;
            _sequentialInputs = 0;
            return;
        }
        
        // if enough time has passed since the last input, then accept the input
        // Unscaled time, so a held direction repeats in menus shown while the game is paused.
        if (Time.unscaledTime - _lastInputTime > _debounceTime - Mathf.Min(0.15f, 0.02f*_sequentialInputs))
        {
            // Required gap is 0.3 minus min(0.15, 0.02 × count): with count 0 it is 0.30 s, with
            // count 3 it is 0.24 s, and from count 8 onward it stays at the 0.15 s floor. The
            // comparison is strict, so a gap of exactly the interval is not accepted.
            foreach (var (listener, callbacks) in _subscriptions.ToArray())
                callbacks.onNavigate?.Invoke(listener, new object[]{v});

            // Incremented only on accepted inputs, so each dispatched step shortens the wait
            // before the next.
            _sequentialInputs++;
            _lastInputTime = Time.unscaledTime;
        }
    }
    /// <summary>
    /// Small wheel values are dropped, but unlike OnNavigate there is no debounce, so every value
    /// past the dead zone is relayed.
    /// </summary>
    private void OnScrollWheel(InputValue v)
    {
        // A slight dead zone, in case it is far enough off-center that an arrow key wouldn't be triggered
        if (v.Get<Vector2>().magnitude < 0.1f)
            return;
        
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onScrollWheel?.Invoke(listener, new object[]{v});
    }
    private void OnSubmit()
    {
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onSubmit?.Invoke(listener, Array.Empty<object>());
    }
    private void OnPoint(InputValue v)
    {
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onPoint?.Invoke(listener, new object[]{v});
    }
    private void OnClick()
    {
        // Example with the cooldown of 1: after a mode change on frame 100, clicks on frames 100
        // and 101 are dropped and a click on frame 102 is relayed.
        if (Time.frameCount - _lastModeChangeFrame <= ClickCooldownFrames) 
            return;
        
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onClick?.Invoke(listener, Array.Empty<object>());
    }
    private void OnCancel()
    {
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onCancel?.Invoke(listener, Array.Empty<object>());
    }
    private void OnUIDebugKey1()
    {
        // Same debug gate as the gameplay debug messages: dropped unless GameManager's debug flag
        // is on.
        if (!GameManager.Get().debug.enabled)
            return;
        
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onUIDebugKey1?.Invoke(listener, Array.Empty<object>());
    }
    private void OnUIDebugKey2()
    {
        if (!GameManager.Get().debug.enabled)
            return;
        
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onUIDebugKey2?.Invoke(listener, Array.Empty<object>());
    }
    private void OnUIDebugKey3()
    {
        if (!GameManager.Get().debug.enabled)
            return;
        
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onUIDebugKey3?.Invoke(listener, Array.Empty<object>());
    }
    private void OnUIDebugKey4()
    {
        if (!GameManager.Get().debug.enabled)
            return;
        
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onUIDebugKey4?.Invoke(listener, Array.Empty<object>());
    }
    private void OnUIDebugKey9()
    {
        if (!GameManager.Get().debug.enabled)
            return;
        
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onUIDebugKey9?.Invoke(listener, Array.Empty<object>());
    }
    private void OnUIDebugKey0()
    {
        if (!GameManager.Get().debug.enabled)
            return;
        
        foreach (var (listener, callbacks) in _subscriptions.ToArray())
            callbacks.onUIDebugKey0?.Invoke(listener, Array.Empty<object>());
    }
    #endregion
    
    /// <summary>
    /// None disables both action maps, Gameplay enables only the Player map, and Menu enables only
    /// the UI map.
    /// </summary>
    public enum InputMode
    {
        None,
        Gameplay,
        Menu,
    }
    
    /// <summary>
    /// Forces the action system to stop navigation, for UI that reacts to navigation disappearing, so that it
    /// doesn't just disappear if the player is holding down a direction.
    /// </summary>
    private IEnumerator DisableNavigationUntilZero()
    {
        // Raised before the first yield, so OnNavigate is blocked from the same frame SetInputMode
        // switches to Menu.
        _disableNav = true;

        float lastTime = Time.unscaledTime;
        while (true)
        {
            // Waits a frame before each reading, so the block always lasts at least one frame.
            yield return null;
            float t = Time.unscaledTime;
            
            // Any non-zero reading restarts the quiet period, so the block holds for as long as a
            // direction is held.
            if (_navAction.ReadValue<Vector2>().sqrMagnitude > 0.0f)
            {
                lastTime = t;
            }
            else
            {
                // Ends once the reading has stayed zero for at least 0.1 s of unscaled time. For
                // example, with release at 2.00 s and frames at 2.05 s and 2.10 s, the second
                // frame ends the loop. Unscaled time keeps this working while the time scale is
                // zero.
                if (t - lastTime >= 0.1f)
                    break;
            }
            
        }

        _disableNav = false;
    }
}

/*
 * Drives two cameras, one for each half of a world split at x = 0, from one shared spherical
 * position, so both halves are always seen from the same angle. Each frame, Update eases the
 * look-at targets toward the room the player is in, or tracks the player directly when followCam
 * is set. It then advances either stepped yaw/pitch interpolation or free orbit input, places both
 * cameras around their targets and rescales their orthographic size to the screen. SetViewportMode
 * sets the viewport rectangles and stores the mode, which camera placement reads again later.
 * Mouse orbit arrives through OnCameraOrbitMouseMove, which acts only while the engage button is
 * held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Drawing;
using MoreMountains.Feedbacks;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Responsible for controlling the camera independetly
/// of the game state, so that it is frame independent
/// (ideal for cinematic shots)
/// </summary>
public class CameraController : MonoBehaviourSingleton<CameraController>
{
    /// <summary>
    /// Yaw presets in degrees, visited in index order by the step rotation methods and wrapping
    /// from the last back to the first; GetCurrentYaw reports them negated, so step 0 reads as 45.
    /// </summary>
    private static readonly float[] AzimuthStepsDeg = { -45, -135, -225, -315 };
    /// <summary>
    /// Pitch presets in degrees for Step mode; the index clamps at both ends instead of wrapping,
    /// and all three values lie inside the 15 to 65 degree clamp that orbit input uses.
    /// </summary>
    private static readonly float[] PolarStepsDeg = { 22f, 40, 58};
    public float cameraDistance = 10f;
    /// <summary>
    /// Shared offset of both cameras from their targets; Step mode writes its angles directly,
    /// while Orbit mode changes them only through AddOrbitAnglesRad.
    /// </summary>
    [SerializeField] private SpherePoint spherePos;
    public float orthographicSize = 13.50f;
    public float yawSlerpTime = 1f;
    public float pitchSlerpTime = 1f;
    /// <summary>
    /// When false, GetRoomOffset zeroes height, so rooms change only on the horizontal plane.
    /// </summary>
    public bool verticalRoomsAllowed = false;
    /// <summary>
    /// Seconds for the camera target to ease from one room to the next.
    /// </summary>
    public float roomVoxelTransitionTime = 1f;
    public float centerBuffer = 0f;
    public float roomSize = 19f;
    public int worldRoomRadius = 10;
    public float roomHeight = -1f;
    public int startingYawStep = 0;
    public int startingPitchStep = 1;
    private GameManager _gm;
    private GameInputManager _input;
    private InputAction _stickOrbit;
    private InputAction _mouseOrbitEngage;
    private InputAction _keyboardOrbit;
    private Camera _worldACamera;
    private Camera _worldBCamera;
    private Transform _worldACameraTransform;
    private Transform _worldBCameraTransform;
    [SerializeField] private float minPolarAngleDeg = 15f;
    [SerializeField] private float maxPolarAngleDeg = 65f;
    /// <summary>
    /// Committed step index, the index being moved toward, and progress from 0 to 1 between them;
    /// the two indices differ only while a step transition runs.
    /// </summary>
    private int _azimuthStep;
    private int _targetAzimuthStep;
    private float _azimuthStepSlerp;
    /// <summary>
    /// Same scheme as the azimuth step fields, applied to pitch.
    /// </summary>
    private int _polarStep;
    private int _targetPolarStep;
    private float _polarStepSlerp;

    /// <summary>
    /// Base orbit speeds in radians per second, a quarter turn per second; gamepad speeds are
    /// scaled by the player's sensitivity settings, keyboard speeds are used as they are.
    /// </summary>
    private const float GamepadOrbitPolarSpeedRad = Mathf.PI / 2f;
    private const float GamepadOrbitAzimuthSpeedRad = Mathf.PI / 2f;
    private const float KeyboardOrbitPolarSpeedRad = Mathf.PI / 2f;
    private const float KeyboardOrbitAzimuthSpeedRad = Mathf.PI / 2f;

    /// <summary>
    /// Held so that StartSpinCam, called every frame while the debug spin flag is on, starts the
    /// spin coroutine only once.
    /// </summary>
    private Coroutine spinCoro = null;

    /// <summary>
    /// Height falls back to roomSize when roomHeight is zero or below; with the defaults this gives
    /// (19, 19, 19).
    /// </summary>
    public Vector3 roomDimensions => new Vector3(roomSize, roomHeight > 0 ? roomHeight : roomSize, roomSize);
    /// <summary>
    /// Distance from x = 0 to each half's centre: with centerBuffer 0, worldRoomRadius 10 and
    /// roomSize 19 it is 10.5 × 19 = 199.5, so the outer edge of a 21-room grid centred there
    /// reaches exactly x = ±centerBuffer.
    /// </summary>
    public float worldhalfOffsetX => centerBuffer + (worldRoomRadius + 0.5f) * roomSize;
    
    // If the room's size is odd, offset the room's contents by 0.5
    // Ensures that the occupying the center of the room places a cube at the very
    // center of the coordinate system, instead of it being offset weirdly by
    // half a cube.
    private float zAlignOffset => roomSize % 2 != 0 ? 0.5f : 0f;
    /// <summary>
    /// The left half (camera A) sits at negative x and the right half (camera B) at positive x;
    /// every x &lt; 0 test in this class chooses between them the same way.
    /// </summary>
    public Vector3 worldhalfACenter => new Vector3(-worldhalfOffsetX, 0f, zAlignOffset);
    public Vector3 worldhalfBCenter => new Vector3(worldhalfOffsetX, 0f, zAlignOffset);
    private Vector3 _cameraTargetA;
    private Vector3 _cameraTargetB;
    /// <summary>
    /// Normal is an alias of Step, so both names compare equal.
    /// </summary>
    public enum ControlMode { Step, Orbit, Normal = Step }
    /// <summary>
    /// Orbit unless the debug settings override it in Awake.
    /// </summary>
    public ControlMode controlMode { get; private set; } = ControlMode.Orbit;

    /// <summary>
    /// The Windows maximum reuses this SaveDataV0 mid value, while the current Windows mid is set
    /// separately below.
    /// </summary>
    private static readonly Vector2 MouseOrbitSensitivityWindowsMidOld = SaveDataV0.MouseSensitivityMid;
    public static readonly Vector2 MouseOrbitSensitivityWindowsMid = new Vector2(0.004f, 0.002f);
    /// <summary>
    /// Windows range runs from a quarter of its mid up to the SaveDataV0 mid; the Mac range runs
    /// from half to double its mid.
    /// </summary>
    public static readonly Vector2 MouseOrbitSensitivityWindowsMin = MouseOrbitSensitivityWindowsMid * 0.25f;
    public static readonly Vector2 MouseOrbitSensitivityWindowsMax = MouseOrbitSensitivityWindowsMidOld * 1f;
    public static readonly Vector2 MouseOrbitSensitivityMacMid = new Vector2(0.015f, 0.0075f);
    public static readonly Vector2 MouseOrbitSensitivityMacMin = MouseOrbitSensitivityMacMid * 0.5f;
    public static readonly Vector2 MouseOrbitSensitivityMacMax = MouseOrbitSensitivityMacMid * 2f;
    
    [Header("Cinematic settings")] 
    public float startingAzimuthDeg = 0f;
    public float startingPolarAngleDeg = 0;
    public bool followCam = false;
    /// <summary>
    /// Added to both look-at targets before the cameras are placed, so it shifts aim and position
    /// together.
    /// </summary>
    public Vector3 cameraTargetOffset;
    public MMWiggle wiggler;

    /// <summary>
    /// Reads the input actions and builds the starting sphere position from the step presets, then
    /// finds and places the cameras once, so they are positioned before the first Update.
    /// startingYawStep and startingPitchStep must be valid indices into their preset arrays, or the
    /// array reads throw.
    /// </summary>
    private void Awake()
    {
        _gm = GameManager.Get();
        _input = _gm.input;
        _stickOrbit = _input.GetAction("CameraOrbitStickMove");
        _mouseOrbitEngage = _input.GetAction("CameraOrbitMouseEngage");
        _keyboardOrbit = _input.GetAction("CameraKeyboardOrbit");

        _azimuthStep = startingYawStep;
        _targetAzimuthStep = startingYawStep;
        _polarStep = _targetPolarStep = startingPitchStep;
        spherePos = new SpherePoint
        {
            radius = cameraDistance,
            azimuthRad = AzimuthStepsDeg[_azimuthStep] * Mathf.Deg2Rad,
            polarRad = PolarStepsDeg[_polarStep] * Mathf.Deg2Rad,
        };

        // Debug settings may switch to Step control before any input is read.
        if (_gm.debug.enabled)
        {
            controlMode = _gm.debug.cameraControlMode;
        }

        if (startingAzimuthDeg != 0)
        {
            spherePos.azimuthRad = startingAzimuthDeg * Mathf.Deg2Rad;
        }

        if (startingPolarAngleDeg != 0)
        {
            spherePos.polarRad = startingPolarAngleDeg * Mathf.Deg2Rad;
        }

        _cameraTargetA = worldhalfACenter;
        _cameraTargetB = worldhalfBCenter;
        // Cameras must be found before UpdateCameraTransforms, which dereferences them.
        FindCameras();
        UpdateCameraTransforms();
        // Viewport rects are set here only in debug; otherwise the cameras keep the rects they
        // already have.
        if (_gm.debug.enabled)
        {
            SetViewportMode(GameManager.Get().debug.cameraViewportMode);
        }
    }

    /// <summary>
    /// Room offsets are cell coordinates relative to a half's centre and are shared by both halves;
    /// _queuedRoomOffset holds at most one pending room, and a newer one replaces it.
    /// </summary>
    private Cell3 _currentRoomOffset;
    private Cell3 _targetRoomOffset;
    private float _roomTransitionLerp;
    private Cell3? _queuedRoomOffset;
    
    /// <summary>
    /// Starting from the player's actual room makes the first CheckRoomTransition find no change;
    /// without this, the target would ease in from room (0,0,0).
    /// </summary>
    private void Start()
    {
        Player player = Player.TryGet();
        if (player != null)
        {
            _currentRoomOffset = GetRoomOffset(player.transform.position);
        }
    }

    private void OnEnable()
    {
        _input.Subscribe(this);
    }

    private void OnDisable()
    {
        _input.Unsubscribe(this);
    }

    /// <summary>
    /// Advances the eased move between rooms and writes both look-at targets. With
    /// roomVoxelTransitionTime 1 at 60 fps, progress rises about 0.0167 per frame and completes
    /// after roughly a second, and then any room queued in the meantime becomes the next target.
    /// Moving one room in x shifts both targets by roomSize.
    /// </summary>
    private void UpdateRoomTransition()
    {
        CheckRoomTransition();
        
        if (_targetRoomOffset != _currentRoomOffset)
        {
            _roomTransitionLerp += (1f / roomVoxelTransitionTime) * Time.deltaTime;
        
            // Snap to the target and reset progress to 0; CheckRoomTransition treats 0 as idle, so
            // this is what lets a new target replace the old one directly.
            if (_roomTransitionLerp >= 1f)
            {
                _currentRoomOffset = _targetRoomOffset;
                _roomTransitionLerp = 0f;

                if (_queuedRoomOffset != null)
                {
                    _targetRoomOffset = _queuedRoomOffset.Value;
                    _queuedRoomOffset = null;
                }
            }
        }
        
        // When idle, the two offsets are equal, so this yields the current room whatever the
        // progress value.
        Vector3 offset = Vector3.Lerp(_currentRoomOffset.ToVector3(), _targetRoomOffset.ToVector3(), Ease.InOutCubic(_roomTransitionLerp)).Mul(roomDimensions);
        
        _cameraTargetA = worldhalfACenter + offset;
        _cameraTargetB = worldhalfBCenter + offset;
    }
    
    /// <summary>
    /// Runs before progress advances each frame; leaves the target alone when there is no player or
    /// when the player's room already equals the target.
    /// </summary>
    private void CheckRoomTransition()
    {
        Player player = Player.TryGet();
        if (player == null)
        {
            return;
        }
        
        Vector3 worldPos = player.transform.position;
        Cell3 roomOffset = GetRoomOffset(worldPos);
        
        if (roomOffset == _targetRoomOffset)
        {
            return;
        }
        
        // Only queue target if we're still transitioning rooms
        if (_roomTransitionLerp != 0f)
        {
            _queuedRoomOffset = roomOffset;
            return;
        }
        
        // Otherwise, replace the target immediately
        _targetRoomOffset = roomOffset;
        _queuedRoomOffset = null;
    }
    
    /// <summary>
    /// Order matters: room easing writes the targets, follow cam then overwrites their x and z,
    /// rotation updates the sphere, and only then are the cameras placed and sized.
    /// </summary>
    private void Update()
    {
        UpdateRoomTransition();
        if (followCam)
        {
            UpdateFollowCam();
        }

        // StartSpinCam starts the coroutine only once, so calling it every frame adds no extra
        // spin.
        if (GameManager.Get().debug.spinCam)
        {
            StartSpinCam();
        }
        UpdateRotation();
        UpdateCameraTransforms();
        UpdateAspectRatio();
    }

    /// <summary>
    /// Shifts both targets by the player's offset from its own half's centre, so both cameras frame
    /// the same relative spot; each target keeps the y set by the room transition. Example: a
    /// player at x = -190, with A centred at -199.5, gives an offset of 9.5, so target B's x
    /// becomes 209.
    /// </summary>
    private void UpdateFollowCam()
    {
        Player player;
        if (!Player.TryGet(out player)) return;
        Vector3 playerPosition = player.transform.position;
        Vector3 halfCenter = playerPosition.x < 0 ? worldhalfACenter : worldhalfBCenter;
        Vector3 offset = playerPosition - halfCenter;

        _cameraTargetA = (worldhalfACenter + offset).WithY(this._cameraTargetA.y);
        _cameraTargetB = (worldhalfBCenter + offset).WithY(this._cameraTargetB.y);
    }

    /// <summary>
    /// Maps a world position to a room cell relative to its half's centre. Adding half a room to x
    /// and z makes room 0 span -roomSize/2 to +roomSize/2 around the centre. Example with roomSize
    /// 19: x 12 past the centre becomes 21.5, and 21.5 / 19 ≈ 1.13 before ToCell3 turns it into a
    /// cell. y gets no half-room shift and is zeroed when vertical rooms are off.
    /// </summary>
    private Cell3 GetRoomOffset(Vector3 worldPos)
    {
        worldPos -= worldPos.x < 0 ? worldhalfACenter : worldhalfBCenter;
        worldPos.x += roomSize / 2;
        worldPos.z += roomSize / 2;
        if (!verticalRoomsAllowed)
        {
            worldPos.y = 0;
        }
        return worldPos.Div(roomDimensions).ToCell3();
    }

    /// <summary>
    /// Reads the engage button directly, whatever the control mode.
    /// </summary>
    public bool IsMouseOrbitEngaged()
    {
        return _mouseOrbitEngage.IsPressed();
    }

    /// <summary>
    /// Negates the committed step's preset, so steps 0 to 3 read 45, 135, 225 and 315; a step still
    /// being interpolated is not reflected.
    /// </summary>
    public float GetCurrentYaw()
    {
        return -AzimuthStepsDeg[_azimuthStep];
    }

    /// <summary>
    /// Step mode interpolates between preset angles; Orbit mode integrates input for the active
    /// scheme, and any scheme other than gamepad or mouse/keyboard changes nothing.
    /// </summary>
    private void UpdateRotation()
    {
        // yaw doesn't make sense to have a step at lower radii, just set it to a fixed value
        spherePos.radius = cameraDistance;

        switch (controlMode)
        {
            case ControlMode.Step:
                if (_targetAzimuthStep != _azimuthStep)
                {
                    // Progress must exceed 1 before the step commits; until then LerpDeg blends
                    // the two presets, so halfway through a step from index 0 to 1 it is given
                    // -45, -135 and 0.5.
                    _azimuthStepSlerp += (1 / yawSlerpTime) * Time.deltaTime;
                    if (_azimuthStepSlerp > 1)
                    {
                        _azimuthStep = _targetAzimuthStep;
                        _azimuthStepSlerp = 0;
                    }
                }

                if (_targetPolarStep != _polarStep)
                {
                    _polarStepSlerp += (1 / pitchSlerpTime) * Time.deltaTime;
                    if (_polarStepSlerp > 1)
                    {
                        _polarStep = _targetPolarStep;
                        _polarStepSlerp = 0;
                    }
                }

                // With both indices equal and progress 0, this is just the current preset.
                spherePos.azimuthRad = MathUtil.LerpDeg(AzimuthStepsDeg[_azimuthStep], AzimuthStepsDeg[_targetAzimuthStep], _azimuthStepSlerp) * Mathf.Deg2Rad;
                spherePos.polarRad = MathUtil.LerpDeg(PolarStepsDeg[_polarStep], PolarStepsDeg[_targetPolarStep], _polarStepSlerp) * Mathf.Deg2Rad;
                break;
            case ControlMode.Orbit:
                switch (_input.GetCurrentScheme())
                {
                    case GameInput.Scheme.Gamepad:
                    {
                        PlayerSession.Settings settings = _gm.playerSession.settings;
                        int xSign = settings.gamepadCameraInvertX ? -1 : 1;
                        int ySign = settings.gamepadCameraInvertY ? -1 : 1;
                        // The sensitivity setting picks a speed between half and double the base
                        // rate.
                        float polarSpeedRad = SensitivityLerp(GamepadOrbitPolarSpeedRad, settings.gamepadCameraSensitivityY);
                        float azimuthSpeedRad = SensitivityLerp(GamepadOrbitAzimuthSpeedRad, settings.gamepadCameraSensitivityX);
                        Vector2 inputOrbit = _stickOrbit.ReadValue<Vector2>();
                        // multiply azimuth by -1 to invert it, so that a right move requires a negative rad shift
                        AddOrbitAnglesRad(xSign * -inputOrbit.x * azimuthSpeedRad * Time.deltaTime, ySign * inputOrbit.y * polarSpeedRad * Time.deltaTime);
                        break;
                    }
                    case GameInput.Scheme.MouseKb:
                        // Keys orbit only while the mouse engage button is up, so mouse dragging
                        // and key orbit never add together.
                        if (!_mouseOrbitEngage.IsPressed())
                        {
                            PlayerSession.Settings settings = _gm.playerSession.settings;
                            int xSign = settings.mouseCameraInvertX ? -1 : 1;
                            int ySign = settings.mouseCameraInvertY ? -1 : 1;
                            // Keyboard speed ignores the sensitivity settings; only inversion
                            // applies.
                            Vector2 keyboardOrbit = _keyboardOrbit.ReadValue<Vector2>();
                            // multiply azimuth by -1 to invert it, so that a right move requires a negative rad shift
                            AddOrbitAnglesRad(xSign * -keyboardOrbit.x * KeyboardOrbitAzimuthSpeedRad * Time.deltaTime, ySign * keyboardOrbit.y * KeyboardOrbitPolarSpeedRad * Time.deltaTime);
                        }
                        break;
                }
                break;
            default:
                throw Util.InvalidEnumValue(controlMode);
        }
    }
    
    private void FindCameras()
    {
        // Child paths under this object; a missing child makes Find return null and the
        // GetComponent call throw.
        _worldACamera = transform.Find("CameraRig/WorldA_Camera").GetComponent<Camera>();
        _worldBCamera = transform.Find("CameraRig/WorldB_Camera").GetComponent<Camera>();
    }

    /// <summary>
    /// Places both cameras at their target plus the shared sphere offset and aims them; in the
    /// single-view debug modes it also swaps which camera is visible.
    /// </summary>
    private void UpdateCameraTransforms()
    {
        Vector3 wiggleOffset = wiggler != null ? wiggler.transform.position : Vector3.zero;
        // Worldspace position of spherical coordinates
        Vector3 offset = spherePos.ToVector3();
        
        // Position worldA
        Vector3 worldAHalf = _cameraTargetA + cameraTargetOffset;
        _worldACamera.transform.position = worldAHalf + offset;
        _worldACamera.transform.LookAt(worldAHalf);
        // Wiggle is added after LookAt, so it moves the camera without re-aiming it; the wiggler's
        // world position is the offset itself, so a wiggler at the origin adds nothing.
        _worldACamera.transform.position += wiggleOffset;
        
        // Position worldB
        Vector3 worldBHalf = _cameraTargetB + cameraTargetOffset;
        _worldBCamera.transform.position = worldBHalf + offset;
        _worldBCamera.transform.LookAt(worldBHalf);
        _worldBCamera.transform.position += wiggleOffset;

        // Rects are reassigned every frame here, so the visible camera follows the player across x
        // = 0; SetViewportMode sets them only once.
        if (_gm.debug.singleViewFollowPlayer)
        {
            if (_mode == ViewportMode.SingleSquare || _mode == ViewportMode.SingleFullScreen)
            {
                Player player;
                if (Player.TryGet(out player))
                {
                    // At 1920×1080 the aspect is about 1.778 and squareWidth is 0.5625, so the
                    // square starts at 0.5 - 0.28125 = 0.21875 of the screen width.
                    float aspectRatio = (float)Screen.width / Screen.height;
                    float squareWidth = 1 / aspectRatio;
                    float squareWidthOver2 = squareWidth / 2;

                    // Move whichever camera is focused on the player's half to be the one in screen
                    Camera cameraOnScreen = _worldACamera;
                    Camera cameraOffScreen = _worldBCamera;
                    if (player.transform.position.x > 0)
                    {
                        Camera temp = cameraOffScreen;
                        cameraOffScreen = cameraOnScreen;
                        cameraOnScreen = temp;
                    }

                    cameraOnScreen.rect = _mode switch
                    {
                        ViewportMode.SingleSquare => new Rect(0.5f - squareWidthOver2, 0, squareWidth, 1),
                        ViewportMode.SingleFullScreen => new Rect(0, 0, 1, 1),
                        _ => throw new Exception("Unreachable"),
                    };
                    cameraOffScreen.rect = new Rect(0, 0, 0, 0);
                }
            }
        }
    }
    
    /// <summary>
    /// Divides by the screen aspect over a fixed reference aspect, which keeps size × aspect
    /// constant, so the horizontal extent stays the same as the window's shape changes. With
    /// orthographicSize 13.5, the size is 13.5 at the reference aspect, 10 at an aspect of 2.4 and
    /// 15 at 1.6.
    /// </summary>
    private void UpdateAspectRatio()
    {
        float aspectRatio = (float)Screen.width / Screen.height;
        _worldACamera.orthographicSize = orthographicSize / (aspectRatio / 1.777777778f);
        _worldBCamera.orthographicSize = orthographicSize / (aspectRatio / 1.777777778f);
    }

    /// <summary>
    /// An x of exactly 0 maps to camera B.
    /// </summary>
    public Camera GetCameraForPos(float x)
    {
        return x < 0 ? _worldACamera : _worldBCamera;
    }
    
    /// <summary>
    /// Moves a point into the other half at the same distance from that half's centre. With an
    /// offset of 199.5, x = -150 becomes -150 + 399 = 249, which is 49.5 from each centre.
    /// Mathf.Sign returns 1 for 0, so x = 0 moves to -399.
    /// </summary>
    public Vector3 GetDualPos(Vector3 p)
    {
        p.x -= Mathf.Sign(p.x) * worldhalfOffsetX * 2;
        return p;
    }
    
    /// <summary>
    /// The camera is chosen by the point's x, and the depth from WorldToScreenPoint is dropped.
    /// </summary>
    public Vector2 WorldToScreenPos(Vector3 p)
    {
        Camera cam = GetCameraForPos(p.x);
        Vector3 screenPoint = cam.WorldToScreenPoint(p);
        return new Vector2(screenPoint.x, screenPoint.y);
    }

    /// <summary>
    /// Projects the world origin and the direction's tip through the chosen half's camera, then
    /// measures the angle from screen up to the line between them. Vector2.SignedAngle counts
    /// counterclockwise as positive, and the result is normalised afterwards.
    /// </summary>
    public float WorldspaceDirToScreenspaceAngle(Vector3 dir, WorldHalf worldHalf)
    {
        Camera cameraObj = worldHalf == WorldHalf.Left ? _worldACamera : _worldBCamera;
        Vector3 originSS = cameraObj.WorldToScreenPoint(Vector3.zero);
        Vector3 tipSS = cameraObj.WorldToScreenPoint(dir);
        float debugLocalSpaceAngle = Vector2.SignedAngle(Vector2.up, (tipSS - originSS).ToXY());
        return MathUtil.NormalizeDeg(debugLocalSpaceAngle);
    }

    /// <summary>
    /// Ignored while a yaw step is still moving; otherwise starts a new step from progress 0,
    /// wrapping from the last index to 0.
    /// </summary>
    public void RotateClockwiseStep()
    {
        if (_targetAzimuthStep != _azimuthStep)
        {
            return;
        }
        
        _azimuthStepSlerp = 0;
        ++_targetAzimuthStep;

        if (_targetAzimuthStep >= AzimuthStepsDeg.Length)
        {
            _targetAzimuthStep = 0;
        }
    }
    /// <summary>
    /// Same guard as the clockwise step, wrapping from 0 to the last index.
    /// </summary>
    public void RotateCounterClockwiseStep()
    {
        if (_targetAzimuthStep != _azimuthStep)
        {
            return;
        }
        
        _azimuthStepSlerp = 0;
        --_targetAzimuthStep;

        if (_targetAzimuthStep < 0)
        {
            _targetAzimuthStep = AzimuthStepsDeg.Length - 1;
        }
    }
    
    /// <summary>
    /// Pitch moves toward index 0 and stops there without wrapping.
    /// </summary>
    public void PitchUpStep()
    {
        if (_targetPolarStep != _polarStep)
        {
            return;
        }
        
        _polarStepSlerp = 0;
        --_targetPolarStep;

        if (_targetPolarStep < 0)
        {
            _targetPolarStep = 0;
        }
    }
    
    /// <summary>
    /// Moves toward the last pitch index and stops there.
    /// </summary>
    public void PitchDownStep()
    {
        if (_targetPolarStep != _polarStep)
        {
            return;
        }
        
        _polarStepSlerp = 0;
        ++_targetPolarStep;

        if (_targetPolarStep >= PolarStepsDeg.Length)
        {
            _targetPolarStep = PolarStepsDeg.Length - 1;
        }
    }

    /// <summary>
    /// Acts only in Orbit mode while the engage button is held. The default x sign is -1, so a
    /// rightward drag gives a negative azimuth change, matching the stick, and inverting Y flips
    /// the polar sign. The delta is scaled by 1920 / screen width, so on a 3840-pixel screen each
    /// pixel moves the camera half as far.
    /// </summary>
    public void OnCameraOrbitMouseMove(InputValue v)
    {
        if (controlMode != ControlMode.Orbit)
        {
            return;
        }

        if (!_mouseOrbitEngage.IsPressed())
        {
            return;
        }

        PlayerSession.Settings settings = _gm.playerSession.settings;

        Vector2 invert = new Vector2(settings.mouseCameraInvertX ? 1 : -1, settings.mouseCameraInvertY ? -1 : 1);
        // The platform setting blends across two segments, min to mid and then mid to max.
        Vector2 sensitivity = VecUtil.TwoSegmentLerp(
            GetMouseSensitivityMin(),
            GetMouseSensitivityMid(),
            GetMouseSensitivityMax(),
            settings.GetPlatformMouseSensitivity()
        );

        Vector2 offset = v.Get<Vector2>() * (1920f / Screen.width) * sensitivity * invert;
        AddOrbitAnglesRad(offset.x, offset.y);
    }

    /// <summary>
    /// Only Windows and Mac have ranges; any other platform throws.
    /// </summary>
    private static Vector2 GetMouseSensitivityMin()
    {
        return GameManager.Get().GetPlatform() switch
        {
            GameManager.Platform.Windows => MouseOrbitSensitivityWindowsMin,
            GameManager.Platform.Mac => MouseOrbitSensitivityMacMin,
            _ => throw Util.InvalidEnumValue(GameManager.Get().GetPlatform()),
        };
    }

    private static Vector2 GetMouseSensitivityMid()
    {
        return GameManager.Get().GetPlatform() switch
        {
            GameManager.Platform.Windows => MouseOrbitSensitivityWindowsMid,
            GameManager.Platform.Mac => MouseOrbitSensitivityMacMid,
            _ => throw Util.InvalidEnumValue(GameManager.Get().GetPlatform()),
        };
    }

    private Vector2 GetMouseSensitivityMax()
    {
        return GameManager.Get().GetPlatform() switch
        {
            GameManager.Platform.Windows => MouseOrbitSensitivityWindowsMax,
            GameManager.Platform.Mac => MouseOrbitSensitivityMacMax,
            _ => throw Util.InvalidEnumValue(GameManager.Get().GetPlatform()),
        };
    }

    /// <summary>
    /// The polar angle is clamped to minPolarAngleDeg to maxPolarAngleDeg, 15 to 65 degrees by
    /// default; the azimuth goes through MathUtil.NormalizeRad and is not clamped.
    /// </summary>
    private void AddOrbitAnglesRad(float azimuthDelta, float polarDelta)
    {
        spherePos.polarRad = Mathf.Clamp(spherePos.polarRad + polarDelta, minPolarAngleDeg * Mathf.Deg2Rad, maxPolarAngleDeg * Mathf.Deg2Rad);
        spherePos.azimuthRad = MathUtil.NormalizeRad(spherePos.azimuthRad + azimuthDelta);
    }

    /// <summary>
    /// Draws each half's room layout as magenta grids at y = 0: a thick grid with one cell per
    /// room, 21 × 21 for radius 10, and a thin grid that splits each room in two along each axis.
    /// </summary>
    private void DebugDrawRooms()
    {
        int gridSize = worldRoomRadius * 2 + 1;
        CommandBuilder cmd = Draw.ingame;
        Quaternion roomQuat = Quaternion.identity;
        foreach (Vector3 roomCenter in new Vector3[] { worldhalfACenter, worldhalfBCenter })
        {
            using (cmd.WithColor(Color.magenta))
            {
                Vector3 roomCenterFlattened = roomCenter;
                roomCenterFlattened.y = 0;
                using (cmd.WithLineWidth(2))
                {
                    cmd.WireGrid(roomCenterFlattened, roomQuat, new int2(gridSize, gridSize),
                        roomSize * new float2(gridSize, gridSize));
                }

                using (cmd.WithLineWidth(1))
                {
                    cmd.WireGrid(roomCenterFlattened, roomQuat, 2 * new int2(gridSize, gridSize),
                        roomSize * new float2(gridSize, gridSize));
                }
            }
        }
    }

    /// <summary>
    /// Samples the player's camera every 15 pixels and marks cyan where a screen ray meets the
    /// horizontal plane through the shot origin, and red where it does not, such as rays parallel
    /// to the plane or pointing away from it.
    /// </summary>
    private void DebugDrawAimable()
    {
        Player player;
        if (!Player.TryGet(out player))
        {
            return;
        }

        Vector3 shotOrigin = player.GetShotOrigin();
        Camera cam = GetCameraForPos(shotOrigin.x);

        const int rayDensity = 15;
        
        using (Draw.ingame.InScreenSpace(cam))
        {
            for (int y = 0; y < cam.pixelHeight; y += rayDensity)
            {
                for (int x = 0; x < cam.pixelWidth; x += rayDensity)
                {
                    Vector2 screenPoint = new Vector2(x, y);
                    Ray ray = cam.ScreenPointToRay(screenPoint);
                    Plane plane = new Plane(Vector3.up, shotOrigin);

                    Color c;
                    if (plane.Raycast(ray, out float distance))
                    {
                        c = Color.cyan;
                    }
                    else
                    {
                        c = Color.red;
                    }
                    
                    Draw.ingame.SolidBox(new Vector3(screenPoint.x, screenPoint.y, 0), new Vector3(5, 5, 0), c);
                }
            }
        }
    }

    private void StartSpinCam()
    {
        if (spinCoro == null)
        {
            spinCoro = StartCoroutine(CinemaSpin());
        }
    }

    /// <summary>
    /// Each frame adds 27 degrees per second of azimuth, converted to radians and scaled by frame
    /// time, with no end condition.
    /// </summary>
    private IEnumerator CinemaSpin()
    {
        while (true)
        {
            float newRotation = 27f / 180 * Mathf.PI * Time.deltaTime;
            AddOrbitAnglesRad(newRotation, 0);
            yield return null;
        }
    }

    /// <summary>
    /// Last mode passed to SetViewportMode; UpdateCameraTransforms reads it for the single-view
    /// debug follow.
    /// </summary>
    private ViewportMode _mode;

    public enum ViewportMode { Default, DualSquare, SingleSquare, SingleFullScreen }

    /// <summary>
    /// Sets both cameras' viewport rects; the single modes show only the player's half and leave
    /// the rects unchanged when no player exists.
    /// </summary>
    public void SetViewportMode(ViewportMode m)
    {
        float aspectRatio = (float)Screen.width / Screen.height;
        float squareWidth = 1 / aspectRatio;
        float squareWidthOver2 = squareWidth / 2;

        _mode = m;
        switch (_mode)
        {
            // Normal split viewport
            case ViewportMode.Default:
                _worldACamera.rect = new Rect(0, 0, 1f / 2, 1);
                _worldBCamera.rect = new Rect(1f / 2, 0, 1f / 2, 1);
                break;
            case ViewportMode.DualSquare:
                _worldACamera.rect = new Rect(0.5f - squareWidthOver2, 0, squareWidthOver2, 1);
                _worldBCamera.rect = new Rect(0.5f, 0, squareWidthOver2, 1);
                break;
            case ViewportMode.SingleSquare:
            {
                Player player;
                if (Player.TryGet(out player))
                {
                    // Move whichever camera is focused on the player's half to be the one in screen
                    Camera cameraOnScreen = _worldACamera;
                    Camera cameraOffScreen = _worldBCamera;
                    if (player.transform.position.x > 0)
                    {
                        Camera temp = cameraOffScreen;
                        cameraOffScreen = cameraOnScreen;
                        cameraOnScreen = temp;
                    }

                    // squareWidth is 1 / aspect of the screen width, which gives a square as tall
                    // as the screen, centred horizontally.
                    cameraOnScreen.rect = new Rect(0.5f - squareWidthOver2, 0, squareWidth, 1);
                    // A zero-size rect hides the other camera without disabling it.
                    cameraOffScreen.rect = new Rect(0, 0, 0, 0);
                }
                break;
            }
            case ViewportMode.SingleFullScreen:
            {
                Player player;
                if (Player.TryGet(out player))
                {
                    // Move whichever camera is focused on the player's half to be the one in screen
                    Camera cameraOnScreen = _worldACamera;
                    Camera cameraOffScreen = _worldBCamera;
                    if (player.transform.position.x > 0)
                    {
                        Camera temp = cameraOffScreen;
                        cameraOffScreen = cameraOnScreen;
                        cameraOnScreen = temp;
                    }

                    cameraOnScreen.rect = new Rect(0, 0, 1, 1);
                    cameraOffScreen.rect = new Rect(0, 0, 0, 0);
                }
                break;
            }
            default:
                throw Util.InvalidEnumValue(m);
        }
    }

    public void SetFollowCam(bool newFollowStatus)
    {
        followCam = newFollowStatus;
    }
    
    /// <summary>
    /// Maps a sensitivity setting onto two segments, from half the midpoint speed up to double it.
    /// </summary>
    private static float SensitivityLerp(float midpoint, float a)
    {
        return MathUtil.TwoSegmentLerp(0.5f * midpoint, midpoint, 2f * midpoint, a);
    }

    /// <summary>
    /// Draws three lines from the player's screen position, each a tenth of the screen width long:
    /// green for screen up, and blue for world forward and red for world right as this half's
    /// camera shows them.
    /// </summary>
    private void DebugDrawScreenspaceAngles()
    {
        Player player;
        if (!Player.TryGet(out player))
        {
            return;
        }

        Camera activeCam = GetCameraForPos(player.transform.position.x);
        using (Draw.ingame.InScreenSpace(activeCam))
        {
            Vector3 playerPosSS = activeCam.WorldToScreenPoint(player.transform.position);
            playerPosSS.z = -1.0f;
            int lineWidth = Screen.width / 10;
            
            // rotate axes and draw
            float upAngleDeg = WorldspaceDirToScreenspaceAngle(Vector3.forward, player.GetWorldHalf());
            float forwardAngleDeg = WorldspaceDirToScreenspaceAngle(Vector3.right, player.GetWorldHalf());
            Vector2 upSSLocal = VecUtil.RotateRad(Vector2.up, -upAngleDeg * Mathf.Deg2Rad);
            Vector2 forwardSSLocal = VecUtil.RotateRad(Vector2.up, -forwardAngleDeg * Mathf.Deg2Rad);
            Vector3 localUp = playerPosSS + (lineWidth * Vector2.up).XYToXYZ();
            Vector3 up = playerPosSS + (lineWidth * upSSLocal).XYToXYZ();
            Vector3 forward = playerPosSS + (lineWidth * forwardSSLocal).XYToXYZ();
            
            using (Draw.ingame.WithLineWidth((float)Screen.width * 0.0005f))
            {
                Draw.ingame.Line(playerPosSS, localUp, Color.green);
                Draw.ingame.Line(playerPosSS, up, Color.blue);
                Draw.ingame.Line(playerPosSS, forward, Color.red);
            }
        }
    }
}

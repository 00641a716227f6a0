/*
 * Drives the player avatar on a grid split into two world halves. Input callbacks mostly store
 * values or start coroutines, FixedUpdate turns the stored stick input into motion, facing and
 * aim, and Update polls the interact action to switch between free movement, grabbing, pushing and
 * charging a shot. _grabbedObject and _pushee are shared between these paths: while either is set,
 * free movement stops, and a push runs in a coroutine that holds _pushee until the slide ends.
 * Teleporting sets _teleporting, which suspends FixedUpdate and blocks further teleports and
 * probes until its coroutine finishes. Health, keys, probes, camera steps and the teleport light
 * are handled alongside.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

public class Player : MonoBehaviourSingleton<Player>
{
	/// <summary>
	/// SetHealthFromSettings treats any setting above MaxHPSetting as invincible mode at
	/// MaxHPSetting health.
	/// </summary>
	public const int MaxHPSetting = 5;
	public const int DefaultHPSetting = 3;
	public const int MinHPSetting = 1;

	/// <summary>
	/// Squared length, so one fixed step must move more than about 0.032 units before the facing
	/// target changes.
	/// </summary>
	private const float MoveMinSqMagnitude = 0.001f;
	/// <summary>
	/// A half turn (180 degrees) takes 0.25 s at this rate.
	/// </summary>
	private const float RotSpeedDegPerSec = 720.0f;
	/// <summary>
	/// Stick length must exceed this before gamepad aim changes facing; below it the last facing is
	/// kept.
	/// </summary>
	private const float GamepadAimDeadZone = 0.4f;
	private const float PushTime = 0.5f;
	/// <summary>
	/// Hold times for a shot: under 0.5 s fires nothing, 0.5 up to 1.25 s is light, 1.25 s or more
	/// is heavy.
	/// </summary>
	public const float LightShotChargeTime = 0.5f;
	public const float HeavyShotChargeTime = 1.25f;
	private const float AimAssistArcScale = 2.0f;
	private const float AimAssistMinArc = 36.0f * Mathf.Deg2Rad;
	/// <summary>
	/// Also reused as the 45-degree snap tolerance in TryGetKeyboardPushDirRelative.
	/// </summary>
	private const float AimAssistMaxArc = 45.0f * Mathf.Deg2Rad;
	/// <summary>
	/// Minimum input length before a held object is pushed.
	/// </summary>
	private const float PushMoveMinMagnitude = 0.4f; // between 0 and 1

	/// <summary>
	/// Global shader value set to the player's x at Start and after each teleport.
	/// </summary>
	private static readonly int PlayerXShaderProp = Shader.PropertyToID("_PlayerX");

    private static readonly int IsCharging = Animator.StringToHash("isCharging");

	public enum State
	{
		Entering, // player is animating into entrance position
		Active, // player fully entered by it's on their own 'time'
		Destroyed, // player that has lost all their health
		Exiting // player is animating to exit level
	}

	public enum ShotPower
	{
		None,
		Light,
		Heavy
	}
	
	[Header("Child objects")]
	public Transform playerModel;
	public GameObject aimIndicator;

	[Header("Motion")]
	public float speed;

	[Header("Teleport")]
	public float teleportCooldown;
	public Material lightOnMaterial;
	public Material lightOffMaterial;
	public MeshRenderer[] lightRenderers;
	public int lightMaterialIndex;

	[Header("Feedbacks")]
	public MMF_Player entranceFeedback;
	public MMF_Player damageFeedback;
	public MMF_Player teleportFeedback;
	public MMF_Player destructionFeedback;
	public MMF_Player blinkFeedback;

	public ParticleSystem exhaustEffect;

	public GameObject probePrefab;

	private List<KeyColor> _keys = new List<KeyColor>();

	private Vector2 _directionalInput;
	private Vector3? _teleportPos;
    
	private bool _teleporting;

	/// <summary>
	/// _pushee is the object sliding in PushCoroutine; _grabbedObject is the one held with
	/// interact. During a push both refer to the same object.
	/// </summary>
	private Pushable _pushee;
	private Pushable _grabbedObject;
	private bool _aimMode;
	
	private CameraController _cameraController;
	private GridMotion.State _motionState;
	private Collider _collider;
	private MagnetRay _magnetRay;
	private Damageable _damageable;
	private Animator _animator;

	public State state { get; private set; }

	/// <summary>
	/// Write-only trigger: reading always gives false, and writing true plays the entrance sound.
	/// </summary>
	public bool entranceVfxStartTrigger
	{
		get => false;
		set
		{
			if (value)
				SfxManager.Get().Play("sfxLevelEntrance");
		}
	}

	/// <summary>
	/// Null until the first teleport, so the first teleport skips the cooldown check.
	/// </summary>
	private float? _lastTeleportTime;
	
	// for handling charge fire input
	private float? _fireChargeStartTime;

	/// <summary>
	/// Desired facing on the XZ plane. It persists after input stops so the model keeps turning
	/// toward it; null until first set.
	/// </summary>
	private Vector2? _targetFacingDir;

	/// <summary>
	/// Starts at 0, so probes are refused while Time.time is below ProbeCooldown.
	/// </summary>
	private float _lastProbeTime;
	/// <summary>
	/// Set by BlinkFeedbackCompleted; UpdateBlink waits 2.75 s after it.
	/// </summary>
	private float _lastBlinkTime;

	private GameInputManager _input;
	private InputAction _interactAction;
	private TerrainDb _tdb;
	private const float ProbeCooldown = 0.75f;

	/// <summary>
	/// Lazily cached terrain lookup used by pushing and motion updates.
	/// </summary>
	private TerrainDb tdb
	{
		get
		{
			if (_tdb == null)
				_tdb = TerrainDb.Get();
			return _tdb;
		}
	}
	
	// Start is called before the first frame update
	private void Start()
    {
	    _cameraController = FindObjectOfType<CameraController>();
	    _collider = GetComponent<Collider>();
	    _magnetRay = GetComponentInChildren<MagnetRay>();
	    _damageable = GetComponent<Damageable>();
	    _animator = playerModel.GetComponent<Animator>();
	    // Fall callbacks are wired before the first snap so later motion updates report falls and
	    // landings.
	    _motionState.onFallStart = OnFallStart;
	    _motionState.onFallLand = OnFallLand;
	    _motionState.SnapToPos(transform.position, TerrainDb.Get(), true);
	    Shader.SetGlobalFloat(PlayerXShaderProp, transform.position.x);
	    SetHealthFromSettings();
    }

	/// <summary>
	/// Setting 3 with maxHealth 5 gives max and current health 3, not invincible. Setting 6 gives
	/// invincible with full health 5. If the setting already matches and the player isn't
	/// invincible, nothing changes, so damage taken so far is kept.
	/// </summary>
	public void SetHealthFromSettings()
	{
		HealthBar hp = HealthBar.Get();
		int selectedSetting = GameManager.Get().playerSession.settings.playerHealth;
		if (selectedSetting > MaxHPSetting)
		{
			_damageable.invincible = true;
			// in the future we might make shark level use a non-5 value for its internal max health
			_damageable.maxHealth = MaxHPSetting;
			_damageable.currentHealth = _damageable.maxHealth;
			if(hp != null)
				hp.UpdateHealthDisplay();
		}
		else if (_damageable.invincible || _damageable.maxHealth != selectedSetting)
		{
			_damageable.invincible = false;
			_damageable.maxHealth = selectedSetting;
			_damageable.currentHealth = selectedSetting;
			if(hp != null)
				hp.UpdateHealthDisplay();
		}
	}
	
	/// <summary>
	/// Subscribes to the shared input manager; OnDisable reverses this and drops the cached action.
	/// </summary>
	private void OnEnable()
	{
		_input = GameManager.Get().input;
		_interactAction = _input.GetAction("Interact");
		_input.Subscribe(this);
	}

	private void OnDisable()
	{
		_input.Unsubscribe(this);
		_interactAction = null;
		_input = null;
	}

	/// <summary>
	/// Order matters: a teleport suspends everything, a grab or push overrides aiming and walking,
	/// and aim mode overrides walking.
	/// </summary>
	protected void FixedUpdate()
	{
		if(_teleporting)
			return;

		if (IsPushingOrGrabbing())
		{
			// look at grabbed thing while pushing it for better gauntlet reentry
			if(_grabbedObject != null)
			{
				// Faces the held object each step so the player stays lined up with it.
				_targetFacingDir = VecUtil.ToXZ(_grabbedObject.transform.position 
				                                      - this.transform.position).normalized;
				UpdateRotation(_targetFacingDir.Value, Time.fixedDeltaTime);
			}
			return;
		}
		
		var worldDir = Util.ScreenToWorldDir(transform.position, _directionalInput);
		if (_aimMode)
		{
			switch (_input.GetCurrentScheme())
			{
				case GameInput.Scheme.MouseKb: 
					// Facing changes only when the cursor ray hits the ground plane.
					if (WorldDirFromScreenPos(Mouse.current.position.ReadValue(), out var mouseAimWorldDir))
						_targetFacingDir = VecUtil.ToXZ(mouseAimWorldDir);
					break;
				case GameInput.Scheme.Gamepad: 
				{
					if (_directionalInput.magnitude > GamepadAimDeadZone)
					{
						var normalAim = VecUtil.ToXZ(worldDir);
						// Falls back to the raw stick direction when aim assist returns null.
						_targetFacingDir = AimAssist.GetAdjustedDir(GetShotOrigin(), normalAim, AimAssistArcScale,
							AimAssistMinArc, AimAssistMaxArc) ?? normalAim; 
					}
					break;
				}
				default: throw Util.InvalidEnumValue(_input.GetCurrentScheme());
			}
			if(_targetFacingDir != null)
				UpdateRotation(_targetFacingDir.Value, Time.fixedDeltaTime);
		}
		else
		{
			// Displacement is direction times stick length times speed times step. With speed 4
			// and a 0.02 s step, full stick gives 0.08 units.
			Vector2 disp = VecUtil.ToXZ(worldDir * (_directionalInput.magnitude * speed)) * Time.fixedDeltaTime;
			if (disp != Vector2.zero)
			{
				var pos = this.transform.position;
				var pcell = pos.ToCell3();
				var underneath = TerrainDb.Get()[pcell];
				// On a ramp the flat displacement is projected onto the ramp's plane so walking
				// follows the slope.
				if(underneath != null && underneath.shape == TerrainBlock.Shape.Ramp)
				{
					var dir = Dir.MustFromRotation(underneath.transform.rotation);
					var offsetDir = Dir.RampFacingToNormal(dir);
					disp = VecUtil.ToXZ(VecUtil.GroundMotionToPlane(disp, offsetDir));
				}
			}
			
			ApplyDisplacement(disp, Time.deltaTime);

			// Facing updates only on real movement, so the model keeps its last heading at rest.
			if (disp.sqrMagnitude > MoveMinSqMagnitude)
				_targetFacingDir = disp.normalized;
			
			if(_targetFacingDir != null)
				UpdateRotation(_targetFacingDir.Value, Time.fixedDeltaTime);
		}
	}

	/// <summary>
	/// Interact handling runs last, after the magnet ray has been drawn from the previous grab and
	/// push state.
	/// </summary>
	private void Update()
	{
		UpdateBlink();
		UpdateMagnetRay();
		UpdateTeleportLight();
		UpdateInteractInput();
	}

	private bool IsPlayerInputEnabled()
	{
		// Input counts only during gameplay while the player is fully active.
		return LevelManager.Get().state == LevelManager.State.Gameplay // not a strict requirement but seems right for now
			&& state == State.Active; // player is not in entrance, exit, or destruction
	}
	
	public void OnMove(InputValue movementValue)
	{
		if (!IsPlayerInputEnabled())
		{
			// Clears stored input so the player stops instead of keeping the last stick value.
			_directionalInput = Vector2.zero;
			return;
		}
		_directionalInput = movementValue.Get<Vector2>();
	}

	public void OnAimMouse(InputValue v)
	{
		if (!IsPlayerInputEnabled())
			return;
		// Mouse aim is ignored while holding, because FixedUpdate faces the held object instead.
		if (_grabbedObject != null)
			return;
		LookAtScreenSpacePos(v.Get<Vector2>());
	}

	/// <summary>
	/// Each camera step is allowed only in the Normal control mode; the other three handlers follow
	/// the same pattern.
	/// </summary>
	public void OnCameraRotateCounterClockwise()
	{
		if (_cameraController.controlMode != CameraController.ControlMode.Normal)
			return;
		SfxManager.Get().Play("sfxRotateCamera");
		_cameraController.RotateCounterClockwiseStep();
	}

	public void OnCameraRotateClockwise()
	{
		if (_cameraController.controlMode != CameraController.ControlMode.Normal)
			return;
		SfxManager.Get().Play("sfxRotateCamera");
		_cameraController.RotateClockwiseStep();
	}
	
	public void OnCameraPitchUp()
	{
		if (_cameraController.controlMode != CameraController.ControlMode.Normal)
			return;
		SfxManager.Get().Play("sfxRotateCamera");
		_cameraController.PitchUpStep();
	}
	
	public void OnCameraPitchDown()
	{
		if (_cameraController.controlMode != CameraController.ControlMode.Normal)
			return;
		SfxManager.Get().Play("sfxRotateCamera");
		_cameraController.PitchDownStep();
	}
	
	/// <summary>
	/// There is no input-enabled check here, but IsTeleportSafe returns false unless the state is
	/// Active, so those cases play the failure effect instead. The destination is the dual position
	/// in the other half.
	/// </summary>
	public void OnTeleport()
	{
		if (IsPushingOrGrabbing() || _teleporting)
			return;
		if (_lastTeleportTime != null && Time.time - _lastTeleportTime.Value < teleportCooldown)
			return;
		if (!IsTeleportSafe())
		{
			DoTeleportFailure();
			return;
		}

		StartCoroutine(Teleport(Util.GetDualPos(transform.position, _cameraController.worldhalfOffsetX)));
	}

	/// <summary>
	/// Refused while aiming, holding, teleporting or falling, and within 0.75 s of the last probe.
	/// </summary>
	public void OnProbe()
	{
		if (!IsPlayerInputEnabled() || IsAiming() || IsPushingOrGrabbing() || _teleporting || _motionState.FallingOrAboutToFall())
			return;
		
		if(Time.time - _lastProbeTime < ProbeCooldown)
			return;
		_lastProbeTime = Time.time;
		
		// One probe is spawned at the cell center in each world half.
		var pos = transform.position.ToCell3().center;
		
		// instantiate probe visually half
		Instantiate(probePrefab, pos, Quaternion.identity);
		
		// instantiate probe in other world half
		Instantiate(probePrefab, _cameraController.GetDualPos(pos), Quaternion.identity);
		
		// play probe sound
		SfxManager.Get().Play("sfxProbe");
	}
	
	/// <summary>
	/// A manual blink is ignored while one is already playing.
	/// </summary>
	public void OnBlink()
	{
		if (blinkFeedback.IsPlaying)
		{
			return;
		}

		blinkFeedback.PlayFeedbacks();
	}
	
	public enum WASDPushMode
	{
		AllowRelative,
		Absolute,
	}
	
	/// <summary>
	/// Debug-only toggle between the two keyboard push mappings.
	/// </summary>
	public void OnDebugWASDPushModeToggle()
	{
		var gm = GameManager.Get();
		if (!gm.debug.enabled)
			return;
		gm.debug.wasdPushMode = gm.debug.wasdPushMode switch
		{
			WASDPushMode.AllowRelative => WASDPushMode.Absolute,
			WASDPushMode.Absolute => WASDPushMode.AllowRelative,
			_ => throw Util.InvalidEnumValue(gm.debug.wasdPushMode),
		};
	}

	/// <summary>
	/// Plays the blink on its own once 2.75 s have passed since the last blink completed.
	/// </summary>
	private void UpdateBlink()
	{
		if (blinkFeedback.IsPlaying)
		{
			return;
		}

		const float blinkCooldown = 2.75f;
		if (Time.time - _lastBlinkTime < blinkCooldown)
		{
			return;
		}

		blinkFeedback.PlayFeedbacks();
	}

	/// <summary>
	/// Runs every frame. The prompt is cleared first and shown again only when free. Aim mode fires
	/// on release. A running push blocks everything. A grab is dropped on release or fall,
	/// otherwise a push is attempted. With nothing held, pressing interact grabs a Pushable target,
	/// or starts charging a shot if there is no target.
	/// </summary>
	private void UpdateInteractInput()
	{
		if (!IsPlayerInputEnabled())
			return;
		GameplayHUD.Get().interactPrompt.SetTarget(null);
		
		if (_aimMode)
		{
			UngrabObject();
			UpdateAiming();
		}
		else
		{
			if (_pushee != null)
				return;

			if (_grabbedObject != null)
			{
				if (_motionState.FallingOrAboutToFall() || !_interactAction.IsPressed())
				{
					UngrabObject();
				}
				else
				{
					MaybeStartPush();
				}
			}
			else
			{
				if (_motionState.FallingOrAboutToFall())
					return;
				var target = FindTargetInteractable();
				GameplayHUD.Get().interactPrompt.SetTarget(target?.gameObject);
				if (_interactAction.WasPressedThisFrame())
				{
					if (target != null)
					{
						target.onInteract.Invoke();
						MaybeStartGrab(target);
					}
					else
					{
						StartAiming();
					}
				}
			}
		}
	}

	private Interactable FindTargetInteractable()
	{
		// The target is looked up from the grid position and the model's facing.
		return Interactable.Get(_motionState.pos.ToWorldPos(), playerModel.rotation);
	}

	public void OnAnyHit()
	{
		LevelManager.Get().OnPlayerHit();
	}
	
	/// <summary>
	/// At zero health the player is destroyed and any grab or aim indicator is cleared. Otherwise
	/// the damage flicker lasts as long as the invincibility window.
	/// </summary>
	public void OnTakeDamage(int prevHealth, int curHealth, float invicibilityTime)
	{
		if (curHealth == 0)
		{
			state = State.Destroyed;
			SfxManager.Get().Play("sfxDestroyedPlayer");
			LevelManager.Get().OnPlayerDying();
			destructionFeedback.PlayFeedbacks();
			UngrabObject();
			aimIndicator.SetActive(false);
		}
		else
		{
			damageFeedback.GetFeedbackOfType<MMF_Flicker>().FlickerDuration = invicibilityTime;
			damageFeedback.PlayFeedbacks();
		}

	}

	private void DoTeleportEffects(Vector3 oldPos, Vector3 newPos)
	{
		Instantiate(GameManager.Get().prefabs.effectTeleport, this.gameObject.transform);
		Instantiate(GameManager.Get().prefabs.effectTeleportResidue, oldPos, Quaternion.identity);
		SfxManager.Get().Play("sfxTeleportSuccess");
		Shader.SetGlobalFloat(PlayerXShaderProp, newPos.x);
	}

	private void DoTeleportFailure()
	{
		SfxManager.Get().Play("sfxTeleportFailure");
		Instantiate(GameManager.Get().prefabs.effectTeleportFail, this.gameObject.transform);
	}

	/// <summary>
	/// Switching to Active here is what enables player input.
	/// </summary>
	public void EntranceCompleted()
	{
        state = State.Active;
        exhaustEffect.Play();
        LevelManager.Get().OnPlayerEntranceComplete();
	}

	/// <summary>
	/// The level manager is notified before the object is destroyed.
	/// </summary>
	public void DestructionCompleted()
	{
		LevelManager.Get().OnPlayerDied();
        Destroy(gameObject);
	}

	public void BlinkFeedbackCompleted()
	{
		_lastBlinkTime = Time.time;
	}

	public void DoEntrance()
	{
		entranceFeedback.PlayFeedbacks();
	}

	/// <summary>
	/// Does nothing when nothing is held, so calling it repeatedly is harmless.
	/// </summary>
	private void UngrabObject()
	{
		if (_grabbedObject == null)
			return;
		_grabbedObject.OnUngrab();
		_grabbedObject = null;
		_animator.SetBool(IsCharging, false);
	}

	/// <summary>
	/// Once started, PushCoroutine sets _pushee, which makes UpdateInteractInput return early, so
	/// only one push runs at a time.
	/// </summary>
	private void MaybeStartPush()
	{
		if (_grabbedObject == null)
			return;

		if (_directionalInput.magnitude < PushMoveMinMagnitude)
			return;
		
		Dir.Flag absDir;
		if (GameManager.Get().input.GetCurrentScheme() == GameInput.Scheme.MouseKb)
		{
			if (!TryGetKeyboardPushDir(_directionalInput, out absDir))
				return;
		}
		else if (!TryGetGamepadPushDir(out absDir))
			return;
		
		if (!Pushable.IsPushOk(this, _grabbedObject, absDir))
			return;
		
		// try to start push
		
		StartCoroutine(PushCoroutine(absDir));
	}

	/// <summary>
	/// Compares the stick angle with each Dir.All entry's on-screen angle (negated to match
	/// RotDeg's sign). It accepts the closest one within 33.75 degrees (22.5 + 11.25). For example,
	/// a direction 10 degrees off is chosen, and one 40 degrees off is rejected. A stick shorter
	/// than 0.25 gives no direction.
	/// </summary>
	private bool TryGetGamepadPushDir(out Dir.Flag res)
	{
		res = Dir.Flag.None;
		if (_directionalInput.sqrMagnitude < 0.25f * 0.25f)
			return false;

		var bestError = float.MaxValue;
		var playerRot = VecUtil.RotDeg(_directionalInput);
		for (int i = 0; i < Dir.All.Length; i++)
		{
			var targetDir = Dir.All[i];
			var dirRot = -_cameraController.WorldspaceDirToScreenspaceAngle(Dir.ToVec3(targetDir), GetWorldHalf());
			var dist = Mathf.Abs(Mathf.DeltaAngle(playerRot, dirRot));
			if (dist > 90.0f / 4.0f + 90.0f / 8.0f)
				continue;
			if (dist < bestError)
			{
				res = targetDir;
				bestError = dist;
			}
		}
		
		return res != Dir.Flag.None;
	}

	private bool TryGetKeyboardPushDir(Vector2 move, out Dir.Flag res)
	{
		switch (GameManager.Get().debug.wasdPushMode)
		{
			case WASDPushMode.AllowRelative:
				return TryGetKeyboardPushDirRelative(move, out res);
			
			case WASDPushMode.Absolute:
				return TryGetKeyboardPushDirAbsolute(move, out res);
			
			default: throw Util.InvalidEnumValue(GameManager.Get().debug.wasdPushMode);
		}
	}

	/// <summary>
	/// If camera forward snaps within 25 degrees of a direction, keys are mapped with that as
	/// north. Otherwise camera right is tried and rotated to north. If neither snaps the camera is
	/// near a diagonal: only two-key diagonal input is accepted, rotated by 45 degrees so it lines
	/// up with an axis.
	/// </summary>
	private bool TryGetKeyboardPushDirAbsolute(Vector2 move, out Dir.Flag res)
	{
		var camForwardRot = _cameraController.WorldspaceDirToScreenspaceAngle(Vector3.forward, GetWorldHalf());

		const float FORWARD_SNAP = 25.0f;
		
		if (Dir.TryFromAngleDeg(camForwardRot, FORWARD_SNAP, out var northDir))
		{
			return TryGetKeyboardPushDirSingle(move, northDir, out res);
		}

		var camRightRot = _cameraController.WorldspaceDirToScreenspaceAngle(Vector3.right, GetWorldHalf());

		if (Dir.TryFromAngleDeg(camRightRot, FORWARD_SNAP, out var eastDir))
		{
			return TryGetKeyboardPushDirSingle(move, Dir.RotateCCW(eastDir), out res);
		}

		if (move.x == 0.0f || move.y == 0.0f)
		{
			res = Dir.Flag.None;
			return false;
		}

		const float DIAG_SNAP = 45.0f;
		
		camForwardRot += DIAG_SNAP;
		move = move.RotateRad(-Mathf.PI / 4);

		if (!Dir.TryFromAngleDeg(camForwardRot, DIAG_SNAP, out var northeastDir))
		{
			throw new System.Exception("should never get here with 45-degree tolerance");
		}
		
		return TryGetKeyboardPushDirSingle(move, northeastDir, out res);
	}

	/// <summary>
	/// Snaps the move to a direction within pi/16 (11.25 degrees), then Reorient maps it relative
	/// to effectiveNorth.
	/// </summary>
	private static bool TryGetKeyboardPushDirSingle(Vector2 move, Dir.Flag effectiveNorth, out Dir.Flag res)
	{
		const float MOVE_SNAP = Mathf.PI / 16;

		if (!Dir.TryFromVec(move, MOVE_SNAP, out var rawSingle))
		{
			res = Dir.Flag.None;
			return false;
		}

		res = Dir.Reorient(rawSingle, effectiveNorth);
		
		return true;
	}

	/// <summary>
	/// Maps the snapped key direction by the camera's on-screen forward angle. The bands are
	/// checked in order and the first match wins. The near-zero band is checked before negative
	/// angles are wrapped into 0 to 360, so both sides of zero match it. Requires a held object
	/// when the diagonal branch is reached.
	/// </summary>
	public bool TryGetKeyboardPushDirRelative(Vector2 move, out Dir.Flag res)
	{
		if (!Dir.TryFromVec(move, AimAssistMaxArc, out var targetDir))
		{
			res = Dir.Flag.None;
			return false;
		}
		
		var camForwardRot = _cameraController.WorldspaceDirToScreenspaceAngle(Vector3.forward, GetWorldHalf());
		
		if (MathUtil.WithinRangeOf(camForwardRot, 0.0f, 60.0f))
		{
			// push object away from player in the direction of the player is moving
			res = targetDir;
			return true;
		}
		
		if (camForwardRot < 0.0f)
			camForwardRot += 360.0f;
		
		if (MathUtil.WithinRangeOf(camForwardRot, 90.0f, 60.0f))
		{
			// push object to player's left, 90 degrees CW from direction player is moving
			res = Dir.RotateCW(targetDir);
			return true;
		}
		
		if (MathUtil.WithinRangeOf(camForwardRot, 180.0f, 60.0f))
		{
			// push object directly 'away' from player
			res = Dir.Opposite(targetDir);
			return true;
		}
		
		if (MathUtil.WithinRangeOf(camForwardRot, 270.0f, 60.0f))
		{
			// push object to player's right, 90 CCW from way player is moving
			res = Dir.RotateCCW(targetDir);
			return true;
		}

		// Camera near a diagonal: diagOffset counts quarter turns from the 45-degree quadrant.
		int diagOffset = 3;
		if (MathUtil.WithinRangeOf(camForwardRot, 45.0f, 30.0f))
		{
			diagOffset = 0; // +1, +1
		}
		else if (MathUtil.WithinRangeOf(camForwardRot, 135.0f, 30.0f))
		{
			diagOffset = 1; // -1, +1
		}
		else if (MathUtil.WithinRangeOf(camForwardRot, 225.0f, 30.0f))
		{
			diagOffset = 2; // -1, -1
		}
		// else ( diagOffset == 3 ) +1, -1
		
		// determine direction of sideways push if player is moving 45-degrees in a diagonal direction
		// compute absolute angle between player and object
		var v = MathUtil.NormalizeDeg(Vector3.SignedAngle(Vector3.forward,
			_grabbedObject.transform.position - transform.position, Vector3.up));
		if (v < 0.0f)
			v += 360.0f;

		Dir.Flag targetSide;
		if (315.0f < v || v <= 45.0f)
		{
			targetSide = Dir.Flag.South;
		}
		else if (45.0f < v && v <= 135.0f)
		{
			targetSide = Dir.Flag.West;
		}
		else if (135.0f < v && v <= 225.0f)
		{
			targetSide = Dir.Flag.North;
		}
		else if (225.0f < v && v <= 315.0f)
		{
			targetSide = Dir.Flag.East;
		}
		else
		{
			throw new System.Exception("unreachable");
		}

		// Rotating the side and the push direction in opposite ways by diagOffset steps brings
		// every quadrant back to the diagonal-zero case. Pushing from a West or East side then
		// takes one more clockwise turn.
		for (int i = 0; i < diagOffset; i++)
		{
			targetSide = Dir.RotateCCW(targetSide);
			targetDir = Dir.RotateCW(targetDir);
		}

		if (targetSide == Dir.Flag.West || targetSide == Dir.Flag.East)
		{
			targetDir = Dir.RotateCW(targetDir);
		}

		res = targetDir;

		return true;
	}

	public bool CanPushInDirection(Dir.Flag dir)
	{
		/* if analog stick push we need to determine exact push dir
	     * if keyboard push we know push dir exactly
		 * encode closest direction as a Flag type (dir) */
        var pcell = transform.position.ToCell3();

        // can only push on terrain flat surface and only if it doesn't move the player off it
        var below = pcell.down;
        var underPlayer = tdb[below];
        if (underPlayer is null || !underPlayer.IsFlat())
            return false;

        // can only push if pushee will be on terrain flat surface
        var front = below.Neighbor(dir);
        var frontFloor = tdb[front];
        if (frontFloor is null && !underPlayer.HasDropdown(dir))
            return false;
        if (frontFloor is not null && !frontFloor.IsFlat())
            return false;

        // can only push if we aren't in the way
        var adjacentBlockCell = pcell.Neighbor(dir);
        if (SceneComponentList<ExitDoorList, ExitDoor>.Get().Exists(adjacentBlockCell))
            return false;
        var adjacentTB = tdb[adjacentBlockCell];
        if (adjacentTB is null ||
            (_grabbedObject is not null && adjacentTB.gameObject == _grabbedObject.gameObject))
            return true;

        return false;
    }

	private IEnumerator PushCoroutine(Dir.Flag dir)
	{
		// The player's offset inside its cell is clamped to this margin and reused at the
		// destination, so the in-cell position is the same before and after.
		const float PlayerCollisionThreshold = 0.21000001f;

		SfxManager.Get().Play("sfxPushStart");
		LevelManager.Get().OnPlayerBlockPush();

		_pushee = _grabbedObject;
		
		// determine player positions
		var pos = transform.position;
		// We have a pixel-margin within the block we are moving from. The margin must be the same on both source and destination blocks,
		// otherwise the margin implies a shear of some kind.
		var offset = (pos - pos.ToCell3().ToVector3()).ToXZ();
		offset = GridUtil.ClampToCellWithMargin(offset, PlayerCollisionThreshold);
		var playerSrcXZ = pos.ToXZ();
		var nextCell = pos.ToCell3().Neighbor(dir);
		var playerDstXZ = nextCell.ToVector3().ToXZ() + offset;
		
		// determine pushee positions
		pos = _pushee.transform.position;
		var pusheeSrcXZ = pos.ToXZ();
		var pcell = pos.ToCell3();
		var pushCell = pcell.Neighbor(dir);
		// The pushee always ends centered in the neighbor cell.
		var pusheeDstXZ = pushCell.center.ToXZ();
		
		// let pushee know about initial push
		_pushee.StartPush();

		// Blockers span the source and destination cells for the whole slide and are disabled
		// right after the loop.
		PushableHelper.Get().EnableBlockers(pcell, pushCell);
		
		var elapsed = 0f;
		while (true)
		{
			elapsed += Time.deltaTime;
			// InverseLerp clamps, so the last frame reaches exactly 1. For example, at elapsed
			// 0.25 s the raw value is 0.5.
			var timer01 = Mathf.InverseLerp(0, PushTime, elapsed);
			// ease in/out the movement for nicer feel
			timer01 = Ease.InOutQuart(timer01);
			
			// set player pos
			var playerTop = Vector2.Lerp(playerSrcXZ, playerDstXZ, timer01);
			var playerNewPos = new Vector3(playerTop.x, transform.position.y, playerTop.y);
			
			// We snap to preserve our height relative to the ramp.
			_motionState.SnapToPos(playerNewPos, tdb, snapToRamp: false, disableFalling: true);
			SyncMotionState();
			
			// set pushee pos
			var pusheeTop = Vector2.Lerp(pusheeSrcXZ, pusheeDstXZ, timer01);
			_pushee.UpdatePush(pusheeTop);
			
			// The loop breaks only after the final positions are applied, so both end exactly on
			// target.
			if (timer01 >= 1.0f)
			{
				break;
			}
			yield return null;
		}

		PushableHelper.Get().DisableBlockers();
		
		// We snap to discard our height relative to the ramp
		_motionState.SnapToPos(transform.position, tdb, snapToRamp: false, disableFalling: false);
		
		// let pushee know about finished push
		_pushee.FinishPush();

		// A pushee that fell after the push is let go.
		if (_pushee.falling && _pushee == _grabbedObject)
		{
			UngrabObject();
		}
		
		// Clearing this lets interact handling and free movement resume.
		_pushee = null;
	}

	private void MaybeStartGrab(Interactable interactable)
	{
		// Only interactables with a Pushable can be grabbed; others just run their onInteract.
		if (interactable == null || !interactable.TryGetComponent(out Pushable pushable))
			return;
		
		_grabbedObject = pushable;
		_animator.SetBool(IsCharging, true);
		pushable.OnGrab();
	}

	private void ApplyDisplacement(Vector2 disp, float deltaTime)
	{
		_motionState.Update(disp, deltaTime, tdb);
		SyncMotionState();
	}

	private void SyncMotionState()
    {
	    // The motion position is on the ground, so it is raised by half the collider's height to
	    // rest the collider on it.
	    var deltaY = _collider.bounds.extents.y;
	    transform.position = _motionState.pos.ToWorldPos().AddY(deltaY);
    }
	
	/// <summary>
	/// On gamepad the starting aim snaps through aim assist when it finds an adjustment. The charge
	/// timer starts here.
	/// </summary>
	private void StartAiming()
	{
		if (_input.GetCurrentScheme() == GameInput.Scheme.Gamepad)
		{
			var adjustedAim = AimAssist.GetAdjustedDir(GetShotOrigin(), 
				VecUtil.ToXZ(playerModel.rotation * Vector3.forward), AimAssistArcScale, AimAssistMinArc, AimAssistMaxArc);
			if (adjustedAim != null)
				_targetFacingDir = adjustedAim; 
		}
		
		_aimMode = true;
		_animator.SetBool(IsCharging, true);
		_fireChargeStartTime = Time.time;
	}

	private void UpdateAiming()
	{
		if (!_aimMode)
			return;
		
		// Releasing interact fires and leaves aim mode.
		var shouldStopAiming = !_interactAction.IsPressed();

		if (shouldStopAiming)
		{
			Shoot();
			_aimMode = false;
		}
	}
	
	/// <summary>
	/// Charge time and animation are reset even when the hold was too short and nothing fires. The
	/// bullet travels along the model's facing.
	/// </summary>
	private void Shoot()
	{
        ShotPower shotPower = GetShotPower();
        _fireChargeStartTime = null;
        _animator.SetBool(IsCharging, false);
        switch (shotPower)
		{
			case ShotPower.Light:
				LevelManager.Get().OnPlayerShoot();
				Bullet.Create(GameManager.Get().prefabs.bulletPlayer, GetShotOrigin(), playerModel.transform.rotation * Vector3.forward, this.gameObject);
				break;
			
			case ShotPower.Heavy:
				LevelManager.Get().OnPlayerShoot();
				Bullet.Create(GameManager.Get().prefabs.bulletPlayerHeavy, GetShotOrigin(), playerModel.transform.rotation * Vector3.forward, this.gameObject);
				break;
			
			default:
				break;
		}
	}

	private void UpdateMagnetRay()
	{
		// The ray is off unless the player is active and holding or pushing something.
		if (state != State.Active || (_pushee == null && _grabbedObject == null))
		{
			_magnetRay.Off();
			return;
		}

		// During a push _pushee is drawn in preference to the held object.
		var pushable = _pushee != null ? _pushee : _grabbedObject;
		var points = new List<Vector3>
		{
			transform.position,
			pushable.transform.position,
		};
		var extra = pushable.GetMagnetRayTargets();
		points.AddRange(extra);
		_magnetRay.On(points);
	}

	private void UpdateTeleportLight()
	{
		// sharedMaterials returns an array, so one slot is changed and the whole array is assigned
		// back.
		foreach (var lightRenderer in lightRenderers)
		{
			var materials = lightRenderer.sharedMaterials;
			materials[lightMaterialIndex] = IsTeleportSafe() ? lightOnMaterial : lightOffMaterial;
			lightRenderer.sharedMaterials = materials;
		}
	}

	public bool IsGrabbing()
	{
		return _grabbedObject != null;
	}

	public bool IsPushingOrGrabbing()
	{
		return _grabbedObject != null || _pushee != null;
	}

	public WorldHalf GetWorldHalf()
	{
		var pos = transform.position;
		// x exactly 0 counts as the right half.
		if (pos.x < 0)
			return WorldHalf.Left;
		return WorldHalf.Right;
	}

	public bool IsAiming()
	{
		return _aimMode;
	}

	public Vector3 GetShotOrigin()
	{
		// Shots start a fixed height above the collider's bottom.
		return transform.position.WithY(_collider.bounds.min.y + Util.ShotHeightOffset);
	}

	/// <summary>
	/// timeTravel evaluates the power at a shifted time. If the charge started at 10.0 and it is
	/// now 10.6, the hold is 0.6, giving Light; with timeTravel 0.7 the hold is 1.3, giving Heavy.
	/// </summary>
	public ShotPower GetShotPower(float timeTravel = 0.0f)
	{
		if(_fireChargeStartTime == null)
			return ShotPower.None;
		
		var holdTime = Time.time + timeTravel - (_fireChargeStartTime ?? Time.time);
		if (holdTime >= HeavyShotChargeTime)
			return ShotPower.Heavy;
		if (holdTime >= LightShotChargeTime)
			return ShotPower.Light;
		return ShotPower.None;
	}

	public bool IsTeleportSafe()
	{
		if (state != State.Active)
			return false;
		var p = transform.position;
		// The grid check uses the cell at the collider's bottom, not its center.
		p.y = GetComponent<Collider>().bounds.min.y;
		return Util.IsTeleportSafeGrid(p.ToCell3(), interactablesOk: false, telefollow: true, isRamp: false);
	}

	public void PickupKey(KeyColor color)
	{
		// Duplicates are kept; UseKey removes one copy at a time, so two red keys allow two uses.
		_keys.Add(color);
	}

	public bool UseKey(KeyColor color)
	{
		if (_keys.Contains(color))
		{
			_keys.Remove(color);
			return true;
		}

		return false;
	}

	public List<KeyColor> GetKeys()
	{
		// Returns a copy, so callers can't change the held keys.
		return new List<KeyColor>(_keys);
	}
	
	private void OnFallStart()
	{
		// The fall sound starts 0.25 s after the fall begins.
		Invoke(nameof(PlayFallSfx), 0.25f);
	}

	private void OnFallLand()
	{
		SfxManager.Get().Play("sfxFallLandPlayer");
	}
	
	private void PlayFallSfx()
	{
		SfxManager.Get().Play("sfxFallStartPlayer");
	}

	private void LookAtScreenSpacePos(Vector2 screenPos)
    {
	    if (WorldDirFromScreenPos(screenPos, out var worldDir))
		    _targetFacingDir = VecUtil.ToXZ(worldDir);
    }

    /// <summary>
    /// Casts from the camera for the player's world half onto a horizontal plane at shot height. It
    /// returns false, with forward as the result, when the ray doesn't reach the plane.
    /// </summary>
    private bool WorldDirFromScreenPos(Vector2 screenPos, out Vector3 res)
    {
	    var worldPos = GetShotOrigin();
	    var ray = CameraController.Get().GetCameraForPos(worldPos.x).ScreenPointToRay(screenPos);
        var groundPlane = new Plane(Vector3.up, worldPos);
        if (!groundPlane.Raycast(ray, out var enter))
        {
            res = Vector3.forward;
            return false;
        }
        var mouseWorldPos = ray.GetPoint(enter);
        res = (mouseWorldPos - worldPos).Vec3ToGroundPlane().normalized;
        return true;
    }

    /// <summary>
    /// Turns the model toward facingDir at up to 720 degrees per second, in the direction picked by
    /// RotSign. It snaps once the remaining gap is smaller than one step; with a 0.02 s step the
    /// limit is 14.4 degrees, so a 10-degree gap snaps.
    /// </summary>
    private void UpdateRotation(Vector2 facingDir, float deltaTime)
    {
	    var desiredPlayerModelRotationDeg = (180.0f / Mathf.PI) * facingDir.RotRad();
	    var curModelRotDeg = (playerModel.rotation * Vector3.forward).ToXZ().RotDeg().NormalizeDeg();
	    // determine if should rotate CW or CCW
	    var diff = curModelRotDeg.DiffDeg(desiredPlayerModelRotationDeg);
	    
	    // find desired rot
	    var rotDeg = curModelRotDeg.FromRotDeg().RotSign(facingDir, 1.0f) * RotSpeedDegPerSec * deltaTime;
	    
	    // clamp to desired rot and convert back to angles
	    var newRotDeg = Mathf.Abs(diff) > Mathf.Abs(rotDeg) ? (curModelRotDeg + rotDeg) : desiredPlayerModelRotationDeg;
	    playerModel.rotation = Quaternion.Euler(0.0f, newRotDeg, 0.0f);
    }

    private IEnumerator Teleport(Vector3 destination)
	{
		LevelManager.Get().OnPlayerTeleport();
		_teleporting = true;
		UngrabObject();
		
		teleportFeedback.PlayFeedbacks();

		SceneComponentList<TeleportFollowerList, TeleportFollower>.Get().PrepareTeleport();

		MusicManager.Get().SwapDual();

		// The first pause lets the feedback and followers prepare before the player moves.
		yield return new WaitForSeconds(0.1f);
		
		var oldPos = transform.position;
		_motionState.SnapToCell(destination.ToCell3(), TerrainDb.Get());
		SyncMotionState();

		// The cooldown counts from arrival, not from the button press.
		_lastTeleportTime = Time.time;
		DoTeleportEffects(oldPos, destination);

		SceneComponentList<TeleportFollowerList, TeleportFollower>.Get().OnPlayerTeleport();

		// brief beat before allowing player control
		yield return new WaitForSeconds(0.1f);
		
		_teleporting = false;
	}
}

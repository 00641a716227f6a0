/*
 * Runs one level as a queued state machine. Requests from gameplay objects and menus only set
 * _nextState, and Update applies it on the next frame in four steps: exit cleanup for the old
 * state, then the time scale and input mode for the new one, then its one-time entry actions, then
 * the per-frame work of whatever state is now current. Awake resolves the level data and spawns a
 * player if needed. Start opens a GameManager level session that the pickup and stat callbacks
 * write into. Outcome methods finish that session and queue a scene change through
 * TransitionToScene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class LevelManager : MonoBehaviourSingleton<LevelManager>
{
    /// <summary>
    /// Level lifecycle states; Update decides the time scale and input mode that each one applies.
    /// </summary>
    public enum State
    {
        FadingIn,
        PlayerEntering,
        Gameplay,
        Paused,
        LogOverlay,
        Completed,
        Dying,
        Failed,
        LoadingNextScene,
        DemoCTA
    }

    /// <summary>
    /// Fade color and timing passed to GameManager.RequestScene when the level is left after
    /// completion.
    /// </summary>
    [Serializable]
    public struct FadeOutSettings
    {
        public Color color;
        public float fadeOutDuration;
        public float pauseDuration;
    }

    public State state { get; private set; }

    public string levelId { get; private set; }

    public Level levelInfo { get; private set; }

    [Header("Music")]
    public AudioClip musicA;
    public AudioClip musicB;

    /// <summary>
    /// When skipLevelCompleteOverlay is true, completion still plays its sound, but no overlay is
    /// shown, time keeps running and Update moves straight on to the next scene.
    /// </summary>
    [Header("Level Settings")]
    [SerializeField] bool skipLevelCompleteOverlay = false;
    /// <summary>
    /// Sound played on completion; a null or whitespace value falls back to sfxLevelSuccessFanfare.
    /// </summary>
    [SerializeField] string completionSfx;
    /// <summary>
    /// Start applies this: one full-screen viewport, with the player info panel and the HUD divider
    /// hidden.
    /// </summary>
    [SerializeField] bool singleView = false;
    [SerializeField] bool followCam = false;
    [SerializeField] FadeOutSettings completionFadeOutSettings;

    /// <summary>
    /// Pending transition. Requests only set this field and Update applies it on the next frame, so
    /// at most one transition is applied per frame. Guarded requests refuse while one is pending,
    /// while unguarded ones overwrite it.
    /// </summary>
    State? _nextState = null;
    string _nextScene = null;
    GameManager _gm;
    GameManager.LevelSession _sessionData;
    /// <summary>
    /// Fade used when entering LoadingNextScene; null makes RequestScene use its overload without
    /// fade arguments.
    /// </summary>
    FadeOutSettings? _nextSceneFadeSettings = null;
    /// <summary>
    /// Set on entering Completed so that LoadingNextScene keeps time running after a completion
    /// whose overlay was skipped.
    /// </summary>
    bool _levelCompleted = false;

    /// <summary>
    /// Seconds spent under each input scheme, added every frame by UpdateTelemetry.
    /// </summary>
    readonly Dictionary<GameInput.Scheme, float> _controlSchemeTimer = new();
    float _startTime;
    int _levelFrames;

    void Awake()
    {
        // Time scale is global and survives scene loads, and states such as Completed or Failed
        // set it to 0, so it is reset here.
        Time.timeScale = 1.0f;
        state = State.FadingIn;

        _gm = GameManager.Get();

        // populate current level data from WorldList
        string sceneName = SceneManager.GetActiveScene().name;
        // A scene not found in WorldList falls back to Level.Default() instead of failing; levelId
        // then falls back to the scene name when the id is null.
        this.levelInfo = WorldList.Get().GetLevelBySceneName(sceneName, out var levelInfo) ? levelInfo : Level.Default();
        this.levelId = levelInfo.id ?? sceneName;

        // A scene with no placed player gets one spawned at the PlayerEntrance, with its model
        // turned to the entrance's rotation, so such scenes need a PlayerEntrance.
        if (Player.TryGet(false) == null)
        {
            // add the player to the scene if it doesn't have one
            var entrance = PlayerEntrance.Get();
            var prefab = Resources.Load<GameObject>("Prefabs/PlayerPrefab");
            var playerPos = entrance.transform.position;

            GameObject.Instantiate(prefab, playerPos, Quaternion.identity)
                .GetComponent<Player>().playerModel.rotation = entrance.transform.rotation;
        }
    }

    void Start()
    {
        // Stat and pickup callbacks write into this session, so it is opened before gameplay
        // starts; _startTime anchors CumulativeFps.
        _sessionData = _gm.StartLevelSession();
        _startTime = Time.unscaledTime;

        // configure the HUD to the level
        GameplayHUD.Get().playerInfo.SetShards(levelInfo.shards.Length, _sessionData.TotalShardsCollected());

        if (singleView)
        {
            CameraController.Get().SetViewportMode(CameraController.ViewportMode.SingleFullScreen);
            var hud = GameplayHUD.Get();
            hud.playerInfo.gameObject.SetActive(false);
            hud.divider.gameObject.SetActive(false);
        }
        if (followCam)
        {
            CameraController.Get().SetFollowCam(true);
        }
    }

    void OnEnable()
    {
        // _gm is assigned in Awake, which Unity runs before OnEnable, so the subscription can use
        // it.
        _gm.input.Subscribe(this);
    }

    void OnDisable()
    {
        _gm.input.Unsubscribe(this);
    }

    void Update()
    {
        // Telemetry counts every frame in every state, including paused ones.
        UpdateTelemetry();

        // Exit cleanup runs before state changes, so it can see both the old state and the new
        // one; for example, only a return to Gameplay plays the exit-pause sound.
        if (_nextState is { } nextState)
        {
            // cleanup for finishing this state
            switch (state)
            {
                case State.FadingIn:
                    break;

                case State.PlayerEntering:
                    // Music starts when the entrance ends, and the mix is chosen from the world
                    // half the player stands in.
                    MusicManager.Get()
                        .PlayDual(musicA, musicB, Player.Get().GetWorldHalf());
                    break;

                case State.Gameplay:
                    break;

                case State.Paused:
                    GameUI.Get().pauseMenu.SetActive(false);
                    if (nextState is State.Gameplay)
                    {
                        SfxManager.Get().Play("sfxExitPause");
                    }
                    break;

                case State.LogOverlay:
                    GameUI.Get().logOverlay.gameObject.SetActive(false);
                    if (nextState is State.Gameplay)
                    {
                        SfxManager.Get().Play("sfxExitPause");
                    }
                    break;

                case State.Completed:
                    GameUI.Get().levelComplete.Deactivate();
                    break;

                case State.Dying:
                    break;

                case State.Failed:
                    GameUI.Get().levelFailed.Deactivate();
                    break;

                case State.LoadingNextScene:
                    break;
            }

            state = nextState;
            // Time freezes for Paused, LogOverlay, Failed and DemoCTA. Completed freezes time only
            // when its overlay is shown, and LoadingNextScene keeps time running only after a
            // completion whose overlay was skipped. For example, with the skip on both states run
            // at 1; with it off both run at 0.
            _nextState = null;

            // do common things on entering this state
            Time.timeScale = state switch
            {
                State.FadingIn => 1,
                State.PlayerEntering => 1,
                State.Gameplay => 1,
                State.Paused => 0,
                State.LogOverlay => 0,
                State.Completed => skipLevelCompleteOverlay ? 1 : 0,
                State.Dying => 1,
                State.Failed => 0,
                State.LoadingNextScene => skipLevelCompleteOverlay && _levelCompleted ? 1 : 0,
                State.DemoCTA => 0,
                _ => throw Util.InvalidEnumValue(state)
            };

            // input
            GameInputManager.InputMode inputMode = state switch
            {
                State.FadingIn => GameInputManager.InputMode.None,
                State.PlayerEntering => GameInputManager.InputMode.None,
                State.Gameplay => GameInputManager.InputMode.Gameplay,
                State.Paused => GameInputManager.InputMode.Menu,
                State.LogOverlay => GameInputManager.InputMode.Menu,
                State.Completed => GameInputManager.InputMode.Menu,
                State.Dying => GameInputManager.InputMode.None,
                State.Failed => GameInputManager.InputMode.Menu,
                State.LoadingNextScene => GameInputManager.InputMode.None,
                State.DemoCTA => GameInputManager.InputMode.Menu,
                _ => throw Util.InvalidEnumValue(state)
            };
            // Menu-style states get menu input, while scripted ones (fading, entrance, dying,
            // loading) take no input.
            _gm.input.SetInputMode(inputMode);

            // one-time things when entering a state
            switch (state)
            {
                case State.FadingIn:
                    break;

                case State.PlayerEntering:
                    // The player's entrance starts here, and OnPlayerEntranceComplete moves the
                    // level on to Gameplay.
                    Player.Get().DoEntrance();
                    break;

                case State.Gameplay:
                    break;

                case State.Paused:
                    GameUI.Get().pauseMenu.SetActive(true);
                    SfxManager.Get().Play("sfxEnterPause");
                    break;

                case State.DemoCTA:
                    SfxManager.Get().Play("sfxEnterPause");
                    break;

                case State.LogOverlay:
                    GameUI.Get().logOverlay.gameObject.SetActive(true);
                    SfxManager.Get().Play("sfxEnterPause");
                    break;

                case State.Completed:
                    // Set first, so that the later LoadingNextScene time scale can see it.
                    _levelCompleted = true;

                    var completionSfx = string.IsNullOrWhiteSpace(this.completionSfx) ?
                        "sfxLevelSuccessFanfare" :
                        this.completionSfx;
                    SfxManager.Get().Play(completionSfx);
                    if (!skipLevelCompleteOverlay)
                    {
                        var wl = WorldList.Get();
                        var levelHistory = _gm.playerSession.historyByLevel[levelId];
                        // At the last level of an area, the area summary replaces the per-level
                        // overlay. worldIndex is zero-based, so the first world is shown as 1.
                        if (wl.GetWorldForLevel(levelId, out int worldIndex)
                            && wl.EndOfArea(levelId))
                        {
                            var regularLevels = wl.RegularLevels(worldIndex);
                            var bonusLevels = wl.UnlockableLevels(worldIndex).ToList();
                            var bonusLevelsCompleted = 0;
                            // Only unlockable levels whose saved history reports completion are
                            // counted; for example, three bonus levels with one finished gives 1
                            // of 3.
                            foreach (var bonusLevel in bonusLevels)
                            {
                                if (_gm.playerSession.historyByLevel.TryGetValue(bonusLevel.id, out var history) &&
                                    history.IsCompleted())
                                {
                                    bonusLevelsCompleted += 1;
                                }
                            }

                            GameUI.Get().areaComplete.Activate(
                                worldIndex + 1,
                                levelHistory.shardsCollected.Count,
                                wl.GetLevelShardCount(levelId),
                                regularLevels.Count(),
                                bonusLevelsCompleted,
                                bonusLevels.Count,

                                _gm.playerSession.WorldShardsCollected(worldIndex),
                                wl.worlds[worldIndex].shardCount,
                                _gm.playerSession.WorldPlaytime(worldIndex)
                            );
                        }
                        else
                        {
                            GameUI.Get().levelComplete.Activate(
                                levelHistory.shardsCollected.Count,
                                wl.GetLevelShardCount(levelId)
                            );
                        }
                    }
                    break;

                case State.Dying:
                    break;

                case State.Failed:
                    SfxManager.Get().Play("sfxLevelFail");
                    GameUI.Get().levelFailed.Activate();
                    break;

                case State.LoadingNextScene:
                    // GoToNextScene sets these fade settings; reload and level select leave them
                    // unset and get the default fade.
                    if (_nextSceneFadeSettings is { } fadeSettings)
                    {
                        _gm.RequestScene(_nextScene, fadeSettings.color, fadeSettings.fadeOutDuration,
                            fadeSettings.pauseDuration);
                    }
                    else
                    {
                        _gm.RequestScene(_nextScene);
                    }
                    break;
            }
        }

        // per-state per-frame update
        switch (state)
        {
            // This runs after any transition above, so a state entered this frame gets its
            // per-frame work at once.
            case State.Gameplay:
                // With debug enabled, DebugLevelSkip completes the level just as reaching the exit
                // trigger would.
                if (_gm.debug.enabled)
                {
                    if (_gm.input.GetAction("DebugLevelSkip").WasPressedThisFrame())
                    {
                        OnExitTrigger();
                    }
                }
                break;
            case State.Completed:
                // With the overlay skipped, the next scene is requested on the same frame
                // Completed is entered, so Completed lasts a single frame.
                if (skipLevelCompleteOverlay)
                {
                    GoToNextScene();
                }
                break;
        }
    }

    /// <summary>
    /// Runs after Update each frame and copies the player's current health into the session. Once
    /// the player is destroyed on exit, the last value stays.
    /// </summary>
    void LateUpdate()
    {
        if (Player.TryGet(out var player, false))
        {
            if (player.TryGetComponent<Damageable>(out var damageable))
            {
                _sessionData.playerHealth = damageable.currentHealth;
            }
        }
    }

    /// <summary>
    /// Refuses while another transition is pending, so an unpause cannot replace a queued scene
    /// load.
    /// </summary>
    public void Unpause()
    {
        if (state is State.Paused && !_nextState.HasValue)
        {
            _nextState = State.Gameplay;
        }
    }

    public void ReloadLevel()
    {
        // Completed and Failed have already finished the session in OnExitTrigger or OnPlayerDied,
        // so only other states report a restart here. ShowLevelSelect follows the same rule,
        // reporting a quit.
        if (state != State.Completed && state != State.Failed)
        {
            _gm.FinishLevelSession(_sessionData, GameManager.LevelOutcome.Restart);
        }
        TransitionToScene(SceneManager.GetActiveScene().name);
    }

    public void ShowLevelSelect()
    {
        if (state != State.Completed && state != State.Failed)
        {
            _gm.FinishLevelSession(_sessionData, GameManager.LevelOutcome.Quit);
        }
        TransitionToScene(GameManager.SceneLevelSelect);
    }

    public void OpenLogOverlay(string locationID)
    {
        // Ignored while a transition is pending or when the location has no story log entry. An
        // entry that is read has its handle recorded once in the session.
        if (_nextState != null)
        {
            return;
        }

        if (!StoryLogManager.Get().TryGetEntryForLocation(locationID, out var entry))
        {
            return;
        }

        _nextState = State.LogOverlay;
        GameUI.Get().logOverlay.SetContent(entry);
        if (!_sessionData.newLogsReadByHandle.Contains(entry.handle))
        {
            _sessionData.newLogsReadByHandle.Add(entry.handle);
        }
    }

    public void CloseLogOverlay()
    {
        // Only closes an overlay that is open and has no transition pending.
        if (state is not State.LogOverlay || _nextState is not null)
        {
            return;
        }

        _nextState = State.Gameplay;
    }

    public void OnFadeInComplete()
    {
        // Set without checking for a pending request, unlike the guarded requests.
        _nextState = State.PlayerEntering;
    }

    public void OnEndMenuLevelSelect()
    {
        TransitionToScene(GameManager.SceneLevelSelect);
    }

    public void OnEndMenuReplay()
    {
        ReloadLevel();
    }

    public void OnEndMenuReplayPlusHealth()
    {
        // go to the next health value, then reload
        var nextIndex = SettingsMenuWithConfirm.HealthSettingToIndex(_gm.playerSession.settings.playerHealth + 1);

        // Takes the setting after the current health: current + 1 is mapped to an index and back.
        // It is saved synchronously so the change survives the reload.
        _gm.playerSession.settings.playerHealth = SettingsMenuWithConfirm.HealthIndexToSetting(nextIndex);
        SaveData.PersistSync(_gm.playerSession);

        ReloadLevel();
    }

    public void OnEndMenuContinue()
    {
        GoToNextScene();
    }

    public void OnPlayerEntranceComplete()
    {
        // Accepted only while the entrance is running and nothing else is pending.
        if (state is State.PlayerEntering && !_nextState.HasValue)
        {
            _nextState = State.Gameplay;
        }
    }

    public void OnPickupShard(string shardId)
    {
        // Shards count only during Gameplay. A duplicate id is not added again, so repeat pickups
        // leave the total unchanged.
        if (state is not State.Gameplay)
        {
            return;
        }

        if (!_sessionData.newShardsCollected.Contains(shardId))
        {
            _sessionData.newShardsCollected.Add(shardId);
        }

        // The pickup flash is tinted with the color of the world containing this level.
        WorldList.Get().GetWorldForLevel(levelId, out var worldIndex);
        GameplayHUD.Get().ShowPickup(PickupUIType.Shard, WorldColors.GetWorldColor(worldIndex));
        GameplayHUD.Get().playerInfo.SetShards(levelInfo.shards.Length, _sessionData.TotalShardsCollected());
    }

    public void OnPickupKey(KeyColor color)
    {
        if (state is State.Gameplay)
        {
            GameplayHUD.Get().ShowPickup(PickupUIType.Key, Key.GetKeyMaterialColor(color));
        }
    }

    /// <summary>
    /// These stat counters are written into the session whatever the state.
    /// </summary>
    public void OnPlayerShoot()
    {
        _sessionData.shots++;
    }

    public void OnPlayerShotHit()
    {
        _sessionData.shotsHit++;
    }

    public void OnPlayerTeleport()
    {
        _sessionData.teleports++;
    }

    public void OnPlayerHit()
    {
        _sessionData.hits++;
    }

    public void OnPlayerBlockPush()
    {
        _sessionData.blockPushes++;
    }

    public void OnExitTrigger()
    {
        // Acts only in Gameplay, so a second exit trigger or debug skip after completion does
        // nothing. The session is finished and the player destroyed before Completed is queued.
        if (state is State.Gameplay)
        {
            _gm.FinishLevelSession(_sessionData, GameManager.LevelOutcome.Completed);

            var player = Player.Get();
            Destroy(player.gameObject);

            _nextState = State.Completed;
        }
    }

    public void OnPlayerDying()
    {
        // Overwrites any pending state; OnPlayerDied acts only after Dying has been applied.
        _nextState = State.Dying;
    }

    public void OnPlayerDied()
    {
        // Dying must already be the applied state, so a death reported before that transition has
        // run is ignored.
        if (state is State.Dying)
        {
            _gm.FinishLevelSession(_sessionData, GameManager.LevelOutcome.Died);

            _nextState = State.Failed;
        }
    }

    public void OnPause()
    {
        // Pausing is allowed only from Gameplay with no transition pending.
        if (state is State.Gameplay && !_nextState.HasValue)
        {
            _nextState = State.Paused;
        }
    }

    public void OnDebugScreenshot()
    {
        ScreenCapture.CaptureScreenshot("shot.png");
    }

    public void ShowDemoCTA()
    {
        // Overwrites any pending state; entering DemoCTA freezes time and switches to menu input.
        _nextState = State.DemoCTA;
    }

    void GoToNextScene()
    {
        // Every path uses the completion fade. The last level goes to the credits, a level with a
        // successor goes to that level's scene, and any other level goes to level select.
        _nextSceneFadeSettings = completionFadeOutSettings;

        var wl = WorldList.Get();
        var nextSceneName = GameManager.SceneLevelSelect;
        if (wl.IsLastLevel(levelId))
        {
            nextSceneName = GameManager.SceneCredits;
        }
        else if (wl.NextLevel(levelId, out var nextLevel))
        {
            _nextSceneFadeSettings = completionFadeOutSettings;
            nextSceneName = nextLevel.GetSceneName();
        }

        TransitionToScene(nextSceneName);
    }

    void TransitionToScene(string scenePath)
    {
        // Throws while fading in or once LoadingNextScene has been entered, so a scene change
        // cannot start before the level is up or after a load is under way.
        switch (state)
        {
            case State.FadingIn:
            case State.LoadingNextScene:
                throw new Exception($"cannot start scene transition in state {state}");

            default:
                _nextState = State.LoadingNextScene;
                _nextScene = scenePath;
                break;
        }
    }

    float? CumulativeFps()
    {
        // Returns null before any frame has been counted. Otherwise it returns the unscaled
        // seconds since Start divided by the frames UpdateTelemetry has counted; for example, 10 s
        // over 600 frames gives about 0.0167.
        if (_levelFrames < 1)
        {
            return null;
        }
        return (Time.unscaledTime - _startTime) / _levelFrames;
    }

    void UpdateTelemetry()
    {
        _levelFrames++;

        // Time.deltaTime is scaled, so frames with a time scale of 0 (paused, overlays) add no
        // time to the current scheme.
        var currentScheme = _gm.input.GetCurrentScheme();
        if (!_controlSchemeTimer.ContainsKey(currentScheme))
        {
            _controlSchemeTimer[currentScheme] = 0.0f;
        }
        _controlSchemeTimer[currentScheme] += Time.deltaTime;
    }

    public GameInput.Scheme? GetDominantControlScheme()
    {
        // Picks the scheme with the most time. The strict comparison keeps the first one
        // enumerated on a tie, and an empty timer returns null.
        GameInput.Scheme? dominant = null;
        var dominantDuration = float.MinValue;
        foreach ((var scheme, var duration) in _controlSchemeTimer)
        {
            if (duration > dominantDuration)
            {
                dominant = scheme;
                dominantDuration = duration;
            }
        }
        return dominant;
    }
}

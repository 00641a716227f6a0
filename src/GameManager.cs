/*
 * Keeps the game's lifetime in one persistent object. It is built from a prefab, either explicitly
 * at startup or lazily on the first Get. It then loads the build config, debug settings, Steam,
 * the audio singletons and the save file, and runs scene changes as fade-out, async load and
 * fade-in. A small state machine in Update turns a queued post-init state into Running over the
 * next frames, starting the first fade-in when needed. The shared _sceneLoadOk flag gates scene
 * requests and frame counting, and level sessions opened and closed around each level persist
 * progress and report analytics, achievements and metrics.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BugsnagUnity;
using Newtonsoft.Json;
using Steamworks;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
  /// <summary>
  /// Set only by InitFromStartup or InitLazy, and both throw if it is already set, so at most one
  /// instance is ever created through them.
  /// </summary>
  private static GameManager _instance;
  private const string PrefabPath = "Prefabs/GameManager";

  private const string MetricsLogFile = "metrics.log";

  public PrefabList prefabs;
  
  public ScreenFade screenFade;

  public GameAnalytics gameAnalytics;

  public Action onFadeInComplete;

  public GameInputManager input { get; private set; }

  public PlayerSession playerSession { get; private set; }

  public DebugSettings debug { get; private set; }
  
  public const string ScenePrivacyMenu = "PrivacyMenu";

  public const string SceneTitleMenu = "TitleMenu";
  public const string SceneSettingsMenu = "SettingsMenu";

  public const string SceneLevelSelect = "LevelSelectMenu";

  public const string SceneCredits = "CreditsMenu";

  public const string SceneTitleCredits = "TitleCreditsMenu";

  public const string SceneEndScreen = "EndMenu";
  public const string SceneDemoQuitCTA = "DemoQuitCTA";

  public enum Platform
  {
    Windows,
    Mac
  }

  /// <summary>
  /// Init holds from creation until the first Update. PostInitStartup and PostInitFadeIn each last
  /// one frame before Running is queued.
  /// </summary>
  private enum State
  {
    Init = 0,
    PostInitStartup = 1,
    PostInitFadeIn = 2,
    Running = 3
  }

  private State _state;
  /// <summary>
  /// Transition applied at the top of the next Update; null means none is queued.
  /// </summary>
  private State? _nextState;

  /// <summary>True once the current scene is loaded and can therefore receive neccesary calls properly</summary>
  private bool _sceneLoadOk;
  
  /// <summary>
  /// Runs only the core init, so telemetry and playerSession wait for FinishStartupInit and
  /// playerSession stays null until then. With stayInScene the first Update starts a fade-in into
  /// the current scene. Otherwise _sceneLoadOk is set at once so the caller can RequestScene right
  /// away, and no fade-in is started here.
  /// </summary>
  public static void InitFromStartup(bool stayInScene = false)
  {
    if (_instance != null)
    {
      throw new Exception("Request to init GameManager, but instance already initialized");
    }

    _instance = CreateInstance();
    _instance.InitCore();
    if (stayInScene)
    {
      // scene changes will be controlled by whoever loaded the game manager prefab
      _instance._nextState = State.PostInitFadeIn;
    }
    else
    {
      // default path; at the end of initialization, show the main menu
      _instance._sceneLoadOk = true;
      _instance._nextState = State.PostInitStartup;
    }
  }

  /// <summary>
  /// Fallback for a Get before any explicit init: runs every init step in one go, then queues a
  /// fade-in into the already active scene and labels the build overlay with that scene.
  /// </summary>
  private static void InitLazy()
  {
    if (_instance != null)
    {
      throw new Exception("Request to init GameManager, but instance already initialized");
    }

    _instance = CreateInstance();
    _instance.InitCore();
    _instance.InitTelemetry();
    _instance.InitPostTelemetry();
    _instance._nextState = State.PostInitFadeIn;
    _instance.UpdateBuildOverlayScene(SceneManager.GetActiveScene().name);
  }

  // Instantiate a new game manager instance from the prefab, and set the state to Init
  private static GameManager CreateInstance()
  {
    // The prefab must load from Resources at PrefabPath and carry a GameManager component; either
    // failure throws instead of returning null.
    var obj = Instantiate(Resources.Load<GameObject>(PrefabPath));
    if (obj == null)
    {
      throw new Exception($"could not instantiate GameManager from prefab at {PrefabPath}");
    }

    obj.name = "GameManager";
    var instance = obj.GetComponent<GameManager>();
    if (instance == null)
    {
      throw new Exception($"prefab at {PrefabPath} does not contain GameManager component");
    }

    instance._state = State.Init;
    return instance;
  }

  /// <summary>
  /// Get the singleton for this class. This method will always return a valid game manager instance, and if it's
  /// called before initialization has finished, it will trigger a synchronous init as a fallback.
  /// </summary>
  public static GameManager Get()
  {
    if (_instance == null)
    {
      InitLazy();
    }

    return _instance;
  }
  
  /// <summary>
  /// Whether the game manager exists, but without triggering the lazy init.
  /// </summary>
  public static bool Exists()
  {
    return _instance != null;
  }

  public Platform GetPlatform()
  {
    // Editor and player builds map to the same platform; any other runtime throws.
    switch (Application.platform)
    {
      case RuntimePlatform.WindowsPlayer:
      case RuntimePlatform.WindowsEditor:
        return Platform.Windows;
      case RuntimePlatform.OSXPlayer:
      case RuntimePlatform.OSXEditor:
        return Platform.Mac;
      default:
        throw new Exception($"unsupported platform {Application.platform}");
    }
  }

  /// <summary>
  /// Returns false with appId set to 0 when the build config has no Steam app id.
  /// </summary>
  public bool TryGetSteamAppId(out uint appId)
  {
    if (_buildConfig.steamAppId.HasValue)
    {
      appId = _buildConfig.steamAppId.Value;
      return true;
    }

    appId = 0;
    return false;
  }

  /// <summary>
  /// Check whether this build is configured for Steam and Steam has been initialized in this runtime environment.
  /// </summary>
  private bool IsSteamEnabled()
  {
    return _buildConfig.steamAppId.HasValue && SteamManager.Initialized;
  }

  // Note: although this method appears to be unused, its invocations are injected by the build pipeline so make sure
  // that the signature does not change without updating the relevant build step!
  public LevelSession StartLevelSession()
  {
    // Counts every start, restarts included; read back through GetLevelsStarted.
    _levelsStarted++;

    var scene = SceneManager.GetActiveScene();
    var sceneName = scene.name;
    // Scenes not found in the world list fall back to the scene name as the level id.
    var levelId = WorldList.Get().GetLevelBySceneName(sceneName, out var level) ? level.id : sceneName;
    var startTime = Util.CurrentUnixTimeSeconds();

    // Lists start empty so FinishLevelSession can count what the caller adds. playerHealth stays
    // at -1 unless the caller sets it.
    var session = new LevelSession
    {
      levelId = levelId,
      startTime = startTime,
      newShardsCollected = new List<string>(),
      newLogsReadByHandle = new List<string>(),
      previousShardsCollected = new List<string>(),
      playerHealth = -1
    };

    
    // Copied into a new list so that changes to the session's list do not alter the stored
    // history.
    if (playerSession.historyByLevel.TryGetValue(levelId, out var history))
    {
      session.previousShardsCollected = new List<string>(history.shardsCollected);
    }
    
    playerSession.StartLevel(levelId, startTime);

    // The start is written to disk at once, before the level is played.
    SaveData.PersistSync(playerSession);
    
    return session;
  }
  
  // Note: although this method appears to be unused, its invocations are injected by the build pipeline so make sure
  // that the signature does not change without updating the relevant build step!
  public void FinishLevelSession(LevelSession session, LevelOutcome outcome)
  {
    // Unknown is rejected before anything is recorded. Only Completed passes newShardsCollected,
    // so shards found in a run that ends any other way are not recorded here.
    switch (outcome)
    {
      case LevelOutcome.Unknown:
        throw new Exception("Cannot finish level with unknown outcome!");
      case LevelOutcome.Completed:
        playerSession.RecordLevelCompletion(session.levelId, session.startTime, Util.CurrentUnixTimeSeconds(),
            session.newShardsCollected, session.newLogsReadByHandle, session.shots, session.shotsHit, session.teleports,
            session.blockPushes, session.hits);
        break;
      case LevelOutcome.Died:
        playerSession.RecordLevelDied(session.levelId, session.startTime, Util.CurrentUnixTimeSeconds(),
            session.newLogsReadByHandle, session.teleports, session.shots, session.shotsHit, session.blockPushes, session.hits);
        break;
      case LevelOutcome.Restart:
        playerSession.RecordLevelRestarted(session.levelId, session.startTime, Util.CurrentUnixTimeSeconds(),
            session.newLogsReadByHandle, session.teleports, session.shots, session.shotsHit, session.blockPushes, session.hits);
        break;
      case LevelOutcome.Quit:

        playerSession.RecordLevelQuit(session.levelId, session.startTime, Util.CurrentUnixTimeSeconds(),
            session.newLogsReadByHandle, session.teleports, session.shots, session.shotsHit, session.blockPushes, session.hits);
        break;
      default:
        throw Util.InvalidEnumValue(outcome);
    }
    
    var worldList = WorldList.Get();
    var sm = StoryLogManager.Get();
    
    // Saved before achievements and analytics run, so an exception in those steps leaves the
    // recorded outcome already on disk.
    SaveData.PersistSync(playerSession);

    // Achievements update only on completion, only when Steam is enabled, and never in demo
    // builds.
    if (outcome == LevelOutcome.Completed && IsSteamEnabled() && !DemoBuild.IsDemo())
    {
      SteamAchievements.Update(playerSession, worldList, sm);
    }

    
    var levelManager = LevelManager.Get();
    // History, sequence and log handles are all looked up by the level manager's level id, not by
    // session.levelId.
    var history = playerSession.historyByLevel[levelManager.levelId];
    var sequence = WorldList.Get().GetSequenceString(levelManager.levelId);
    var storyLogHandlesForLevel = StoryLogManager.Get().GetLevelLogHandles(sequence);

    // Counts distinct handles the player has ever read that belong to this level. For example, if
    // a level has 5 handles and the player has read 3 of them, across any runs, the result is 3.
    var logsEntriesFoundInLevel = playerSession.logsReadByHandle.Intersect(storyLogHandlesForLevel).Count();
    
    // When SceneFps has no value, because a load is running or no time has passed since the
    // fade-in, NaN is sent. The load time is the last DoSceneLoad duration in seconds.
    gameAnalytics.OnLevelFinish(SceneManager.GetActiveScene().name, WorldList.Get().GetSequenceString(levelManager.levelId), SceneDurationSinceFadeInComplete(), _sceneLoadFinishTime - _sceneLoadStartTime, SceneFps() ?? float.NaN, history.totalStarts, outcome, 
        levelManager.GetDominantControlScheme(), 
        playerSession.settings.playerHealth, session.playerHealth, session.hits,
        session.newShardsCollected.Count, history.shardsCollected.Count, playerSession.TotalShardsCollected(), 
        session.newLogsReadByHandle.Count, logsEntriesFoundInLevel, playerSession.logsReadByHandle.Count, 
        session.teleports, session.shots, session.shotsHit, session.blockPushes);
  }
  
  public void DebugSavePlayerSession()
  {
    SaveData.PersistSync(playerSession);
  }

  // Note: although this method appears to be unused, its invocations are injected by the build pipeline so make sure
  // that the signature does not change without updating the relevant build step!
  public void FinishStartupInit()
  {
    // Finishes what InitFromStartup left out. Before this runs, playerSession is null and
    // telemetry has not started.
    InitTelemetry();
    InitPostTelemetry();
  }

  /// <summary>
  /// Initialize state that needs to ble available the moment the game manager is available, for use cases like
  /// deciding whether to start in the first scene or not.
  /// </summary>
  private void InitCore()
  {
    // Unscaled time, so a Time.timeScale change does not shift the play-duration clocks.
    _gameStartTime = Time.unscaledTime;
    UnityEngine.Debug.Log($"Game manager init started at {DateTimeOffset.UtcNow}");
    DontDestroyOnLoad(gameObject);

    _buildConfig = BuildConfig.Load();

    debug = DebugSettings.Default();
    // Optional file relative to the working directory. PopulateObject only overwrites the fields
    // named in the JSON, and enabled is then always taken from the build config.
    var debugSettingsPath = Path.Join("dev", "debug-settings.json");
    if (File.Exists(debugSettingsPath))
    {
      JsonConvert.PopulateObject(File.ReadAllText(debugSettingsPath), debug);
    }
    debug.enabled = _buildConfig.enableDebug;

    if (_buildConfig.enableMetricsLog)
    {
      MetricsLog.InitSingleton(Path.Join(Application.persistentDataPath, MetricsLogFile));
    }

    // Runs before InitSteam, which may switch the save directory.
    SaveData.EnsureCanonicalPersistentDataPath();

    InitSteam();

    input = GetComponentInChildren<GameInputManager>();
    // The audio singletons must exist before InitPlayerSession applies the saved volumes to them.
    MonoBehaviourPersistentSingleton<MusicManager>.InitWithPrefab(prefabs.musicPlayer);
    MonoBehaviourPersistentSingleton<SfxManager>.InitWithPrefab(prefabs.sfxPlayer);

    _buildOverlay = GetComponentInChildren<BuildOverlay>();
    _buildOverlay.gameObject.SetActive(_buildConfig.enableBuildOverlay);
    _buildOverlay.SetVersion(_buildConfig.version);
    // Blank placeholder until a scene name is known.
    _buildOverlay.SetScene(" ");
  }

  private void InitTelemetry()
  {
    // Without opt-in, neither crash reporting nor analytics starts; the player session still loads
    // afterwards in InitPostTelemetry.
    if (!Telemetry.IsOptedIn())
    {
      UnityEngine.Debug.Log("Skipping telemetry init due to lack of opt-in");
      return;
    }

    if (_buildConfig.enableCrashReporter)
    {
      UnityEngine.Debug.Log("Initializing BugSnag crash handler...");
      var bugsnagConfig = BugsnagSettingsObject.LoadConfiguration();
      // Crash reports carry the build version.
      bugsnagConfig.AppVersion = _buildConfig.version;
      Bugsnag.Start(bugsnagConfig);
    }

    if (_buildConfig.enableAnalytics)
    {
      gameAnalytics.InitService();
    }
  }

  private void InitPostTelemetry()
  {
    InitPlayerSession();

    var debugStatus = debug.enabled ? "enabled" : "disabled";
    UnityEngine.Debug.Log(
        $"Game manager finished init at {DateTimeOffset.UtcNow}, build version {_buildConfig.version}, debug {debugStatus}");
    // The stress test starts only after the player session exists.
    if (_buildConfig.runMode == BuildConfig.RunMode.SceneLoadStressTest)
    {
      UnityEngine.Debug.Log("Starting scene load stress test");
      SceneLoadStressTest.Start();
    }
  }

  private void InitSteam()
  {
    // Needs both a configured app id and an initialized SteamManager.
    if (!IsSteamEnabled())
    {
      UnityEngine.Debug.Log("No Steam app ID, skipping Steamworks init...");
      return;
    }

    UnityEngine.Debug.Log($"Build configured for Steam, Steamworks SDK initialized...");
    // Save data is kept in a directory chosen by the Steam user id.
    SaveData.UseSteamSaveDir(SteamUser.GetSteamID().m_SteamID);
  }

  private void InitPlayerSession()
  {
    UnityEngine.Debug.Log("Reading savedata from " + SaveData.SaveDataPath());
    // Three outcomes: with no data a fresh session is created; data that fails to convert is
    // backed up and then replaced by a fresh session; otherwise the loaded session is used. A
    // fresh session is saved at once.
    var data = SaveData.LoadSync();
    if (data != null)
    {
      playerSession = SaveData.ToPlayerSession(data);
      if (playerSession == null)
      {
        string backupPath = SaveData.CreateBackup();
        UnityEngine.Debug.LogWarning("could not deserialize PlayerSession from saveData, creating backup at " + backupPath);
      }
    }

    if (playerSession == null)
    {
      playerSession = new PlayerSession();
      SaveData.PersistSync(playerSession);
    }

    var watchLevelId = "430c065fb206f40ef9c81859d03d6a60";
    var doneLevelId = "2264535c8839e4d60adb997d2d129e5f";
    // If the second listed level is completed but the first is not, the first is marked completed
    // and saved.
    if (playerSession.LevelCompleted(doneLevelId) && !playerSession.LevelCompleted(watchLevelId))
    {
      playerSession.DebugCompleteLevel(watchLevelId);
      SaveData.PersistSync(playerSession);
    }

    MusicManager.Get().SetMixScale(playerSession.settings.volumeMusic);
    SfxManager.Get().SetMixScale(playerSession.settings.volumeSfx);
    // The saved quality level is applied with expensive changes included.
    QualitySettings.SetQualityLevel(playerSession.settings.qualityLevel, applyExpensiveChanges: true);

    if (Screen.fullScreen)
    {
      // Note: full screen mode can get set to an invalid resolution for some reason. Not sure of the root cause but
      // unconditionally reapplying the current resolution mostly fixes it but causes a second mode switch, so check
      // if that's needed here.
      if (!Screen.resolutions.Any(r => r.width == Screen.width && r.height == Screen.height))
      {
        // Falls back to the last entry of the listed resolutions.
        var proper = Screen.resolutions[^1];
        UnityEngine.Debug.Log($"Previous resolution {Screen.width}x{Screen.height} not available, switching to {proper.width}x{proper.height}");
        Screen.SetResolution(proper.width, proper.height, fullscreen: true);
      }
    }
  }

  void Update()
  {
    // Only PostInitFadeIn has an entry action, the first fade-in coroutine.
    if (_nextState.HasValue)
    {
      _state = _nextState.Value;
      _nextState = null;
      switch (_state)
      {
        case State.PostInitFadeIn:
          StartCoroutine(DoSceneFadeIn());
          break;
      }
    }

    // Entering a post-init state queues Running in that same frame, so Running takes effect on the
    // following Update.
    switch (_state)
    {
      case State.PostInitStartup:
      case State.PostInitFadeIn:
        _nextState = State.Running;
        break;
    }

    // Feeds SceneFps: frames count up while a scene is loaded and reset to 0 while a load is in
    // progress.
    if (_sceneLoadOk)
    {
      _framesSinceFadeInComplete++;
    }
    else
    {
      _framesSinceFadeInComplete = 0;
    }
  }

  public void RequestScene(string sceneName, Color? fadeColor = null, float? fadeDuration = null, float pauseDuration = 0.0f)
  {
    UnityEngine.Debug.Log($"Scene {sceneName} requested");
    // One load at a time: requests during a load, or before the first fade-in has opened the gate,
    // throw.
    if (!_sceneLoadOk)
    {
      throw new Exception($"scene {sceneName} requested while scene is still loading");
    }

    StartCoroutine(DoSceneLoad(sceneName, fadeColor, fadeDuration, pauseDuration));
  }

  private IEnumerator DoSceneFadeIn()
  {
    // Passing false to TryGet is the lookup variant used throughout this class.
    if (MenuManager.TryGet(out var menuManager, false))
    {
      menuManager.OnFadeInStart();
    }

    // The fade-in is yielded first, so the manager callbacks below run only once the screen is
    // fully visible.
    yield return screenFade.StartFadeIn();
    // Marks the start of the SceneFps window. Setting _sceneLoadOk here is what re-enables
    // RequestScene.
    _fadeInCompleteTime = Time.unscaledTime;
    _framesSinceFadeInComplete = 0;
    _sceneLoadOk = true;

    // A scene with a menu manager gets the menu callback and never the level callback; the
    // onFadeInComplete action runs in either case.
    if (menuManager != null)
    {
      menuManager.OnFadeInComplete();
    }
    else if (LevelManager.TryGet(out var levelManager, false))
    {
      levelManager.OnFadeInComplete();
    }

    onFadeInComplete?.Invoke();
  }

  private IEnumerator DoSceneLoad(string sceneName, Color? fadeColor, float? fadeDuration, float pauseDuration = 0f)
  {
    // The gate is closed and input disabled before fading out, so no input or second request lands
    // during the transition.
    _sceneLoadOk = false;
    input.SetInputMode(GameInputManager.InputMode.None);

    yield return screenFade.StartFadeOut(fadeColor, fadeDuration);

    _buildOverlay.SetScene(" ");
    var worldList = WorldList.Get();
    // Music stops when leaving a level or entering one; menu-to-menu changes keep it playing.
    if (LevelManager.TryGet(false) != null || worldList.IsLevelScene(sceneName))
    {
      MusicManager.Get().StopAll();
    }

    UpdateBuildOverlayScene(sceneName);

    UnityEngine.Debug.Log($"Starting load for scene {sceneName}");
    LogMemoryMetrics("sceneExit");
    _sceneLoadStartTime = Time.realtimeSinceStartup;
    yield return StartCoroutine(LoadSceneCoro(sceneName));
    _sceneLoadFinishTime = Time.realtimeSinceStartup;

    var loadTime = _sceneLoadFinishTime - _sceneLoadStartTime;
    // Seconds to whole milliseconds, for example 1.2346 s becomes 1235 ms.
    LogSceneLoadTime((long)Math.Round(loadTime * 1000d));
    
    LogMemoryMetrics("sceneEnter");
    UnityEngine.Debug.Log($"Finished load for scene {sceneName}, load time {loadTime}");

    // Input is set to None again after the load.
    input.SetInputMode(GameInputManager.InputMode.None);
    if (pauseDuration > 0f)
    {
      // pauseDuration is a minimum time counted from the load start. With a 2 s pause and a 0.5 s
      // load, 1.5 s more is waited; a load longer than the pause adds no wait.
      float finishPause = pauseDuration - loadTime;
      if (finishPause > 0f)
      {
        yield return new WaitForSecondsRealtime(finishPause);
      }
    }

    yield return StartCoroutine(DoSceneFadeIn());
  }

  private IEnumerator LoadSceneCoro(string scenePath)
  {
    // Polls once per frame until the async load reports done.
    var load = SceneManager.LoadSceneAsync(scenePath);
    do
    {
      yield return null;
    } while (!load.isDone);
  }

  private static string SceneDisplayName(string sceneName, bool prefix = true)
  {
    var worldList = WorldList.Get();
    if (worldList.GetLevelBySceneName(sceneName, out var level))
    {
      // Only scenes found in the world list get the sequence string and " - " in front; with
      // prefix false, the bare scene name is returned.
      var seq = worldList.GetSequenceString(level.id) + " - ";
      if (!prefix) return sceneName;
      return seq + sceneName;
    }

    return sceneName;
  }
  
  /// <summary>
  /// (Debug helper) Mark a level as unlocked
  /// </summary>
  public void UnlockLevel(string levelId)
  {
    // A duplicate unlock returns without saving again.
    if (playerSession.unlockedLevels.Contains(levelId))
    {
      return;
    }

    playerSession.unlockedLevels.Add(levelId);
    SaveData.PersistSync(playerSession);
  }

  private void UpdateBuildOverlayScene(string sceneName)
  {
    _buildOverlay.SetScene(SceneDisplayName(sceneName));
  }

  public BuildConfig CurrentBuildConfig()
  {
    return _buildConfig;
  }

  private BuildOverlay _buildOverlay;
  private BuildConfig _buildConfig;

  private float SceneDurationSinceFadeInComplete()
  {
    // Before the first fade-in, _fadeInCompleteTime is 0, so this gives unscaled time since the
    // clock start.
    return Time.unscaledTime - _fadeInCompleteTime;
  }

  public float TotalPlayDuration()
  {
    return Time.unscaledTime - _gameStartTime;
  }

  public float? SceneFps()
  {
    if (!_sceneLoadOk)
    {
      return null;
    }

    var elapsed = SceneDurationSinceFadeInComplete();
    if (elapsed <= 0f)
    {
      return null;
    }

    // Average rate since the fade-in, for example 300 frames over 5 s gives 60.
    return _framesSinceFadeInComplete / elapsed;
  }

  /// <summary>
  /// Same computation as TotalPlayDuration.
  /// </summary>
  public float GetGameDuration()
  {
    return Time.unscaledTime - _gameStartTime;
  }

  public int GetLevelsStarted()
  {
    return _levelsStarted;
  }

  public void OpenStorePage()
  {
    Application.OpenURL("steam://store/2073530");
  }

  public void QuitGame()
  {
    // Demo builds show a call-to-action scene instead of quitting. This goes through RequestScene,
    // so it throws while a load is in progress.
    if (DemoBuild.IsDemo())
    {
      RequestScene(SceneDemoQuitCTA);
      return;
    }
    
    Application.Quit();
  }

  public enum LevelOutcome
  {
    /// <summary>
    /// Unknown is the default value of this enum, and FinishLevelSession throws on it.
    /// </summary>
    Unknown,
    Completed,
    Died,
    Restart,
    Quit
  }

  /// <summary>
  /// Value type: copies share the same lists, since only the list references are copied. The caller
  /// fills the counters between StartLevelSession and FinishLevelSession.
  /// </summary>
  public struct LevelSession
  {
    public string levelId;
    public long startTime;
    public List<string> newShardsCollected;
    public List<string> newLogsReadByHandle;
    public int shots;
    public int shotsHit;
    public int teleports;
    public int hits;
    public int blockPushes;
    public int playerHealth;
    public List<string> previousShardsCollected;

    /// <summary>
    /// Shards from earlier runs plus those new in this run, for example 2 previous and 1 new gives
    /// 3.
    /// </summary>
    public int TotalShardsCollected() => newShardsCollected.Count + previousShardsCollected.Count;
  }

  private float _gameStartTime;
  private int _levelsStarted;
  private float _sceneLoadStartTime;
  private float _sceneLoadFinishTime;
  
  private float _fadeInCompleteTime;
  private int _framesSinceFadeInComplete;

  /// <summary>
  /// Calls Get, so it can trigger the lazy init. MetricsLog.MaybeWrite decides whether anything is
  /// written.
  /// </summary>
  private static void LogMemoryMetrics(string context)
  {
    const string type = "memory";
    var data = new MemoryLog
    {
      version = Get()._buildConfig.version,
      sceneName = SceneManager.GetActiveScene().name,
      context = context,
      bytes = Util.GetMemoryUseBytes()
    };

    MetricsLog.MaybeWrite(type, data);
  }

  private static void LogSceneLoadTime(long millis)
  {
    const string type = "sceneLoad";
    var data = new SceneLoadLog
    {
      version = Get()._buildConfig.version,
      sceneName = SceneManager.GetActiveScene().name,
      millis = millis
    };
    
    MetricsLog.MaybeWrite(type, data);
  }

  /// <summary>
  /// Field names become the keys of the metric payload.
  /// </summary>
  [Serializable]
  private struct MemoryLog
  {
    public string version;
    public string sceneName;
    public string context;
    public long bytes;
  }

  [Serializable]
  private struct SceneLoadLog
  {
    public string version;
    public string sceneName;
    public long millis;
  }
}

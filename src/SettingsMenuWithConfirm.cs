/*
 * Runs a settings menu in which the player moves focus over a fixed list of rows, opens one row
 * for editing, steps its value left or right, and then commits or reverts it. The public On...
 * handlers only set flags in a per-frame Input struct. Update reads those flags once, acts
 * according to the current State, and then clears them. State changes are staged in _nextState and
 * applied at the start of the next Update, which also refreshes the row displays and records the
 * index held before editing. Each row's current choice is an index into its option labels, loaded
 * from the player session settings; volume changes are previewed live, and every row is written
 * back only on commit, with the save happening when the menu closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

public class SettingsMenuWithConfirm : MonoBehaviourSingleton<SettingsMenuWithConfirm> {
  public SettingsMenuOptionWithConfirm menuOptionPrefab;
  public Transform itemsContainer;
  /// <summary>
  /// Chooses what CloseMenu does after saving: request the title menu scene, or deactivate this
  /// object.
  /// </summary>
  public CloseBehavior closeBehavior;

  private GameManager _gm;
  /// <summary>
  /// Holds one spawned row per ItemType, in RebuildItems order; focus navigation wraps over this
  /// order and GetItem searches it.
  /// </summary>
  private readonly List<SettingsMenuOptionWithConfirm> _items = new();
  /// <summary>
  /// Maps each row type to its current option index. The index can be out of range for a moment,
  /// until UpdateItemValueDisplay or UpdateEditingDisplay replaces it with the default.
  /// </summary>
  private readonly Dictionary<ItemType, int> _itemOptionIndexes = new();
  private State _state;
  /// <summary>
  /// A null value means no pending change. Staging the state here keeps the entry work (display
  /// refresh, edit snapshot) in one place at the top of Update.
  /// </summary>
  private State? _nextState;
  private ItemType _focusedItem;
  /// <summary>
  /// The focused row's index when editing began; RevertSettingPreview restores it on cancel.
  /// </summary>
  private int _preEditIndex;
  /// <summary>
  /// The scheme the camera rows currently show. Each Normal frame compares it with the live scheme.
  /// </summary>
  private GameInput.Scheme _controlScheme;

  public enum CloseBehavior { TitleMenu, HideSelf }
  public enum ItemType {
    Resolution, GraphicsQuality, MusicVolume, SfxVolume,
    Health,
    CameraInvertX, CameraInvertY, CameraSensitivityX, CameraSensitivityY,
  }
  private enum State { Normal, Editing }
  /// <summary>
  /// Filled between frames by the public handlers and reset to default at the end of every Update,
  /// so an event is acted on in one frame only.
  /// </summary>
  private struct Input {
    public bool submitInput;
    public bool cancelInput;
    public Vector2? navigateInput;
    public ItemType? clickedItem;
    public ItemType? hoveredItem;
    public bool decrementClick;
    public bool incrementClick;
    public bool confirmClick;
  }
  /// <summary>
  /// The chosen index is passed directly to QualitySettings.SetQualityLevel.
  /// </summary>
  private static readonly string[] QualityOptions = { "Good", "Better" };
  // Volume as (Label, 0..1)
  private static readonly (string, float)[] VolumeOptions = new[] {
    ("Mute", .0f),
    ("10", .1f), ("20", .2f), ("30", .3f), ("40", .4f), ("50", .5f),
    ("60", .6f), ("70", .7f), ("80", .8f), ("90", .9f), ("100", 1f),
  };
  /// <summary>
  /// Uses the same 0..1 steps as volume but with different end labels.
  /// </summary>
  private static readonly (string, float)[] CameraSensitivityOptions = new[] {
    ("Min", 0f),
    ("10", .1f), ("20", .2f), ("30", .3f), ("40", .4f), ("50", .5f),
    ("60", .6f), ("70", .7f), ("80", .8f), ("90", .9f),
    ("Max", 1f),
  };
  /// <summary>
  /// Built once at type initialisation: the labels "1" to "5" followed by the translated
  /// "Unlimited", six entries in all. Index i stands for health i+1, and index 5 stands for
  /// unlimited.
  /// </summary>
  private static readonly string[] HealthOptions = ((Func<string[]>)(() => {
    var labels = new List<string>();
    for (var i = 1; i <= 5; i++) labels.Add(i.ToString());
    labels.Add(Lang.T("Unlimited"));
    return labels.ToArray();
  }))();

  /// <summary>
  /// Awake runs before OnEnable on the same object, so _gm is set before OnEnable subscribes to
  /// input.
  /// </summary>
  protected void Awake() {
    _gm = GameManager.Get();
  }

  /// <summary>
  /// Each enable rebuilds the rows from the current settings and drops stale input. It then queues
  /// Normal, so the next Update draws the focus highlight.
  /// </summary>
  void OnEnable() {
    _gm.input.Subscribe(this);
    _controlScheme = _gm.input.GetCurrentScheme();
    RebuildItems();
    ClearInput();
    _nextState = State.Normal;
  }

  void OnDisable() {
    _gm.input.Unsubscribe(this);
  }

  /// <summary>
  /// Each frame first applies any pending state, then handles this frame's input for the current
  /// state, and finally clears the input.
  /// </summary>
  protected void Update() {
    if (_nextState is State nextState) {
      _state = nextState;
      _nextState = null;
      switch (_state) {
        case State.Normal:
          UpdateFocusDisplay();
          break;
        case State.Editing:
          // Taken before any stepping, so a cancel restores the value shown when editing began.
          _preEditIndex = _itemOptionIndexes[_focusedItem];
          // The focused row gets the editing controls and every other row is shown backgrounded.
          foreach (var item in _items) {
            if (item.itemType == _focusedItem) {
              UpdateEditingDisplay();
            } else {
              item.SetBackgroundedDisplay();
            }
          }
          SfxManager.Get().Play("sfxSettingOpen");
          break;
      }
    }

    switch (_state) {
      case State.Normal:
        // Input is handled in priority order: cancel, then submit, then click, then navigation and
        // hover.
        if (_input.cancelInput) {
          CloseMenu();
        } else if (_input.submitInput) {
          _nextState = State.Editing;
        } else if (_input.clickedItem is ItemType clickedItem) {
          _focusedItem = clickedItem;
          _nextState = State.Editing;
        } else {
          if (_input.navigateInput is Vector2 navigateInput) {
            // FindIndex returns -1 only when the focused type is missing from the rows.
            var focusedIndex = _items.FindIndex(item => item.itemType == _focusedItem);
            if (focusedIndex < 0) {
              throw new Exception($"items list does not contain {_focusedItem}");
            }
            // Positive y means up, which moves to the previous item. Both directions wrap, so up
            // on the first item focuses the last one. A zero y (left or right) moves nothing.
            var sign = Math.Sign(navigateInput.y);
            if (sign > 0) {
              SfxManager.Get().Play("sfxUIButtonSelect");
              if (focusedIndex == 0) {
                _focusedItem = _items[_items.Count - 1].itemType;
              } else {
                _focusedItem = _items[focusedIndex - 1].itemType;
              }
            } else if (sign < 0) {
              SfxManager.Get().Play("sfxUIButtonSelect");
              if (focusedIndex == _items.Count - 1) {
                _focusedItem = _items[0].itemType;
              } else {
                _focusedItem = _items[focusedIndex + 1].itemType;
              }
            }
            // Runs for purely horizontal input as well; in that case it only redraws.
            UpdateFocusDisplay();
          }
          // Hover is checked after navigation in the same frame, so hover decides the final focus.
          if (_input.hoveredItem is ItemType hoveredItem) {
            _focusedItem = hoveredItem;
            UpdateFocusDisplay();
          }
          // When the scheme changes, the camera rows are relabelled and their values reloaded from
          // that scheme's settings.
          var scheme = _gm.input.GetCurrentScheme();
          if (scheme != _controlScheme) {
            _controlScheme = scheme;
            UpdateControlItems();
          }
        }
        break;
      case State.Editing:
        if (_input.cancelInput) {
          // Restores both the snapshot index and, for volume rows, the audio mix scale.
          RevertSettingPreview();
          _nextState = State.Normal;
          SfxManager.Get().Play("sfxSettingCancel");
        } else if (_input.submitInput || _input.confirmClick) {
          // Writes to the session settings only; persisting happens in CloseMenu.
          CommitSetting(_focusedItem);
          _nextState = State.Normal;
          SfxManager.Get().Play("sfxSettingCommit");
        } else {
          // Button clicks and horizontal navigation are combined. Decrement is checked first, so
          // if both are set only decrement applies. At index 0, a decrement does nothing and plays
          // no sound.
          var decrement = _input.decrementClick;
          var increment = _input.incrementClick;
          if (_input.navigateInput is Vector2 navigateInput) {
            var dx = navigateInput.x;
            if (dx < 0) {
              decrement = true;
            } else if (dx > 0) {
              increment = true;
            }
          }
          var curIndex = _itemOptionIndexes[_focusedItem];
          if (decrement) {
            if (curIndex > 0) {
              _itemOptionIndexes[_focusedItem]--;
              UpdateEditingDisplay();
              DoSettingPreview();
              SfxManager.Get().Play("sfxUIButtonSelect");
            }
          } else if (increment) {
            // For example, volume has 11 labels, so an increment from index 10 is ignored.
            if (curIndex + 1 < GetOptionLabels(_focusedItem).Length) {
              _itemOptionIndexes[_focusedItem]++;
              UpdateEditingDisplay();
              DoSettingPreview();
              SfxManager.Get().Play("sfxUIButtonSelect");
            }
          }
        }
        break;
    }

    ClearInput();
  }

  private void UpdateFocusDisplay() {
    foreach (var item in _items) {
      if (item.itemType == _focusedItem) {
        item.SetFocusedDisplay();
      } else {
        item.SetIdleDisplay();
      }
    }
  }

  /// <summary>
  /// First replaces an out-of-range index with the default. It then passes true as the first
  /// argument when a higher option exists and as the second when a lower one exists. Example: index
  /// 0 of 11 passes (true, false).
  /// </summary>
  private void UpdateEditingDisplay() {
    var curIndex = _itemOptionIndexes[_focusedItem];
    var options = GetOptionLabels(_focusedItem);
    if (curIndex >= options.Length) {
      curIndex = GetDefaultIndex(_focusedItem);
      _itemOptionIndexes[_focusedItem] = curIndex;
    }
    GetItem(_focusedItem).SetEditingDisplay(curIndex + 1 < options.Length, curIndex - 1 >= 0);
    UpdateItemValueDisplay(_focusedItem);
  }

  /// <summary>
  /// Saves the session synchronously before leaving. If a Player is found, its health is reapplied
  /// from the new settings.
  /// </summary>
  private void CloseMenu() {
    SaveData.PersistSync(_gm.playerSession);
    var player = Player.TryGet();
    if (player != null) {
      player.SetHealthFromSettings();
    }
    SfxManager.Get().Play("sfxUIBack");
    switch (closeBehavior) {
      case CloseBehavior.TitleMenu:
        _gm.RequestScene(GameManager.SceneTitleMenu);
        break;
      case CloseBehavior.HideSelf:
        gameObject.SetActive(false);
        break;
    }
  }

  /// <summary>
  /// Unity's Destroy takes effect at the end of the frame, so old rows may remain in the container
  /// briefly; _items itself is emptied right away. Focus resets to the first row.
  /// </summary>
  private void RebuildItems() {
    foreach (Transform child in itemsContainer) {
      Destroy(child.gameObject);
    }
    _itemOptionIndexes.Clear();
    _items.Clear();
    var items = new[] {
      ItemType.Resolution,
      ItemType.GraphicsQuality,
      ItemType.MusicVolume,
      ItemType.SfxVolume,
      ItemType.Health,
      ItemType.CameraInvertX,
      ItemType.CameraInvertY,
      ItemType.CameraSensitivityX,
      ItemType.CameraSensitivityY,
    };
    foreach (var itemType in items) {
      var label = GetLabel(itemType, _controlScheme);
      var item = Instantiate(menuOptionPrefab, itemsContainer);
      item.Setup(this, itemType, label);
      _items.Add(item);
      // The index must be stored before UpdateItemValueDisplay, which reads it.
      _itemOptionIndexes[itemType] = GetIndexFromSettings(itemType, _controlScheme);
      UpdateItemValueDisplay(itemType);
    }
    _focusedItem = items[0];
  }

  /// <summary>
  /// Only the four camera rows depend on the control scheme, so only they are refreshed.
  /// </summary>
  private void UpdateControlItems() {
    var items = new[] {
      ItemType.CameraInvertX,
      ItemType.CameraInvertY,
      ItemType.CameraSensitivityX,
      ItemType.CameraSensitivityY,
    };
    foreach (var itemType in items) {
      var label = GetLabel(itemType, _controlScheme);
      GetItem(itemType).SetLabel(label);
      _itemOptionIndexes[itemType] = GetIndexFromSettings(itemType, _controlScheme);
      UpdateItemValueDisplay(itemType);
    }
  }

  private Input _input;
  private void ClearInput() {
    _input = default;
  }

  /// <summary>
  /// Does a linear search over the rows and throws if the rows have not been built yet.
  /// </summary>
  private SettingsMenuOptionWithConfirm GetItem(ItemType t) {
    var item = _items.FirstOrDefault(item => item.itemType == t);
    if (item == null) {
      throw new System.Exception($"settings item of type {t} not initialized");
    }
    return item;
  }

  /// <summary>
  /// Only the two volume rows change anything live; the other rows take effect only on commit.
  /// </summary>
  private void DoSettingPreview() {
    var curIndex = _itemOptionIndexes[_focusedItem];
    switch (_focusedItem) {
      case ItemType.MusicVolume:
        MusicManager.Get().SetMixScale(VolumeIndexToScale(curIndex));
        break;
      case ItemType.SfxVolume:
        SfxManager.Get().SetMixScale(VolumeIndexToScale(curIndex));
        break;
    }
  }
  private void RevertSettingPreview() {
    _itemOptionIndexes[_focusedItem] = _preEditIndex;
    switch (_focusedItem) {
      case ItemType.MusicVolume:
        MusicManager.Get().SetMixScale(VolumeIndexToScale(_preEditIndex));
        break;
      case ItemType.SfxVolume:
        SfxManager.Get().SetMixScale(VolumeIndexToScale(_preEditIndex));
        break;
    }
    UpdateItemValueDisplay(_focusedItem);
  }

  /// <summary>
  /// Example: a stored quality level of 5 with two quality labels resets the index to 0, the
  /// default.
  /// </summary>
  private void UpdateItemValueDisplay(ItemType item) {
    var options = GetOptionLabels(item);
    var index = _itemOptionIndexes[item];
    if (index >= options.Length) {
      index = GetDefaultIndex(item);
      _itemOptionIndexes[item] = index;
    }
    GetItem(item).SetValue(options[index]);
  }

  /// <summary>
  /// The resolution labels are rebuilt from Screen.resolutions on every call, and the volume and
  /// sensitivity labels are projected into new arrays on every call.
  /// </summary>
  private static string[] GetOptionLabels(ItemType item) {
    switch (item) {
      case ItemType.Resolution:
        return Screen.resolutions.Select(r => $"{r.width}x{r.height}").ToArray();
      case ItemType.GraphicsQuality:
        return QualityOptions;
      case ItemType.MusicVolume:
      case ItemType.SfxVolume:
        return VolumeOptions.Select(opt => opt.Item1).ToArray();
      case ItemType.Health:
        return HealthOptions;
      case ItemType.CameraInvertX:
      case ItemType.CameraInvertY:
        return new[] { Lang.T("Normal"), Lang.T("Inverted") };
      case ItemType.CameraSensitivityX:
      case ItemType.CameraSensitivityY:
        return CameraSensitivityOptions.Select(opt => opt.Item1).ToArray();
      default:
        throw Util.InvalidEnumValue(item);
    }
  }

  /// <summary>
  /// The defaults are: the last listed resolution, the last volume option ("100"), health "3"
  /// (index 2), not inverted, the sensitivity option chosen for 0.5, and the first quality option.
  /// </summary>
  private static int GetDefaultIndex(ItemType item) {
    switch (item) {
      case ItemType.Resolution:
      case ItemType.MusicVolume:
      case ItemType.SfxVolume:
        return GetOptionLabels(item).Length - 1;
      case ItemType.Health:
        return Array.IndexOf(HealthOptions, 3.ToString());
      case ItemType.CameraInvertX:
      case ItemType.CameraInvertY:
        return 0;
      case ItemType.CameraSensitivityX:
      case ItemType.CameraSensitivityY:
        return CameraSensitivityToIndex(0.5f);
      case ItemType.GraphicsQuality:
        return 0;
      default:
        throw Util.InvalidEnumValue(item);
    }
  }

  private void CommitSetting(ItemType item) {
    var index = _itemOptionIndexes[item];
    switch (item) {
      case ItemType.Resolution:
        // A resolution index past the current list is ignored; the full-screen mode is kept as it
        // is.
        if (index < Screen.resolutions.Length) {
          var res = Screen.resolutions[index];
          Screen.SetResolution(res.width, res.height, Screen.fullScreenMode);
        }
        break;
      case ItemType.GraphicsQuality:
        QualitySettings.SetQualityLevel(index, true);
        _gm.playerSession.settings.qualityLevel = index;
        break;
      case ItemType.MusicVolume:
        _gm.playerSession.settings.volumeMusic = VolumeIndexToScale(index);
        break;
      case ItemType.SfxVolume:
        _gm.playerSession.settings.volumeSfx = VolumeIndexToScale(index);
        break;
      case ItemType.Health:
        // HealthIndexToSetting maps index 5 ("Unlimited") to 6.
        _gm.playerSession.settings.playerHealth = HealthIndexToSetting(index);
        break;
      case ItemType.CameraInvertX:
        // Index 1 means inverted. Each camera row writes only the value for the scheme currently
        // shown.
        switch (_controlScheme) {
          case GameInput.Scheme.MouseKb:
            _gm.playerSession.settings.mouseCameraInvertX = index == 1;
            break;
          case GameInput.Scheme.Gamepad:
            _gm.playerSession.settings.gamepadCameraInvertX = index == 1;
            break;
          default:
            throw Util.InvalidEnumValue(_controlScheme);
        }
        break;
      case ItemType.CameraInvertY:
        switch (_controlScheme) {
          case GameInput.Scheme.MouseKb:
            _gm.playerSession.settings.mouseCameraInvertY = index == 1;
            break;
          case GameInput.Scheme.Gamepad:
            _gm.playerSession.settings.gamepadCameraInvertY = index == 1;
            break;
          default:
            throw Util.InvalidEnumValue(_controlScheme);
        }
        break;
      case ItemType.CameraSensitivityX:
        switch (_controlScheme) {
          case GameInput.Scheme.MouseKb:
            _gm.playerSession.settings.SetPlatformMouseSensitivityX(IndexToCameraSensitvity(index));
            break;
          case GameInput.Scheme.Gamepad:
            _gm.playerSession.settings.gamepadCameraSensitivityX = IndexToCameraSensitvity(index);
            break;
          default:
            throw Util.InvalidEnumValue(_controlScheme);
        }
        break;
      case ItemType.CameraSensitivityY:
        switch (_controlScheme) {
          case GameInput.Scheme.MouseKb:
            _gm.playerSession.settings.SetPlatformMouseSensitivityY(IndexToCameraSensitvity(index));
            break;
          case GameInput.Scheme.Gamepad:
            _gm.playerSession.settings.gamepadCameraSensitivityY = IndexToCameraSensitvity(index);
            break;
          default:
            throw Util.InvalidEnumValue(_controlScheme);
        }
        break;
      default:
        throw Util.InvalidEnumValue(index);
    }
  }

  /// <summary>
  /// These handlers only set flags; the next Update acts on them.
  /// </summary>
  public void OnSubmit() {
    _input.submitInput = true;
  }

  public void OnCancel() {
    _input.cancelInput = true;
  }

  /// <summary>
  /// Stores the whole vector: Normal state uses y and Editing state uses x. The last call within a
  /// frame wins.
  /// </summary>
  public void OnNavigate(InputValue v) {
    _input.navigateInput = v.Get<Vector2>();
  }

  public void OnItemHover(ItemType t) {
    _input.hoveredItem = t;
  }

  public void OnItemClick(ItemType t) {
    _input.clickedItem = t;
  }

  public void OnItemConfirm() {
    _input.confirmClick = true;
  }

  public void OnItemIncrement() {
    _input.incrementClick = true;
  }

  public void OnItemDecrement() {
    _input.decrementClick = true;
  }

  /// <summary>
  /// Treated exactly like cancel.
  /// </summary>
  public void OnScreenBack() {
    _input.cancelInput = true;
  }

  /// <summary>
  /// If the current screen size is not listed, logs an error and falls back to the last listed
  /// resolution.
  /// </summary>
  private static int GetCurrentResolution() {
    var index = Array.FindIndex(Screen.resolutions, r => r.width == Screen.width && r.height == Screen.height);
    if (index < 0) {
      Debug.LogError($"Screen res {Screen.width}x{Screen.height} not listed in Screen.resolutions");
      index = Screen.resolutions.Length - 1;
    }
    return index;
  }

  /// <summary>
  /// Clamps the value to 0..1 before matching it against the option scales.
  /// </summary>
  private static int VolumeScaleToIndex(float v) {
    return Util.GetClosestIndex(
      Mathf.Clamp01(v),
      VolumeOptions.Select(vals => vals.Item2)
    );
  }
  /// <summary>
  /// The caller must pass an index from 0 to 10; there is no range check.
  /// </summary>
  private static float VolumeIndexToScale(int n) {
    return VolumeOptions[n].Item2;
  }
  private static int CameraSensitivityToIndex(float v) {
    return Util.GetClosestIndex(
      Mathf.Clamp01(v),
      CameraSensitivityOptions.Select(vals => vals.Item2)
    );
  }
  private static float IndexToCameraSensitvity(int n) {
    return CameraSensitivityOptions[n].Item2;
  }
  /// <summary>
  /// Examples: 7 gives 5 ("Unlimited"), 4 gives 3, and 0 is not found, so it falls back to the
  /// index of "3", which is 2.
  /// </summary>
  public static int HealthSettingToIndex(int setting) {
    if (setting > 5) {
      return HealthOptions.Length - 1;
    }
    var res = Array.IndexOf(HealthOptions, setting.ToString());
    if (res >= 0) {
      return res;
    }
    return Array.IndexOf(HealthOptions, 3.ToString());
  }
  /// <summary>
  /// Example: index 2 gives 2 + 1 = 3. Index 5 gives 6, which HealthSettingToIndex maps back to
  /// "Unlimited" through its greater-than-5 branch.
  /// </summary>
  public static int HealthIndexToSetting(int index) {
    return 1 + index;
  }

  /// <summary>
  /// Mouse-scheme camera labels carry a leading sprite tag; gamepad labels have none.
  /// </summary>
  private static string GetLabel(ItemType item, GameInput.Scheme controlScheme) {
    switch (item) {
      case ItemType.Resolution:
        return Lang.T("Resolution");
      case ItemType.GraphicsQuality:
        return Lang.T("Graphics quality");
      case ItemType.MusicVolume:
        return Lang.T("Music volume");
      case ItemType.SfxVolume:
        return Lang.T("Sound effects volume");
      case ItemType.Health:
        return Lang.T("Player health");
      case ItemType.CameraInvertX:
        switch (controlScheme) {
          case GameInput.Scheme.MouseKb:
            return Lang.T("<sprite=\"Mouse\" name=\"Mouse\"> Camera X axis");
          case GameInput.Scheme.Gamepad:
            return Lang.T("Camera X axis");
          default:
            throw Util.InvalidEnumValue(controlScheme);
        }
      case ItemType.CameraInvertY:
        switch (controlScheme) {
          case GameInput.Scheme.MouseKb:
            return Lang.T("<sprite=\"Mouse\" name=\"Mouse\"> Camera Y axis");
          case GameInput.Scheme.Gamepad:
            return Lang.T("Camera Y axis");
          default:
            throw Util.InvalidEnumValue(controlScheme);
        }
      case ItemType.CameraSensitivityX:
        switch (controlScheme) {
          case GameInput.Scheme.MouseKb:
            return Lang.T("<sprite=\"Mouse\" name=\"Mouse\"> Camera X sensitivity");
          case GameInput.Scheme.Gamepad:
            return Lang.T("Camera X sensitivity");
          default:
            throw Util.InvalidEnumValue(controlScheme);
        }
      case ItemType.CameraSensitivityY:
        switch (controlScheme) {
          case GameInput.Scheme.MouseKb:
            return Lang.T("<sprite=\"Mouse\" name=\"Mouse\"> Camera Y sensitivity");
          case GameInput.Scheme.Gamepad:
            return Lang.T("Camera Y sensitivity");
          default:
            throw Util.InvalidEnumValue(controlScheme);
        }
      default:
        throw Util.InvalidEnumValue(item);
    }
  }

  /// <summary>
  /// Reads the settings through GameManager.Get() so that it can stay static. The quality level is
  /// returned without a range check; UpdateItemValueDisplay later corrects an out-of-range value.
  /// </summary>
  private static int GetIndexFromSettings(ItemType item, GameInput.Scheme controlScheme) {
    var settings = GameManager.Get().playerSession.settings;
    switch (item) {
      case ItemType.Resolution:
        return GetCurrentResolution();
      case ItemType.GraphicsQuality:
        return settings.qualityLevel;
      case ItemType.MusicVolume:
        return VolumeScaleToIndex(settings.volumeMusic);
      case ItemType.SfxVolume:
        return VolumeScaleToIndex(settings.volumeSfx);
      case ItemType.Health:
        return HealthSettingToIndex(settings.playerHealth);
      case ItemType.CameraInvertX:
        switch (controlScheme) {
          case GameInput.Scheme.MouseKb:
            return settings.mouseCameraInvertX ? 1 : 0;
          case GameInput.Scheme.Gamepad:
            return settings.gamepadCameraInvertX ? 1 : 0;
          default:
            throw Util.InvalidEnumValue(controlScheme);
        }
      case ItemType.CameraInvertY:
        switch (controlScheme) {
          case GameInput.Scheme.MouseKb:
            return settings.mouseCameraInvertY ? 1 : 0;
          case GameInput.Scheme.Gamepad:
            return settings.gamepadCameraInvertY ? 1 : 0;
          default:
            throw Util.InvalidEnumValue(controlScheme);
        }
      case ItemType.CameraSensitivityX:
        switch (controlScheme) {
          case GameInput.Scheme.MouseKb:
            return CameraSensitivityToIndex(settings.GetPlatformMouseSensitivity().x);
          case GameInput.Scheme.Gamepad:
            return CameraSensitivityToIndex(settings.gamepadCameraSensitivityX);
          default:
            throw Util.InvalidEnumValue(controlScheme);
        }
      case ItemType.CameraSensitivityY:
        switch (controlScheme) {
          case GameInput.Scheme.MouseKb:
            return CameraSensitivityToIndex(settings.GetPlatformMouseSensitivity().y);
          case GameInput.Scheme.Gamepad:
            return CameraSensitivityToIndex(settings.gamepadCameraSensitivityY);
          default:
            throw Util.InvalidEnumValue(controlScheme);
        }
      default:
        throw Util.InvalidEnumValue(item);
    }
  }
}

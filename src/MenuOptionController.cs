/*
 * Keeps one focused option among the MenuOption components under this object. Navigation moves the
 * focus with wraparound, Update pushes the focus flag to every option each frame, and submit
 * clicks the focused option. Setting disabled blocks both navigation and submit.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class MenuOptionController : MonoBehaviour {
    GameManager _gm;
    public bool disabled;

    [SerializeField] bool horizontal;

    [HideInInspector] public MenuOption[] options;
    [HideInInspector] public int focusedOptionIndex;


    public void Awake() {
        _gm = GameManager.Get();
        // Options are collected once here; RefreshOptions must be called after the children
        // change.
        options = GetComponentsInChildren<MenuOption>();
    }

    protected void OnEnable() {
        _gm.input.Subscribe(this);
        // Each enable starts the focus on the first option.
        focusedOptionIndex = 0;
    }

    protected void OnDisable() {
        _gm.input.Unsubscribe(this);
    }

    protected void Update() {
        for (int i = 0; i < options.Length; i++) {
            options[i].SetFocus(focusedOptionIndex == i);
        }
    }

    /// <summary>
    /// An option not in the list leaves the focus unchanged.
    /// </summary>
    public void FocusOption(MenuOption option) {
        for (var i = 0; i < options.Length; i++) {
            if (options[i] == option) {
                focusedOptionIndex = i;
                return;
            }
        }
    }

    public void RefreshOptions() {
        options = GetComponentsInChildren<MenuOption>();
    }

    public void OnNavigate(InputValue v) {
        if (disabled) {
            return;
        }

        var input = v.Get<Vector2>();
        // Vertical menus negate y, so pressing up moves to the previous index.
        float delta = horizontal ? input.x : -input.y;

        if (Mathf.Abs(delta) > 0f) {
            focusedOptionIndex += (int) Mathf.Sign(delta);
            // Focus wraps at both ends: with three options, moving down from index 2 reaches 3 and
            // returns to 0.
            if (focusedOptionIndex >= options.Length) {
                focusedOptionIndex = 0;
            }
            if (focusedOptionIndex < 0) {
                focusedOptionIndex = options.Length - 1;
            }
            SfxManager.Get().Play("sfxUIButtonSelect");
        }
    }

    public void OnSubmit() {
        if (disabled) {
            return;
        }

        options[focusedOptionIndex].TriggerClick();
    }
}

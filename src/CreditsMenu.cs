/*
 * Runs the credits scene as a small state machine. Fade-in completion starts the logo feedback,
 * and that feedback's completion starts the music and the roll. The roll's completion begins a
 * five-second post-credits pause, after which the end screen is requested. Callbacks and input
 * only set a pending state; Update applies it on the next frame, resets the timer and runs that
 * state's entry action once.
 */
using MoreMountains.Feedbacks;
using UnityEngine;

public class CreditsMenu : MenuManager {
    public MMF_Player creditsFeedback;
    public AudioClip creditsMusic;

    public CreditsRoll creditsRoll;

    State _state;
    State? _nextState;
    float _stateTimer;

    /// <summary>
    /// Write-only trigger: assigning true plays the credits music solo, and reading it always gives
    /// false.
    /// </summary>
    public bool musicTrigger {
        get => false;
        set {
            if (value) {
                MusicManager.Get().PlaySolo(creditsMusic);
            }
        }
    }


    public void OnFeedbackComplete() {
        _nextState = State.CreditsRolling;
    }

    protected void OnEnable() {
        GameManager.Get().input.Subscribe(this);
    }

    protected void OnDisable() {
        GameManager.Get().input.Unsubscribe(this);
    }

    void Update() {
        // The pending state is applied here, so several requests in one frame collapse to the last
        // one written.
        if (_nextState is {} state) {
            _state = state;
            _nextState = null;
            _stateTimer = 0f;
            switch (_state) {
                case State.Logo:
                    creditsFeedback.PlayFeedbacks();
                    break;
                case State.CreditsRolling:
                    MusicManager.Get().PlaySolo(creditsMusic);
                    creditsRoll.StartRolling();
                    break;
                case State.Done:
                    GameManager.Get().RequestScene(GameManager.SceneEndScreen);
                    break;
            }
        }

        // The timer counts from entering PostCredits, so the end screen follows about five seconds
        // later unless input skips ahead.
        if (_state == State.PostCredits && _stateTimer > 5f) {
            _nextState = State.Done;
        }

        _stateTimer += Time.deltaTime;
    }

    public override void OnFadeInComplete() {
        base.OnFadeInComplete();
        _nextState = State.Logo;
    }

    public void OnSubmit() {
        // Skipping is only allowed once the roll has started, so input during fade-in or the logo
        // is ignored.
        if (_state == State.CreditsRolling || _state == State.PostCredits) {
            _nextState = State.Done;
        }
    }

    public void OnClick() {
        if (_state == State.CreditsRolling || _state == State.PostCredits) {
            _nextState = State.Done;
        }
    }

    public void OnCreditsDone() {
        _nextState = State.PostCredits;
    }

    enum State {
        FadingIn,
        Logo,
        CreditsRolling,
        PostCredits,
        Done,
    }
}

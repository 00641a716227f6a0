/// <summary>
/// Runs the credits screen: the roll starts once the fade-in completes, and the player leaves for
/// the title menu through submit or cancel. Otherwise the screen leaves on its own LingerTime
/// seconds after the roll reports that it has finished.
/// </summary>
public class TitleCreditsMenu : MenuManager {
    [UnityEngine.SerializeField] private CreditsRoll creditsRoll;

    private const float LingerTime = 5;

    private void OnEnable() {
        GameManager.Get().input.Subscribe(this);
    }

    private void OnDisable() {
        GameManager.Get().input.Unsubscribe(this);
    }

    public override void OnFadeInComplete() {
        base.OnFadeInComplete();
        creditsRoll.StartRolling();
    }

    // UI events

    public void OnSubmit() {
        SfxManager.Get().Play("sfxUIBack");
        Exit();
    }

    // Input events

    public void OnCancel() {
        SfxManager.Get().Play("sfxUIBack");
        Exit();
    }

    // Invoked by CreditsRoll when it's done.
    public void OnCreditsDone() {
        // Invoke counts in scaled game time, so the exit happens 5 seconds after the roll ends.
        Invoke(nameof(Exit), LingerTime);
    }

    private void Exit() {
        GameManager.Get().RequestScene(GameManager.SceneTitleMenu);
    }
}

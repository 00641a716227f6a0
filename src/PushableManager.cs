/// <summary>
/// Each frame, clears the four HUD direction prompts, then shows keyboard tooltips only for the
/// first grabbed Pushable in the list.
/// </summary>
public class PushableManager : SceneComponentList<PushableManager, Pushable> {

  public void Update() {
    var hud = GameplayHUD.Get();
    hud.dirPrompt1.SetTarget(null);
    hud.dirPrompt2.SetTarget(null);
    hud.dirPrompt3.SetTarget(null);
    hud.dirPrompt4.SetTarget(null);

    foreach (var pushable in Items()) {
      if (pushable.isGrabbed) {
        pushable.indicators.ShowKeyboardTooltips();
        return;
      }
    }
  }
}

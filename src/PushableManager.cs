public class PushableManager : SceneComponentList<PushableManager, Pushable> {

  public void Update() {
    var prompt = MonoBehaviourSingleton<GameplayHUD>.Get();
    prompt.dirPrompt1.SetTarget(null);
    prompt.dirPrompt2.SetTarget(null);
    prompt.dirPrompt3.SetTarget(null);
    prompt.dirPrompt4.SetTarget(null);

    // Prompts are cleared every frame and only the first grabbed pushable shows its keyboard
    // tooltips.
    foreach (var pushable in Items()) {
      if (pushable.isGrabbed) {
        pushable.indicators.ShowKeyboardTooltips();
        return;
      }
    }
  }
}

using UnityEngine;

// Conditionally activate if we're in demo mode.
// If component is attached to a MenuOption, also refresh the parent menu options.
public class ShowInDemoMode : MonoBehaviour
{
  public void Awake()
  {
    // Outside demo builds the object is deactivated, but the menu refresh below still runs.
    if (!DemoBuild.IsDemo())
    {
      gameObject.SetActive(false);
    }
    // Refreshing lets the parent controller pick up this option's new active state.
    if (TryGetComponent(out MenuOption _))
    {
      GetComponentInParent<MenuOptionController>().RefreshOptions();
    }
  }

  // triggerable by menu options
  public void OpenStorePage()
  {
    GameManager.Get().OpenStorePage();
  }
}

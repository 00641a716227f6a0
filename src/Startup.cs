/*
 * Initialises GameManager in Awake. Start then goes straight to the title menu if the opt-in
 * prompt has been shown before, and to the privacy menu otherwise.
 */
using UnityEngine;

public class Startup : MonoBehaviour
{
    private void Awake()
    {
        GameManager.InitFromStartup(false);
    }

    private void Start()
    {
        if (Telemetry.WasOptInPromptDisplayed())
        {
            GameManager.Get().FinishStartupInit();
            GameManager.Get().RequestScene(GameManager.SceneTitleMenu);
        }
        else
        {
            GameManager.Get().RequestScene(GameManager.ScenePrivacyMenu);
        }
    }
}

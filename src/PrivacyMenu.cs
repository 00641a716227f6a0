/*
 * Shows the privacy link and records the player's telemetry opt-in choice. Either choice then
 * finishes startup and moves on to the title menu, in the same order Startup uses.
 */
using TMPro;
using UnityEngine;

public class PrivacyMenu : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI linkText;
    const string PrivacyURL = "https://studio.example/privacy";

    void Awake()
    {
        linkText.text = PrivacyURL;
    }

    public void OptIn()
    {
        Telemetry.SetOptInPref(true);
        NextScreen();
    }

    public void OptOut()
    {
        Telemetry.SetOptInPref(false);
        NextScreen();
    }

    public void OnLinkClick()
    {
        Application.OpenURL(PrivacyURL);
    }

    private void NextScreen()
    {
        GameManager.Get().FinishStartupInit();
        GameManager.Get().RequestScene(GameManager.SceneTitleMenu);
    }
}

/*
 * Title screen that shows the build version. Play starts the first level of the first world until
 * that level has been completed, and goes to level select after that. The other handlers request
 * the settings or credits scene, quit the game, or open external links.
 */
using TMPro;
using UnityEngine;

public class TitleMenu : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI versionText;

    public void Awake()
    {
        versionText.text = GameManager.Get().CurrentBuildConfig().version;
    }

    public void OnPlay()
    {
        // The first level of the first world in WorldList order.
        var level = WorldList.Get().worlds[0].levels[0];

        if (!GameManager.Get().playerSession.LevelCompleted(level.id))
        {
            GameManager.Get().RequestScene(level.sceneRef.GetSceneName());
        }
        else
        {
            GameManager.Get().RequestScene(GameManager.SceneLevelSelect);
        }
    }

    public void ShowSettings()
    {
        GameManager.Get().RequestScene(GameManager.SceneSettingsMenu);
    }

    public void OnCreditsClick()
    {
        GameManager.Get().RequestScene(GameManager.SceneTitleCredits);
    }

    public void QuitGame()
    {
        GameManager.Get().QuitGame();
    }

    public void OpenTwitter()
    {
        Application.OpenURL("https://studio.example/game/twitter");
    }

    public void OpenDiscord()
    {
        Application.OpenURL("https://studio.example/game/discord");
    }

    public void OpenWebsite()
    {
        Application.OpenURL("https://studio.example/game/web");
    }
}

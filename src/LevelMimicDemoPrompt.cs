/*
 * In demo builds, once the level reaches Gameplay, this switches LevelManager to DemoCTA and shows
 * the call-to-action with store and title buttons; other builds disable the object in Awake.
 */
using UnityEngine;

public class LevelMimicDemoPrompt : MonoBehaviour
{
    public GameObject callToAction;

    public void Awake()
    {
        if (!DemoBuild.IsDemo())
        {
            gameObject.SetActive(false);
            return;
        }
    }

    public void Update()
    {
        if (LevelManager.Get().state == LevelManager.State.Gameplay)
        {
            LevelManager.Get().ShowDemoCTA();
            callToAction.SetActive(true);
        }
    }

    public void OpenStorePage()
    {
        GameManager.Get().OpenStorePage();
    }

    public void ReturnToTitle()
    {
        GameManager.Get().RequestScene(GameManager.SceneTitleMenu);
    }
}

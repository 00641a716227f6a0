/*
 * Menu scene controller that resets time scale, plays optional menu music when fading in, and
 * switches input to menu mode once fade-in completes.
 */
using UnityEngine;

public class MenuManager : MonoBehaviourSingleton<MenuManager>
{
    public AudioClip bgMusic;

    public bool skipGameManagerBootstrap;

    protected virtual void Awake()
    {
        Time.timeScale = 1f;
    }

    public virtual void OnFadeInStart()
    {
        // With no clip assigned, whatever music is already playing is left untouched.
        if (bgMusic != null)
        {
            MusicManager.Get().PlaySolo(bgMusic);
        }
    }

    public virtual void OnFadeInComplete()
    {
        GameManager.Get().input.SetInputMode(GameInputManager.InputMode.Menu);
    }
}

/*
 * Confirmation overlay for quitting. While enabled it takes input, and both cancel and Back play a
 * back sound and close it.
 */
using UnityEngine;

public class QuitConfirmMenu : MonoBehaviour
{
    public void OnEnable()
    {
        GameManager.Get().input.Subscribe(this);
    }

    private void OnDisable()
    {
        GameManager.Get().input.Unsubscribe(this);
    }
    
    public void OnCancel()
    {
        Back();
    }

    public void Back()
    {
        SfxManager.Get().Play("sfxUIBack", 0f);
        gameObject.SetActive(false);
    }

    public void QuitGame()
    {
        GameManager.Get().QuitGame();
    }
}

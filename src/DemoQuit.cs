/*
 * Button handlers that open the store page or quit the application.
 */
using UnityEngine;

public class DemoQuit : MonoBehaviour
{
    public void OpenStorePage()
    {
        GameManager.Get().OpenStorePage();
    }

    public void Quit()
    {
        Application.Quit();
    }
}

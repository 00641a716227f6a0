/*
 * Shows the gamepad or keyboard controls table for the current input scheme, and rechecks it every
 * frame so a device switch swaps the table while the overlay is open. Enabling subscribes it to
 * game input and disabling unsubscribes it; the OK button, submit and cancel all play the back
 * sound and disable it.
 */
using UnityEngine;

public class ControlsOverlay : MonoBehaviour
{
    public GameObject gamepadTable;
    public GameObject keyboardTable;

    public void OnEnable()
    {
        GameManager.Get().input.Subscribe(this);
        UpdateTable();
    }

    void OnDisable()
    {
        GameManager.Get().input.Unsubscribe(this);
    }

    void Update()
    {
        UpdateTable();
    }

    public void OnOkButton()
    {
        Deactivate();
    }

    public void OnSubmit()
    {
        Deactivate();
    }

    public void OnCancel()
    {
        Deactivate();
    }

    private void Deactivate()
    {
        SfxManager.Get().Play("sfxUIBack");
        gameObject.SetActive(false);
    }

    private void UpdateTable()
    {
        // Any other scheme leaves both tables as they are.
        switch (GameManager.Get().input.GetCurrentScheme())
        {
            case GameInput.Scheme.Gamepad:
                gamepadTable.SetActive(true);
                keyboardTable.SetActive(false);
                break;
            case GameInput.Scheme.MouseKb:
                gamepadTable.SetActive(false);
                keyboardTable.SetActive(true);
                break;
        }
    }
}

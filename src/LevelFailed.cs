/*
 * Opens the level-failed menu over a blurred screen, offering a retry with more health only when
 * the session's health setting is 5 or lower and resizing the menu box to fit that extra button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LevelFailed : MonoBehaviour
{
    public MenuOptionController menu;
    public Image menuContainer;
    public Button retryWithHealthButton;
    public TextMeshProUGUI retryWithHealthText;
    
    public void Activate()
    {
        gameObject.SetActive(true);
        GameplayHUD.Get().HideUI(true);
        var settings = GameManager.Get().playerSession.settings;
        // At 5 the button offers unlimited health and below 5 one extra point; above 5 it is
        // hidden and the box height drops from 410 to 320.
        if (settings.playerHealth <= 5)
        {
            retryWithHealthButton.gameObject.SetActive(true);
            menuContainer.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 410);
            if (settings.playerHealth == 5)
            {
                retryWithHealthText.text = Lang.T("Retry with unlimited health");
            }
            else
            {
                retryWithHealthText.text = Lang.T("Retry with +1 health");
            }
        }
        else
        {
            retryWithHealthButton.gameObject.SetActive(false);
            menuContainer.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 320);
        }
        
        menu.RefreshOptions();

        var blur = GameUI.Get().GetScreenBlur();
        // Blur strength and duration are set before Blur() so this call uses them.
        blur.blurAmount = 4;
        blur.blurDuration = 0.5f;
        blur.Blur();
    }

    public void Deactivate()
    {
        GameUI.Get().GetScreenBlur().Unblur();
        gameObject.SetActive(false);
    }
}

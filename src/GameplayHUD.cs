/*
 * Runs the gameplay overlay. Each frame it places the player-info panel by the player's side of
 * the world and hides the split-screen divider in single-view camera modes. HideUI and ShowUI fade
 * every child CanvasRenderer through alpha rather than disabling objects. Tutorial prompts go to
 * one of two widgets, one per world half; each request returns a token that is kept and later
 * handed back to clear exactly that request, and the last text and half are remembered so that
 * repeated requests are ignored.
 */
using UnityEngine;

public class GameplayHUD : MonoBehaviourSingleton<GameplayHUD>
{
    public PlayerInfo playerInfo;
    public bool syncPlayerInfoPos;

    public TutorialTextWidget tutorialTextA;
    public TutorialTextWidget tutorialTextB;
    public PickupIndicator pickupIndicator;
    public PromptIcon interactPrompt;

    public GameObject divider;
    public PromptIcon dirPrompt1;
    public PromptIcon dirPrompt2;
    public PromptIcon dirPrompt3;
    public PromptIcon dirPrompt4;

    RectTransform _overlayRect;

    long? _tutorialClearTokenA;
    long? _tutorialClearTokenB;
    string _tutorialActiveText;
    WorldHalf? _tutorialActiveWorldHalf;

    private void Awake()
    {
        _overlayRect = GetComponent<RectTransform>();
    }

    private void Update()
    {
        var player = Player.TryGet(false);
        if (player != null && syncPlayerInfoPos)
        {
            // A player at negative x puts the panel at the left edge; otherwise it goes at half
            // the overlay width.
            float infoRectX = player.transform.position.x < 0 ? 0 : _overlayRect.rect.width / 2;
            playerInfo.SetRectPos(infoRectX);
        }

        // Only the single-view modes are handled here, so in other modes the divider keeps
        // whatever state it already has.
        switch (GameManager.Get().debug.cameraViewportMode)
        {
            case CameraController.ViewportMode.SingleSquare:
            case CameraController.ViewportMode.SingleFullScreen:
                divider.SetActive(false);
                break;
        }
    }

    public void HideUI(bool keepDivider)
    {
        var uiElements = GetComponentsInChildren<CanvasRenderer>();
        foreach (var elem in uiElements)
        {
            // With keepDivider set, only objects named exactly "Divider" keep their alpha.
            if (!keepDivider || elem.name != "Divider")
            {
                elem.SetAlpha(0);
            }
        }
    }

    public void ShowUI()
    {
        var uiElements = GetComponentsInChildren<CanvasRenderer>();
        foreach (var elem in uiElements)
        {
            elem.SetAlpha(1);
        }
    }

    public void RequestTutorialText(string inputText, WorldHalf worldHalf)
    {
        RequestTutorialText(new InputTextData { @default = inputText }, worldHalf);
    }

    public void RequestTutorialText(InputTextData textData, WorldHalf worldHalf)
    {
        var gm = GameManager.Get();
        if (gm.debug.enabled && gm.debug.noTutorials)
        {
            return;
        }

        if (!Player.TryGet(out var player))
        {
            return;
        }

        if (player.state != Player.State.Active)
        {
            return;
        }

        // The text is resolved for the current scheme and gamepad, so the same data under another
        // device counts as a new request.
        var tmpText = textData.ToTMPString(GameManager.Get().input.GetCurrentScheme(), GameManager.Get().input.GetGamepadType());

        if (_tutorialActiveText == tmpText && _tutorialActiveWorldHalf == worldHalf)
        {
            return;
        }

        _tutorialActiveText = tmpText;
        _tutorialActiveWorldHalf = worldHalf;

        // Left goes to widget A and any other half goes to B; the other widget is cleared so only
        // one prompt shows.
        if (_tutorialActiveWorldHalf == WorldHalf.Left)
        {
            _tutorialClearTokenA = tutorialTextA.RequestText(_tutorialActiveText);

            ClearTutorialWidgetB();
        }
        else
        {
            _tutorialClearTokenB = tutorialTextB.RequestText(_tutorialActiveText);

            ClearTutorialWidgetA();
        }
    }

    public void ClearTutorialText()
    {
        ClearTutorialWidgetA();
        ClearTutorialWidgetB();

        // Resetting the remembered text lets the same prompt be requested again.
        _tutorialActiveText = null;
        _tutorialActiveWorldHalf = null;
    }

    public void ShowPickup(PickupUIType pickup, Color color)
    {
        pickupIndicator.ShowPickup(pickup, color);
    }

    void ClearTutorialWidgetA()
    {
        if (_tutorialClearTokenA == null)
        {
            return;
        }

        tutorialTextA.RequestClear(_tutorialClearTokenA.Value);
        _tutorialClearTokenA = null;
    }

    void ClearTutorialWidgetB()
    {
        if (_tutorialClearTokenB == null)
        {
            return;
        }

        tutorialTextB.RequestClear(_tutorialClearTokenB.Value);
        _tutorialClearTokenB = null;
    }
}

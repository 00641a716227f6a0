/*
 * Fills the end screen once, in Awake, with the session's level, shard, teleport and playtime
 * counts beside the world list's totals. It also picks a background and closing message by how
 * many shards were collected. Submit or click while the menu is enabled returns to the title menu.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EndMenu : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI standardLevelsComplete;
    [SerializeField] TextMeshProUGUI standardLevelsTotal;

    [SerializeField] TextMeshProUGUI bonusLevelsComplete;
    [SerializeField] TextMeshProUGUI bonusLevelsTotal;

    [SerializeField] TextMeshProUGUI shardsCollected;
    [SerializeField] TextMeshProUGUI shardsTotal;

    [SerializeField] TextMeshProUGUI teleportCount;
    [SerializeField] TextMeshProUGUI playtimeTotal;

    [SerializeField] Image bg;
    [SerializeField] TextMeshProUGUI message;
    [SerializeField] Sprite bgSpriteA, bgSpriteB, bgSpriteC;

    void Awake()
    {
        var session = GameManager.Get().playerSession;

        var shardCount = session.TotalShardsCollected();
        var shardTotal = WorldList.Get().TotalShards();

        standardLevelsComplete.text = $"{session.StandardLevelsCompleted()}";
        standardLevelsTotal.text = $"/{WorldList.Get().TotalStandardLevels()}";

        bonusLevelsComplete.text = $"{session.BonusLevelsCompleted()}";
        bonusLevelsTotal.text = $"/{WorldList.Get().TotalBonusLevels()}";


        shardsCollected.text = $"{shardCount}";
        shardsTotal.text = $"/{shardTotal}";


        teleportCount.text = $"{session.TotalTeleports()}";
        playtimeTotal.text = session.TotalPlaytime().FormatDurationHHMMSS();

        // There are three tiers: all shards, at least half, or fewer. Doubling the count avoids
        // integer division: with 30 shards, 15 collected gives 30 >= 30 and the middle tier, while
        // 14 gives 28 and the lowest. With a total of zero, zero collected counts as all.
        if (shardCount == shardTotal)
        {
            bg.sprite = bgSpriteC;
            message.text = Lang.T("Amazing job! With your help, Blit just might make it home. But first...lunch!\nThanks for playing!");
        }
        else if (2 * shardCount >= shardTotal)
        {
            bg.sprite = bgSpriteB;
            message.text = Lang.T("Great job! With your help, Blit just might make it home.\nThanks for playing!");
        }
        else
        {
            bg.sprite = bgSpriteA;
            message.text = Lang.T("Nice job! With your help, Blit just might make it home.\nThanks for playing!");
        }
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps the menu registered for input only
    /// while it is enabled.
    /// </summary>
    void OnEnable()
    {
        GameManager.Get().input.Subscribe(this);
    }

    void OnDisable()
    {
        GameManager.Get().input.Unsubscribe(this);
    }

    public void OnSubmit()
    {
        Continue();
    }

    public void OnClick()
    {
        Continue();
    }

    void Continue()
    {
        GameManager.Get().RequestScene(GameManager.SceneTitleMenu);
    }
}

/*
 * Shows the world's shard count as "collected/total" with an icon in the world colour, and hides
 * itself when the world has no shards. It also plays the failed-unlock feedback when asked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelShardTotal : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private Image shardIcon;
    [SerializeField] private MoreMountains.Feedbacks.MMF_Player failedUnlockFeedback;

    public void Setup(int total, int collected, Color color)
    {
        if (total == 0)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        text.text = $"{collected}/{total}";
        shardIcon.color = color;
    }

    public void DoFailedUnlockEffects()
    {
        failedUnlockFeedback.PlayFeedbacks();
    }
}

/*
 * Shows the end-of-area screen. Activate enables it, blurs the screen behind it, hides the
 * gameplay HUD but keeps its divider, fills in the labels, then plays a feedback sequence whose
 * count-up animations are aimed at the passed values. Deactivate removes the blur and hides the
 * object again.
 */
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;

public class AreaComplete : MonoBehaviour
{
	public ShardDisplay shards;

	public TextMeshProUGUI completionText;
	public TextMeshProUGUI nextWorldButtonText;
	public TextMeshProUGUI regularCompletedText;
	public TextMeshProUGUI regularTotalText;
	public TextMeshProUGUI unlockableCompletedText;
	public TextMeshProUGUI unlockableTotalText;
	public TextMeshProUGUI shardsCollectedText;
	public TextMeshProUGUI shardsTotalText;
	public TextMeshProUGUI playtimeValueText;

	public MMF_Player displayFeedback;

	public void Activate(int worldNumber, int shardsCollected, int totalShards, int regularTotal, int unlockableComplete, int unlockableTotal, int worldShardsCollected, int worldShardsTotal, long totalPlaytime)
	{
		gameObject.SetActive(true);

		GameUI.Get().GetScreenBlur().Blur();
		GameplayHUD.Get().HideUI(true);

		// With no shards in total, the shard display is hidden rather than drawn empty.
		if (totalShards == 0)
		{
			shards.gameObject.SetActive(false);
		}
		else
		{
			shards.gameObject.SetActive(true);
			shards.SetShards(totalShards, shardsCollected, WorldColors.GetWorldColor(-1));
		}

		completionText.text = $"Area {worldNumber} Completed";
		// For worldNumber 2 the button reads "Continue to Area 3".
		nextWorldButtonText.text = $"Continue to Area {worldNumber + 1}";
		regularTotalText.text = $"/{regularTotal}";
		unlockableTotalText.text = $"/{unlockableTotal}";
		shardsTotalText.text = $"/{worldShardsTotal}";
		playtimeValueText.text = Util.FormatDurationHHMMSS(totalPlaytime);

		// The first three count-to feedbacks get their targets in the order the player lists them,
		// so the player must hold at least three.
		var counters = displayFeedback.GetFeedbacksOfType<MMF_TMPCountTo>();
		counters[0].CountTo = regularTotal;
		counters[1].CountTo = unlockableComplete;
		counters[2].CountTo = worldShardsCollected;

		displayFeedback.PlayFeedbacks();
	}

	public void Deactivate()
	{
		GameUI.Get().GetScreenBlur().Unblur();
		gameObject.SetActive(false);
	}
}

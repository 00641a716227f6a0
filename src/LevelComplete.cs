/*
 * Shows the level-complete panel over a blurred screen with the gameplay HUD hidden; Deactivate
 * removes the blur and hides the panel.
 */
using UnityEngine;

public class LevelComplete : MonoBehaviour
{
    public ShardDisplay shards;
    
    public void Activate(int shardsCollected, int totalShards)
    {
        gameObject.SetActive(true);
        GameUI.Get().GetScreenBlur().Blur();
        GameplayHUD.Get().HideUI(true);

        // A level with no shards hides the shard display rather than showing 0 of 0.
        if (totalShards == 0)
        {
            shards.gameObject.SetActive(false);
        }
        else
        {
            shards.gameObject.SetActive(true);
            shards.SetShards(totalShards, shardsCollected, WorldColors.GetWorldColor(-1));
        }
    }

    public void Deactivate()
    {
        GameUI.Get().GetScreenBlur().Unblur();
        gameObject.SetActive(false);
    }
}

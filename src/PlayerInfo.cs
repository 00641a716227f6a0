/*
 * Drives the HUD panel that shows shard progress and held keys. SetShards shows or hides the shard
 * display, then places the key row just right of it. Update copies the player's keys into the
 * fixed key slots every frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PlayerInfo : MonoBehaviour
{
    public ShardDisplay shards;
    public RectTransform keyInfo;
    public Image[] keySlots;
    public Sprite keySpriteYellow;
    public Sprite keySpriteRed;
    public Sprite keySpriteGreen;
    public Sprite keySpriteBlue;

    private RectTransform _rect;

    private void Awake()
    {
        _rect = GetComponent<RectTransform>();

        // @NOTE Hides the player info panel when I enable the debug toggle
        if (GameManager.Get().debug.hidePlayerInfo) gameObject.SetActive(false);
    }

    public void SetRectPos(float xPos)
    {
        var pos = _rect.anchoredPosition;
        pos.x = xPos;
        _rect.anchoredPosition = pos;
    }

    public void SetShards(int allShards, int collectedShards)
    {
        // With no shards the display is hidden, but the key row is still positioned below.
        if (allShards <= 0)
        {
            shards.gameObject.SetActive(false);
        }
        else
        {
            shards.gameObject.SetActive(true);
            shards.SetShards(allShards, collectedShards, WorldColors.GetWorldColor(-1));
        }

        // NOTE: this positions the keys UI to be just to the right of the shards Ui
        var layout = shards.GetComponent<HorizontalLayoutGroup>();
        // Width is in 1920-wide reference pixels and is scaled to the screen. For example, 3
        // shards of size 40 with spacing 10 and padding 5 and 5 give 120 + 20 + 10 = 150; on a
        // 960-pixel-wide screen that is 75, so the keys sit 85 to the right.
        var shardsWidth = (allShards * shards.sizeOverride) + ((allShards - 1) * layout.spacing) + layout.padding.left + layout.padding.right; 
        shardsWidth = shardsWidth * (Screen.width / 1920f);
        keyInfo.transform.position = shards.transform.position + new Vector3(shardsWidth + 10f, 0f, 0f);
    }

    private void Update()
    {
        var player = Player.TryGet();
        // With no player this returns and leaves the slots as they were.
        if (player == null) return;

        // Sync Key UI
        var myKeys = player.GetKeys();
        keyInfo.gameObject.SetActive(myKeys.Count > 0);
        for (int i = 0; i < keySlots.Length; i++)
        {
            // Slots past the key count are hidden, and keys past the slot count are not shown.
            if (i >= myKeys.Count)
            {
                keySlots[i].gameObject.SetActive(false);
            }
            else
            {
                keySlots[i].gameObject.SetActive(true);
                keySlots[i].sprite = myKeys[i] switch
                {
                    KeyColor.Yellow => keySpriteYellow,
                    KeyColor.Red => keySpriteRed,
                    KeyColor.Green => keySpriteGreen,
                    KeyColor.Blue => keySpriteBlue,
                    _ => throw Util.InvalidEnumValue(myKeys[i])
                };
            }
        }
    }
}

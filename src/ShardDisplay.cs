/*
 * Rebuilds the shard icon row from scratch on each SetShards call. The first `collected` slots use
 * the collected prefab tinted with the caller's color, and the remaining slots use the uncollected
 * prefab in shardEmptyColor.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShardDisplay : MonoBehaviour
{
  public int sizeOverride;
  public Color shardEmptyColor;
  public GameObject collectedPrefab;
  public GameObject uncollectedPrefab;

  private readonly List<Image> _uncollected = new List<Image>();
  private readonly List<Image> _collected = new List<Image>();

  public void SetShards(int total, int collected, Color color)
  {
    foreach (Transform t in transform)
    {
      // Unity's Destroy removes objects at the end of the frame, so the old icons still exist
      // while the new ones are instantiated.
      Destroy(t.gameObject);
    }
    _uncollected.Clear();
    _collected.Clear();

    for (int i = 0; i < total; i++)
    {
      // With total 5 and collected 2, indices 0–1 are collected and 2–4 are empty. A collected
      // count above total fills every slot.
      bool isCollected = i < collected;
      Image image;
      if (isCollected)
      {
        image = Instantiate(collectedPrefab, transform).GetComponent<Image>();
        image.color = color;
        _collected.Add(image);
      }
      else
      {
        image = Instantiate(uncollectedPrefab, transform).GetComponent<Image>();
        image.color = shardEmptyColor;
        _uncollected.Add(image);
      }

      // Zero or a negative value keeps the prefab's own size.
      if (sizeOverride > 0)
      {
        image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sizeOverride);
        image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sizeOverride);
      }
    }
  }
}

/*
 * Sets one texture, picked by the parent terrain block's seed, on each child mesh renderer's
 * matching material, so all renderers of a block share it and the block keeps it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CrumblingWallTexturePicker : MonoBehaviour
{
    public Texture2D[] textures;
    public Material targetMaterial;

    protected void Start()
    {
        MeshRenderer[] mrs = GetComponentsInChildren<MeshRenderer>();
        int randomVal = RandomSeq.Next(GetComponentInParent<TerrainBlock>().randomSeed);

        foreach (MeshRenderer mr in mrs)
        {
            Material mat = new List<Material>(mr.materials).Find(m => m.name.StartsWith(targetMaterial.name));
            if (mat != null)
            {
                mat.SetTexture("_BaseMap", textures[randomVal % textures.Length]);
            }
        }
    }
}

/*
 * Positions and reskins decorative props placed on terrain blocks. BuildOffset returns where a
 * decoration sits relative to a block for a given surface. SetSkinMaterialIfPossible swaps the
 * decoration's renderer materials according to a DecorationSkinMaterial asset for the chosen skin
 * type.
 */
using System;
using UnityEngine;

[ExecuteAlways] // For WorldDiffRender editor camera stuff
public class Decoration : MonoBehaviour
{
    public enum Surface
    {
        Top,
        Side,
        Ramp,
    }

    public Surface surface;

    public DecorationSkinMaterial skinMaterialConfig;

    public static Vector3 BuildOffset(TerrainBlock block, Surface surface)
    {
        if (block == null)
        {
            return Vector3.zero;
        }

        // Low walls are half height: a top decoration on one rises 0.5 and a side one drops 0.5,
        // whereas a full block puts top decorations 1 up.
        if (block.shape == TerrainBlock.Shape.LowWall)
        {
            return surface switch
            {
                Surface.Top => 0.5f * Vector3.up,
                Surface.Side => -0.5f * Vector3.up,
                _ => Vector3.zero,
            };
        }

        return surface switch
        {
            Surface.Top => Vector3.up,

            _ => Vector3.zero,
        };
    }

    public void SetSkinMaterialIfPossible(BlockSkin.Type skinType)
    {
        if (skinMaterialConfig == null)
        {
            return;
        }

        DecorationSkinMaterial.SkinToMaterial skinToMaterial =
            Array.Find(skinMaterialConfig.skinMaterials, (DecorationSkinMaterial.SkinToMaterial s) => s.skinType == skinType);
        
        // Array.Find returns a zeroed struct when nothing matches, so a default skinType is read
        // as no entry found.
        if (skinToMaterial.skinType == default)
        {
            return;
        }

        MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
        foreach (var r in renderers)
        {
            // Don't need SetPropertyBlock stuff since Decorations are not batched, which
            // probably means it won't work anyway since we're not modifying the texture.

            Material[] addedMaterials = new Material[r.sharedMaterials.Length];
            var i = 0;
            foreach (var material in r.sharedMaterials)
            {
                // targetMat is tested first, and material2 is used only when both the second
                // target and its replacement are set.
                if (material == skinMaterialConfig.targetMat)
                {
                    addedMaterials[i] = skinToMaterial.material;
                }
                else if (skinMaterialConfig.targetMat2 && skinToMaterial.material2 && material == skinMaterialConfig.targetMat2)
                {
                    addedMaterials[i] = skinToMaterial.material2;
                }
                else
                {
                    addedMaterials[i] = material;
                }

                ++i;
            }

            // The whole array is reassigned, with untouched slots keeping their original material.
            r.sharedMaterials = addedMaterials;
        }
    }
}

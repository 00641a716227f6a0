/*
 * Asset mapping each skin type to replacements for up to two target materials, read by
 * Decoration.SetSkinMaterialIfPossible.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Decoration Material Skin", menuName = "ScriptableObjects/Decoration Material Skin", order = 1)]
public class DecorationSkinMaterial : ScriptableObject
{
    public Material targetMat;
    /// <summary>
    /// Optional; when empty, only targetMat is swapped.
    /// </summary>
    public Material targetMat2;
    public SkinToMaterial[] skinMaterials;

    [System.Serializable]
    public struct SkinToMaterial
    {
        public BlockSkin.Type skinType;
        public Material material;
        public Material material2;
    }
}

/*
 * Looks up a skin's config by type, taking the first match in array order.
 */
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "SkinList", menuName = "ScriptableObjects/BlockSkins/SkinList", order = 1)]
public class SkinList : ScriptableObject
{
    public SkinConfig[] skinConfigs;

    public SkinConfig GetSkinConfig(BlockSkin.Type t)
    {
        // First throws InvalidOperationException when no config has the type; TryGetSkinConfig
        // instead returns false with a null result.
        return skinConfigs.First(c => c.skinType == t);
    }

    public bool TryGetSkinConfig(BlockSkin.Type t, out SkinConfig res)
    {
        foreach (SkinConfig c in skinConfigs)
        {
            if (c.skinType == t)
            {
                res = c;
                return true;
            }
        }
        res = null;
        return false;
    }
}

using System;
using System.Linq;
using UnityEngine;

// Marker to make sure we're the only active player entrance in the level.
public class PlayerEntrance : MonoBehaviourSingleton<PlayerEntrance>
{
    private void Awake()
    {
        // Verify at most one entrance is active
        BlockMap entranceMap = BlockMap.GetForType(BlockMapType.Entrance);
        if (entranceMap != null) {
            // Inactive entrances are allowed; only ones active in the hierarchy count.
            var activeEntrances = Util.ChildrenOf(entranceMap.gameObject).Count(obj => obj.activeInHierarchy);
            if (activeEntrances > 1)
                throw new Exception("more than one player entrance active!");
        }
    }
}

/// <summary>
/// Decides what a demo build contains and may open. Scene paths outside a "/Levels/" folder always
/// pass, while level scenes pass only from Area01 or from Area02 files starting "01-". Worlds 0 and
/// 1 are accessible, but only every level of world 0 and the first level of world 1.
/// </summary>
public static class DemoBuild {
    public static bool FilterDemoScenePaths(string assetPath) {
        if (!assetPath.Contains("/Levels/")) {
            return true;
        }

        if (!assetPath.Contains("/Area01/") && !assetPath.Contains("/Area02/")) {
            return false;
        }

        if (assetPath.Contains("/Area02/") && !assetPath.Contains("/Area02/01-")) {
            return false;
        }
        
        return true;
    }

    public static bool CanAccessWorld(int world) {
        return world < 2;
    }

    public static bool CanAccessLevel(WorldList worldList, string levelId) {
        if (!worldList.GetWorldForLevel(levelId, out int world)) {
            return false;
        }

        if (!worldList.GetLevelIndex(levelId, out int level)) {
            return false;
        }

        return world == 0 || (world == 1 && level == 0);
    }

    public static bool IsDemo() {
        return GameManager.Get().CurrentBuildConfig().demo;
    }
}

/*
 * Holds two fixed default colours and looks up a world's colour. A negative or missing index uses
 * the world of the current LevelManager's level, or world 0 when there is no level manager or the
 * level has no world.
 */
using UnityEngine;

public static class WorldColors
{
    public static Color defaultDark = new Color(32f / 255f, 37f / 255f, 45f / 255f);
    public static Color defaultLight = new Color(248f / 255f, 240f / 255f, 216f / 255f);

    public static Color GetWorldColor(int world = -1)
    {
        if (world < 0)
        {
            world = 0;

            if (LevelManager.TryGet(out var lmgr))
            {
                world = WorldList.Get().GetWorldForLevel(lmgr.levelId) ?? 0;
            }
        }

        return WorldList.Get().worlds[world].color;
    }
}

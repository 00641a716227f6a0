// Stand-in for the Feel library's list extension MMShuffle (MoreMountains.Tools): an in-place
// Fisher-Yates shuffle drawing from UnityEngine.Random.
using System.Collections.Generic;

namespace MoreMountains.Tools
{
    public static class MMListExtensions
    {
        public static void MMShuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }
    }
}

// Stand-in for the UnityEngine.Playables namespace: imported by the game but nothing in it is used.
namespace UnityEngine.Playables
{
    public static class PlayablesPlaceholder
    {
    }
}

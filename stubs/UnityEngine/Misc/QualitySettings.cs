// Stand-in for UnityEngine.QualitySettings: a fixed list of level names and a stored current level.
namespace UnityEngine
{
    public static class QualitySettings
    {
        private static readonly string[] s_Names = { "Low", "Medium", "High" };
        private const int DefaultLevel = 2;
        private static int s_Level = DefaultLevel;

        static QualitySettings()
        {
            Engine.Resetting += () => s_Level = DefaultLevel;
        }

        public static int GetQualityLevel() => s_Level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            if (index < 0) index = 0;
            if (index >= s_Names.Length) index = s_Names.Length - 1;
            s_Level = index;
        }
    }
}

// Stand-in for the namespaces that src/GameAnalytics.cs imports but uses nothing from
// (Unity.Services.Analytics.Platform, Unity.Services.Core.Environments): one empty placeholder type each so the
// usings resolve.
namespace Unity.Services.Analytics.Platform
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Unity.Services.Core.Environments
{
    internal static class NamespacePlaceholder
    {
    }
}

/*
 * In the scene-load stress mode, the game requests every level scene in turn and then quits,
 * within 3000 frames.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StressRunTests : GameTest
{
    [Fact]
    public void StressRunRequestsEveryLevelOnceThenQuits()
    {
        UseBuildConfig("{\"runMode\": \"SceneLoadStressTest\"}");
        AnsweredPrivacyPrompt(false);
        StartGame("TitleMenu");
        Assert.True(Engine.RunUntil(() => Engine.QuitRequested, 3000), string.Join("\n", Engine.Log));

        var requested = Engine.Log.Where(l => l.StartsWith("[Log] Scene ") && l.EndsWith(" requested"))
            .Select(l => l["[Log] Scene ".Length..^" requested".Length]).Skip(1).OrderBy(s => s);
        var levels = WorldList.Get().worlds.SelectMany(w => w.levels).Select(l => l.sceneRef.GetSceneName()).OrderBy(s => s);
        Assert.Equal(levels, requested);
        AssertNoErrors();
    }
}

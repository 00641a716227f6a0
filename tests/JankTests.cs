using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The game's own static test classes, run through JankTest.Run as the game's harness does.</summary>
public class JankTests : GameTest
{
    [Theory]
    [InlineData(typeof(LogUtilTest))]
    [InlineData(typeof(PlayerSessionTest))]
    [InlineData(typeof(SteamAchievementsTest))]
    [InlineData(typeof(VecUtilTest))]
    [InlineData(typeof(InputTextDataTest))]
    [InlineData(typeof(SaveDataTest))]
    public void RunsWithoutFailures(Type klass)
    {
        JankTest.Run(klass);
        Assert.True(Engine.Log.Exists(l => l.EndsWith(" 0 failed") && !l.Contains("\t0 passed")), string.Join("\n", Engine.Log));
    }
}

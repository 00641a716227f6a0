/*
 * Tests one developer utility at a time. Time passes only through Engine.Run, and logged output is
 * read back from Engine.Log.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The developer utilities, through their public calls.</summary>
public class UtilityTests : GameTest
{
    [Fact]
    public void EventLoggerMergesBackToBackRepeatsAndLogsTheTallyOncePerPeriod()
    {
        var logger = new EventLogger(0.5f);
        logger.EnableWriteOnDump(true);
        logger.DoLog("a");
        logger.DoLog("a");
        logger.DoLog("b");
        logger.DoLog("a");

        // Twenty frames, 0.4 s at the 0.02 s per frame the sampler test relies on, stay inside the
        // 0.5 s period; six more reach 0.52 s.
        Engine.Run(20);
        logger.Update();
        Assert.DoesNotContain(Engine.Log, l => l.Contains("a: "));
        Engine.Run(6);
        logger.Update();
        // Only adjacent repeats merge: a, a becomes "a: 2", and the a after b starts a new "a: 1".
        Assert.Equal("[Log] a: 2\nb: 1\na: 1", Engine.Log[^1]);
        var lines = Engine.Log.Count;
        logger.Update(); // the next period has only begun
        Assert.Equal(lines, Engine.Log.Count);
    }

    [Fact]
    public void SamplerRingOverwritesTheOldestTimedBlock()
    {
        var sampler = new Perf.Sampler(3);
        foreach (var frames in new[] { 1, 2, 3, 4 })
        {
            using (new Perf.BlockTimer(sampler))
                Engine.Run(frames);
        }

        // 0.02 s was overwritten by 0.08 s: 0.04, 0.06, 0.08 remain.
        Assert.Equal(3, sampler.NumSamples());
        Assert.Equal(0.06f, sampler.Mean(), 4);
        Assert.Equal(0.06f, sampler.Median(), 4);
        sampler.Sample(1f); // next out: 0.04 s
        // The ring now holds 0.06, 0.08 and 1.0, so the mean is 1.14 / 3 = 0.38.
        Assert.Equal(0.38f, sampler.Mean(), 4);

        sampler.Clear();
        sampler.Sample(0.1f);
        sampler.Sample(0.3f);
        Assert.Equal(0.2f, sampler.Mean(), 4);
    }

    [Fact]
    public void SegmentTilesFollowAVerticalSegmentOnAGridLine()
    {
        // Take(10) bounds the walk, so an endless sequence fails the assertion instead of hanging.
        var tiles = MathUtil.SegmentTiles(new Vector2(2, 0.5f), new Vector2(2, 3.5f)).Take(10);
        Assert.Equal(new[] { new Vector2Int(2, 0), new Vector2Int(2, 1), new Vector2Int(2, 2), new Vector2Int(2, 3) }, tiles);
    }

    [Fact]
    public void VectorsThatDifferByRoundingAreApproximatelyEqual()
    {
        Assert.True(VecUtil.ApproximatelyEquals(Quaternion.Euler(0, 90, 0) * Vector3.forward, Vector3.right));
        Assert.False(VecUtil.ApproximatelyEquals(new Vector3(1.01f, 0, 0), Vector3.right));
    }

    [Fact]
    public void ErrorResultHandsOnItsErrorOnly()
    {
        Result<int, string> result = new Result<int, string>.Error("no save");
        Assert.False(result.Ok());
        Assert.Equal("no save", result.GetError());
        // Assert.Throws checks the exact type, so Get must throw Exception itself, not a subclass.
        Assert.Throws<Exception>(() => result.Get());
    }

    public static class Sample
    {
        public static void TestPasses() { }
        public static void TestFails() => throw new InvalidOperationException("broken");
        public static void NotATest() => throw new InvalidOperationException("not run");
    }

    [Fact]
    public void JankTestRunsPublicStaticTestMethodsAndLogsTheTally()
    {
        // NotATest is not run: its throw would otherwise add a second failure to the tally.
        JankTest.Run(typeof(Sample));
        Assert.Contains("[Log] Sample tests: 2", Engine.Log);
        Assert.Contains(Engine.Log, l => l.StartsWith("[Error] \t\tTest failed: System.InvalidOperationException: broken"));
        Assert.Contains("[Log] \t1 passed, 1 failed", Engine.Log);
    }
}

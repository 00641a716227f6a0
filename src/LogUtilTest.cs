/*
 * Checks SplitLogText against a table of inputs and expected pages, comparing each result as JSON.
 * The cases show that a blank line and a plain line break both separate entries, and that empty
 * input gives no pages. They also show "|NOBREAK|" joining lines within one page.
 */
using System;
using UnityEngine;

public static class LogUtilTest
{
    public static void TestSplitLogText()
    {
        (string input, string[][] expected)[] cases = new (string input, string[][] expected)[]
        {
            ("", Array.Empty<string[]>()),
            ("AAA AAA AAA", new string[][]{ new string[]{ "AAA AAA AAA" } }),
            ("\nAAA AAA AAA\nBBB BBB BBB", new string[][]{ new string[]{ "AAA AAA AAA", "BBB BBB BBB" } }),
            ("\nAAA AAA AAA\n|PAGE|\nBBB BBB BBB", new string[][]
            {
                new string[]{ "AAA AAA AAA" },
                new string[]{ "BBB BBB BBB" },
            }),
            ("\nAAA AAA AAA\n\nBBB BBB BBB\n|PAGE|\nCCC CCC CCC\nDDD DDD DDD", new string[][]
            {
                new string[]{ "AAA AAA AAA", "BBB BBB BBB" },
                new string[]{ "CCC CCC CCC", "DDD DDD DDD" },
            }),
            ("\nAAA AAA AAA\n|NOBREAK|\nBBB BBB BBB",new string[][]{
                new string[]{ "AAA AAA AAA\nBBB BBB BBB" },
            }),
            ("\nAAA AAA AAA\n|NOBREAK|\nBBB BBB BBB\nCCC CCC CCC",new string[][]{
                new string[]{ "AAA AAA AAA\nBBB BBB BBB", "CCC CCC CCC" },
            }),
            ("\nAAA AAA AAA\nBBB BBB BBB\n|NOBREAK|\nCCC CCC CCC\n|PAGE|\nCCC CCC CCC\n|NOBREAK|\nDDD DDD DDD\nEEE EEE EEE\n", new string[][]
            {
                new string[]{ "AAA AAA AAA", "BBB BBB BBB\nCCC CCC CCC" },
                new string[]{ "CCC CCC CCC\nDDD DDD DDD", "EEE EEE EEE" },
            }),
        };
        for (int i = 0; i < cases.Length; i++)
        {
            // Each case is asserted on its own, with its index in the message to identify the one
            // that failed.
            var (input, expected) = cases[i];
            JankTest.AssertJsonEquivalent(LogUtil.SplitLogText(input), expected, $"case {i}");
        }
    }
}

/*
 * Uses reflection to run every public static parameterless method of a type whose name starts with
 * "Test", logging each run and tallying passes and failures, and supplies assertion and
 * collection-comparison helpers for such tests. Stack traces on ordinary log messages are turned
 * off for the run and restored when the using block ends.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Assertions;

public static class JankTest
{
    public static void Run(System.Type klass) {
        using (new Util.LogWithStackTraceLogType(StackTraceLogType.None))
        {
            var methods = klass.GetMethods().Where(
                    m => m.Name.StartsWith("Test") && m.IsPublic && m.IsStatic && m.GetParameters().Length == 0
                ).ToArray();
            Debug.Log($"{klass.Name} tests: {methods.Length}");
            int succ = 0;
            int fail = 0;
            foreach (var m in methods)
            {
                Debug.Log($"\tRunning {m.Name}");
                try
                {
                    m.Invoke(null, null);
                    ++succ;
                }
                catch (TargetInvocationException e)
                {
                    // Invoke wraps anything a test throws in TargetInvocationException, so the
                    // inner exception is the actual failure; other exception types are not caught
                    // here.
                    Debug.LogError($"\t\tTest failed: {e.InnerException}");
                    ++fail;
                }
            }
            Debug.Log($"\t{succ} passed, {fail} failed");
        }
    }

    public static void AssertJsonEquivalent(System.Object a, System.Object b, string userMessage=null) {
        var strA = JsonConvert.SerializeObject(a);
        var strB = JsonConvert.SerializeObject(b);
        // Equivalence means exact equality of the serialized strings, so a difference in member
        // order or formatting counts as a mismatch.
        if (strA != strB) {
            throw new AssertionException("objects not JSON equivalent", userMessage);
        }
    }

    // Returns true iff the given collections contain equal sets of
    // entries according to default equality over entry values.
    public static bool SameContents<T>(IReadOnlyCollection<T> a, IReadOnlyCollection<T> b) {
        // Duplicates are ignored; for example {1,1,2} and {2,1} give an intersection of 2 and a
        // union of 2, so the result is true.
        return a.Intersect(b).Count() == a.Union(b).Count();
    }

    // Returns true iff the parent set contains all elements
    // of the potential child set.
    public static bool Contains<T>(IEnumerable<T> a, IEnumerable<T> b) {
        var aSet = new HashSet<T>(a);
        return aSet.IsSupersetOf(b);
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// General gameplay helpers.
/// </summary>
public static partial class Util
{
    /// <summary>
    /// Gets the world half of the game at a given horizontal (x-axis) coordinate.
    /// </summary>
    public static WorldHalf GetWorldHalf(this float x)
    {
        // x = 0 counts as Right, which matches the Right rect starting at 0.
        return x >= 0 ? WorldHalf.Right : WorldHalf.Left;
    }

    public static WorldHalf GetOtherWorldHalf(WorldHalf worldHalf)
    {
        switch (worldHalf)
        {
            case WorldHalf.Left:
                return WorldHalf.Right;
            case WorldHalf.Right:
                return WorldHalf.Left;
            default:
                throw InvalidEnumValue(worldHalf);
        }
    }

    /// <summary>
    /// Gets a rect in world space that represents the edges of the world half.
    /// </summary>
    public static Rect GetWorldHalfRect(WorldHalf worldHalf)
    {
        switch (worldHalf)
        {
            case WorldHalf.Left:
                // WorldSize 30x20 gives Left (-15,-10) to (0,10) and Right (0,-10) to (15,10).
                return new Rect(
                    -WorldSize.x / 2.0f,
                    -WorldSize.y / 2.0f,
                    WorldSize.x / 2.0f,
                    WorldSize.y
                );
            case WorldHalf.Right:
                return new Rect(
                    0.0f,
                    -WorldSize.y / 2.0f,
                    WorldSize.x / 2.0f,
                    WorldSize.y
                );
            default:
                throw Util.InvalidEnumValue(worldHalf);
        }
    }

    /// <summary>
    /// Gets the world size that encompasses both worlds of the game.
    /// </summary>
    public static Vector2 WorldSize => new(30.0f, 20.0f);

    /// <summary>
    /// Unsorted subset of the list without the elements at indexes specified by `removeIndexes`
    /// </summary>
    public static T[] SliceUnsortedSubsetWithoutIndexes<T>(T[] list, int[] removeIndexes, int startIndex, int endIndex)
    {
        // The slice covers startIndex..endIndex inclusive. Removed indexes inside the range leave
        // default entries at the end. For example, range 2..5 with index 3 removed gives [l2, l4,
        // l5, default].
        var slice = new T[endIndex - startIndex + 1];
        Array.Fill(slice, default);

        var sliceIndex = 0;
        var ignoreIndexes = new HashSet<int>(removeIndexes);
        for (var i = startIndex; i <= endIndex; i++)
        {
            if (ignoreIndexes.Contains(i))
            {
                continue;
            }
            slice[sliceIndex++] = list[i];
        }

        return slice;
    }

    public static string MonoBehaviourName(MonoBehaviour mb)
    {
        // Includes the instance ID so objects with the same name in a scene can be told apart.
        return $"{mb.gameObject.scene.name}/{mb.gameObject.name}[id={mb.gameObject.GetInstanceID()}].{mb.GetType().Name}";
    }
}

/// <summary>
/// Represents a half of the gameplay world
/// The left half becomes inaccessible when the right half is playable, and vice versa.
/// </summary>
public enum WorldHalf
{
    Left = 0,
    Right = 1,
}

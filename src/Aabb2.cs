/*
 * Axis-aligned 2D box kept as min and max corners, built from a segment's two endpoints and tested
 * against another box for overlap.
 */
using UnityEngine;

public struct Aabb2 {
    public Vector2 min, max;

    // Return the Aabb2 that directly contains the segment from a to b.
    public static Aabb2 FromSegment(Vector2 a, Vector2 b) {
        float aabbMinX = a.x;
        float aabbMaxX = b.x;
        // Swaps when needed so that min never exceeds max, e.g. a.x=5, b.x=2 gives min 2, max 5.
        if (a.x > b.x) {
            (aabbMinX, aabbMaxX) = (aabbMaxX, aabbMinX);
        }

        float aabbMinY = a.y;
        float aabbMaxY = b.y;
        if (a.y > b.y) {
            (aabbMinY, aabbMaxY) = (aabbMaxY, aabbMinY);
        }

        return new Aabb2 {
            min = new Vector2(aabbMinX, aabbMinY),
            max = new Vector2(aabbMaxX, aabbMaxY),
        };
    }

    public static bool Overlap(Aabb2 a, Aabb2 b) {
        // Comparisons are inclusive, so boxes that only touch at an edge or corner still count as
        // overlapping.
        return
            a.min.x <= b.max.x &&
            a.max.x >= b.min.x &&
                a.min.y <= b.max.y &&
                a.max.y >= b.min.y;
    }
}

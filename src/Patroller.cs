/*
 * Walks a tile path built in Awake from PatrolNode positions, either looping or, when not looping,
 * going back and forth over a mirrored copy. Each frame Move spends a distance across one or more
 * tile steps, choosing a direction at tile centers and turning around when the tile ahead cannot
 * be entered. UpdateRotation then turns the model toward the current segment. _currentNodeIndex
 * and _backward together define that segment, and NextTile and PrevTile derive neighbouring tiles
 * from it. A cell can be entered when TerrainDb has nothing in it and reports the cell below as
 * flat.
 */
using System.Collections.Generic;
using UnityEngine;

public class Patroller : MonoBehaviour
{
    public bool loop;
    public PatrolNode[] pathNodes;
    /// <summary>
    /// A negative value prepends the patroller's own tile as node 0 and starts it there; otherwise
    /// the value indexes the built path and the patroller is moved onto that node.
    /// </summary>
    public int startingNavNodeIndex = -1;
    public float speed = 5f;
    /// <summary>
    /// 480° per second, so a 180° turn takes 0.375 s.
    /// </summary>
    private const float RotSpeedRad = MathUtil.TwoPi * 4f / 3f;
    private readonly List<Tile2> _path = new();
    private int _currentNodeIndex;
    private bool _backward;
    private bool _stuck;
    private float _yPos;
    private void Awake()
    {
        _yPos = transform.position.y;
        if (startingNavNodeIndex < 0)
        {
            _path.Add(transform.position.ToTile2());
        }

        foreach (var node in pathNodes)
        {
            if (node == null)
            {
                throw new System.Exception("null node in patroller path");
            }

            _path.Add(node.transform.position.ToTile2());
        }

        // Mirrors the interior nodes, turning A,B,C,D into A,B,C,D,C,B; wrapping back to A then
        // gives a back-and-forth route without repeating the endpoints. With only two nodes
        // nothing is added.
        if (!loop)
        {
            for (var i = _path.Count - 2; i > 0; i--)
            {
                _path.Add(_path[i]);
            }
        }

        if (startingNavNodeIndex < 0)
        {
            // set to center of tile
            transform.position = transform.position.ToCell3().center.WithY(_yPos);
        }
        else
        {
            _currentNodeIndex = startingNavNodeIndex;
            transform.position = _path[_currentNodeIndex].center.XZToXYZ(_yPos);
        }
    }

    void Update()
    {
        Move(speed * Time.deltaTime);
        UpdateRotation(RotSpeedRad * Time.deltaTime);
    }

    /// <summary>
    /// Spends dist in pieces. Each pass moves toward one tile center and carries any leftover into
    /// the next pass, so a long frame can cross several tiles. _stuck is cleared each pass and set
    /// only when both neighbours are blocked at a center.
    /// </summary>
    private void Move(float dist)
    {
        while (dist > 0)
        {
            _stuck = false;

            var pos = transform.position;
            var cur = pos.ToXZ();

            var cell = pos.ToCell3();

            // ensure we are heading in correct direction
            if (!IsTraversable(cell))
            {
                var next = NextTile();
                var prev = PrevTile();

                var nextOpen = IsTraversable(next.ToCell3(cell.y));
                var prevOpen = IsTraversable(prev.ToCell3(cell.y));

                if (nextOpen && prevOpen)
                {
                    // go to closer node if blocked in both directions
                    var dNext = (cur - next.center).Manhattan();
                    var dPrev = (cur - prev.center).Manhattan();
                    if (dPrev < dNext)
                    {
                        TurnAround();
                    }
                }
                else if (prevOpen)
                {
                    TurnAround();
                }
            }

            var center = cell.center.ToXZ();

            // we're centered, need to decide new direction
            if (cur.ExactlyEquals(center))
            {
                var next = NextTile();
                var prev = PrevTile();

                var nextOpen = IsTraversable(next.ToCell3(cell.y));
                var prevOpen = IsTraversable(prev.ToCell3(cell.y));

                if (!nextOpen && !prevOpen)
                {
                    _stuck = true;
                    return;
                }

                if (!nextOpen)
                {
                    TurnAround();
                }
            }

            Vector2 target;
            // Off center, it first finishes reaching the cell center if that center lies ahead
            // along the segment direction; otherwise the center is behind it and the next tile
            // becomes the target. For example, moving +X at x = 2.3 with the center at 2.5 targets
            // 2.5.
            if (cur.ExactlyEquals(center))
            {
                target = NextTile().center;
            }
            else
            {
                var dCur = center - cur;
                var dPath = Direction(_path[_currentNodeIndex], _path[NextNodeIndex()]);
                var dirMatches = dCur.x.SameSign(dPath.x) && dCur.y.SameSign(dPath.y);

                target = dirMatches ? center : NextTile().center;
            }

            var dTarget = target - cur;

            var mag1 = Mathf.Abs(dTarget.x);
            var mag2 = Mathf.Abs(dTarget.y);
            // Only logs; the move below still happens.
            if (mag1 > 0 && mag2 > 0) {
                Debug.LogWarning($"patroller {name} moving diagonally from {cur} to {target}, backward {_backward} node index {_currentNodeIndex}");
            }

            (var newPos, var leftoverDist) = cur.Approach(target, dist);
            // Arriving exactly on the next node's center advances the segment, which is how
            // waypoints switch.
            var nextIdx = NextNodeIndex();
            if (newPos.ExactlyEquals(_path[nextIdx].center))
            {
                _currentNodeIndex = nextIdx;
            }
            transform.position = newPos.XZToXYZ(_yPos);

            // if dist eaten up, should not proceed to next node
            if (leftoverDist <= 0) return;
            dist = leftoverDist;
        }
    }

    /// <summary>
    /// Turns at most rotRad toward the current segment's direction while keeping the forward
    /// vector's current y.
    /// </summary>
    private void UpdateRotation(float rotRad)
    {
        var curForward = transform.rotation * Vector3.forward;
        var dir = Direction(_path[_currentNodeIndex], _path[NextNodeIndex()]);
        var targetForward = new Vector3(dir.x, curForward.y, dir.y);
        var newForward = Vector3.RotateTowards(curForward, targetForward, rotRad, 0);
        transform.rotation = Quaternion.LookRotation(newForward);
    }

    /// <summary>
    /// Off the current node's center, the patroller is mid-segment, so the index first moves to the
    /// node ahead. Flipping _backward then makes the old current node the target. On the center,
    /// only the travel direction flips.
    /// </summary>
    private void TurnAround()
    {
        if (_path[_currentNodeIndex].center != transform.position.ToXZ())
        {
            _currentNodeIndex = NextNodeIndex();
        }
        _backward = !_backward;
    }

    /// <summary>
    /// Returns a unit axis step only, with x tested first, so a delta of (3, 2) gives right.
    /// Identical tiles throw.
    /// </summary>
    private static Vector2Int Direction(Tile2 src, Tile2 dst)
    {
        var delta = dst - src;
        if (delta.x > 0)
        {
            return Vector2Int.right;
        }

        if (delta.x < 0)
        {
            return Vector2Int.left;
        }

        if (delta.y > 0)
        {
            return Vector2Int.up;
        }

        if (delta.y < 0)
        {
            return Vector2Int.down;
        }

        throw new System.Exception($"unable to derive direction from {delta}");
    }

    private int NextNodeIndex(int? relativeTo = null)
    {
        var idx = relativeTo ?? _currentNodeIndex;
        var dir = _backward ? -1 : 1;
        return (idx + dir).WrapInt(_path.Count);
    }

    private int PrevNodeIndex()
    {
        var dir = _backward ? 1 : -1;
        return (_currentNodeIndex + dir).WrapInt(_path.Count);
    }

    private Tile2 CurrentTile()
    {
        return transform.position.ToTile2();
    }

    /// <summary>
    /// Steps one tile along the current segment. When the patroller already stands on the next
    /// node, it uses the following segment instead, so corners turn: on path (0,0)→(3,0)→(3,2), at
    /// (3,0) this returns (3,1).
    /// </summary>
    private Tile2 NextTile()
    {
        var prevNode = _path[_currentNodeIndex];
        var nextIdx = NextNodeIndex();
        var nextNode = _path[nextIdx];

        var curTile = CurrentTile();

        if (nextNode == curTile)
        {
            prevNode = nextNode;
            nextNode = _path[NextNodeIndex(nextIdx)];
        }

        return curTile + Direction(prevNode, nextNode);
    }

    /// <summary>
    /// Mirror of NextTile. It steps one tile back, and when standing on the current node it uses
    /// the segment coming from the previous node.
    /// </summary>
    private Tile2 PrevTile()
    {
        var nextNode = _path[NextNodeIndex()];
        var curNode = _path[_currentNodeIndex];
        var curTile = CurrentTile();

        if (curNode == curTile)
        {
            nextNode = curNode;
            curNode = _path[PrevNodeIndex()];
        }

        return curTile + Direction(nextNode, curNode);
    }

    public bool IsStuck()
    {
        return _stuck;
    }

    private static bool IsTraversable(Cell3 cell)
    {
        var terrainDb = TerrainDb.Get();
        return !terrainDb.Has(cell) && terrainDb.IsFlat(cell.down);
    }

    /// <summary>
    /// Plays the sound only when the player is the object hit. With no player, other is compared
    /// with null, so any real object returns early.
    /// </summary>
    public void OnHit(GameObject other, Damager.HitType _hitType)
    {
        var player = Player.TryGet(false);
        if (other != player?.gameObject) return;

        SfxManager.Get().Play("sfxBulletTurretHit", 0f);
    }
}

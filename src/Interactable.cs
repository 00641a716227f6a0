using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Interactables are indexed by grid cell, one per cell, rebuilt every frame.
/// </summary>
public class Interactable : MonoBehaviour
{
    // Lookup table for Interactables, useful since we iterate the collections quite a lot
    private static readonly Dictionary<Cell3, Interactable> Map = new();

    public string interactText;

    public UnityEvent onInteract;
    
    private static int _lastUpdateFrame = -1;
    
    public static bool Exists(Cell3 pos)
    {
        return Map.ContainsKey(pos);
    }

    // Get a list of all interactables in the local interactable neighborhood of the player
    private static IEnumerable<Interactable> GetNeighboring(Cell3 playerPos)
    {
        var floorTerrainBlock = GridMotion.GetFloorBlock(playerPos, TerrainDb.Get());
        
        if (floorTerrainBlock == null)
        {
            yield break;
        }

        bool playerIsOnRamp = floorTerrainBlock.IsRamp();

        // If the player stands on a ramp, include wall Interactables in either direction
        if (playerIsOnRamp)
        {
            var floorCell = floorTerrainBlock.transform.position.ToCell3();
            var upDir = floorTerrainBlock.GetDir();
            
            // Up one level then one step uphill: the wall cell at the ramp's high end.
            Cell3 uphillCell = floorCell.up.Neighbor(upDir);
            if (Map.TryGetValue(uphillCell, out Interactable uphillInteractable) && !uphillInteractable.TryGetComponent(out Pushable _))
            {
                yield return uphillInteractable;
            }

            var downHillDir = Dir.Opposite(upDir);
            Cell3 downHillCell = floorCell.Neighbor(downHillDir);
            if (Map.TryGetValue(downHillCell, out Interactable downHillInteractable) && !downHillInteractable.TryGetComponent(out Pushable _))
            {
                yield return downHillInteractable;
            }

            yield break;
        }

        if (Map.TryGetValue(playerPos, out Interactable directlyBelowInteractable))
        {
            yield return directlyBelowInteractable;
        }

        // Neighboring floor cells
        foreach (var dir in Dir.All)
        {
            if (Map.TryGetValue(playerPos.Neighbor(dir), out Interactable neighboringInteractable))
            {
                yield return neighboringInteractable;
            }
        }
    }

    /// <summary>
    /// Returns null if nothing lies within 1.25 units on both x and z of the player.
    /// </summary>
    public static Interactable Get(Vector3 playerPos, Quaternion playerRot)
    {
        var playerCell = playerPos.ToCell3();
        var candidates = GetNeighboring(playerCell).Where(interactable =>
        {
            var interactablePos = interactable.transform.position;
            var diff = playerPos - interactablePos;

            return Mathf.Abs(diff.x) < 1.25f && Mathf.Abs(diff.z) < 1.25f;
        }).ToList();

        if (candidates.Count == 0)
        {
            return null;
        }

        if (candidates.Count == 1)
        {
            return candidates[0];
        }

        // The beginnings of aiming the interactions better.
        // Could try out triangles, this way rewards more accuracy the farther the player is.

        var playerYDir = playerRot * Vector3.forward;

        // Two parallel rays 0.25 to each side of the player's facing; if neither hits a candidate
        // the unfiltered list is kept.
        var inLeftRay = new Ray(playerPos + 0.25f * (playerRot * Vector3.left), playerYDir);
        var inRightRay = new Ray(playerPos + 0.25f * (playerRot * Vector3.right), playerYDir);

        var newCandidates = new List<Interactable>();
        foreach (var candidate in candidates)
        {
            var bounds = new Bounds(candidate.transform.position, new Vector3(0.5f, 10, 0.5f));
            if (bounds.IntersectRay(inLeftRay) || bounds.IntersectRay(inRightRay))
            {
                newCandidates.Add(candidate);
            }
        }

        if (newCandidates.Count > 0)
        {
            candidates = newCandidates;
        }

        // Choose the Interactable that is most in a straight line from the player, 
        // ie. where the player is directly facing the Interactable in the xz-plane.
        return candidates.OrderBy(candidate =>
        {
            var playerToCandidate = playerPos - candidate.transform.position;

            // Smaller offset on either axis means the candidate is more nearly straight ahead
            // along a grid axis; e.g. offset (1, 0.1) scores 0.1.
            return Mathf.Min(Mathf.Abs(playerToCandidate.x), Mathf.Abs(playerToCandidate.z));
        }).First();
    }

    private void OnDisable()
    {
        var cell = transform.position.ToCell3();
        
        // To account for any lookup duplicates
        if (Map.TryGetValue(cell, out Interactable value) && value == this)
        {
            Map.Remove(cell);
        }
    }

    /// <summary>
    /// The first Interactable to run LateUpdate in a frame clears the map; the rest re-add
    /// themselves, so stale entries vanish.
    /// </summary>
    void LateUpdate()
    {
        // This way there's no need to clean up the list in upkeep
        if (_lastUpdateFrame != Time.frameCount)
        {
            Map.Clear();
            _lastUpdateFrame = Time.frameCount;
        }

        var cell = transform.position.ToCell3();

        // Two Interactables in one cell throw instead of silently overwriting.
        if (Map.ContainsKey(cell))
        {
            throw new Exception($"Interactable lookup table conflict at cell {cell}, current: {Map[cell].name}, incoming: {name}");
        }

        Map[cell] = this;
    }
}

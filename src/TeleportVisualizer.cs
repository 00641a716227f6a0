/*
 * Draws gizmo dots in the editor for each flat cell on the non-positive x side whose mirror cell,
 * 2 × worldhalfOffsetX along x, is also flat. Pairs are skipped when the block above either cell
 * always blocks teleports. Each dot sits half a unit above its cell's centre. The TerrainDb and
 * CameraController are found once and cached.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class TeleportVisualizer : MonoBehaviour {
    public Vector3 dotScale = new Vector3 { x = 0.1f, y = 0.1f, z = 0.1f };
    [Tooltip("Leave empty for the default cube")]
    public Mesh dotMesh;

    private readonly Color _teleportColor = Color.yellow;
    private TerrainDb _terrainDb;
    private CameraController _cc;

    void OnDrawGizmos() {
        if (!_terrainDb) {
            _terrainDb = FindObjectOfType<TerrainDb>();
        }
        if (!_cc) {
            _cc = FindObjectOfType<CameraController>();
        }
        
        var offset = _cc.worldhalfOffsetX;
        
        Gizmos.color = _teleportColor;
        foreach (var cell in _terrainDb.Cells()) {
            // Only cells with x at or below zero start a pair, so each pair is drawn from that
            // side.
            if (cell.x > 0) {
                continue;
            }
            if (_terrainDb.TraversabilityAt(cell) != TerrainBlock.Traversability.Flat) {
                continue;
            }
            var otherPos = cell.center;
            // worldhalfOffsetX is doubled to reach the matching cell in the other half.
            otherPos.x += 2*offset;
            var other = Cell3VectorExtensions.ToCell3(otherPos);
            if (_terrainDb.TraversabilityAt(other) != TerrainBlock.Traversability.Flat) {
                continue;
            }
            var cellUp = cell.up;
            var tbCellUp = _terrainDb[cellUp];
            if (tbCellUp != null && tbCellUp.WillAlwaysBlockTeleport()) {
                continue;
            }
            var otherUp = other.up;
            var tbOtherUp = _terrainDb[otherUp];
            if (tbOtherUp != null && tbOtherUp.WillAlwaysBlockTeleport()) {
                continue;
            }

            var pos1 = VecUtil.AddY(cell.center, 0.5f);
            var pos2 = VecUtil.AddY(other.center, 0.5f);
            if (dotMesh != null) {
                var x = Math.Abs(pos1.x);
                var dotRot = Quaternion.identity;
                // The dot mesh is rotated by the parity of x and z: both even gives 90°, only x
                // even gives 180°, only z even gives 270°, and both odd gives none. For example, x
                // = -2 and z = 3 gives 180°.
                if (x % 2 == 0 && pos1.z % 2 == 0) {
                    dotRot = Quaternion.Euler(0, 90, 0);
                } else if (x % 2 == 0) {
                    dotRot = Quaternion.Euler(0, 180, 0);
                } else if (pos1.z % 2 == 0) {
                    dotRot = Quaternion.Euler(0, 270, 0);
                }
                Gizmos.DrawMesh(dotMesh, pos1, dotRot, dotScale);
                Gizmos.DrawMesh(dotMesh, pos2, dotRot, dotScale);
            } else {
                Gizmos.DrawCube(pos1, dotScale);
                Gizmos.DrawCube(pos2, dotScale);
            }
        }
    }
}

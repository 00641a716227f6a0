/*
 * Keeps a TerrainBlock's grid entry in step with its transform. Each LateUpdate compares the cell
 * of the current position with last frame's cell and reports any change to the block. Pause takes
 * the block off the grid, and Resume must follow a Pause. Resume throws DupeOnResume if something
 * already occupies the cell, then re-adds the block and resets _prevCell so that moves made while
 * paused are not replayed.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(TerrainBlock))]
public class MovableTerrainBlock : MonoBehaviour
{
    private Cell3 _prevCell;
    private TerrainBlock _terrainBlock;
    private bool _paused;

    void Awake()
    {
        _prevCell = transform.position.ToCell3();
        _terrainBlock = GetComponent<TerrainBlock>();
    }

    void LateUpdate()
    {
        var curCell = transform.position.ToCell3();

        if (!_paused && _prevCell != curCell)
        {
            _terrainBlock.UpdatePosition(_prevCell, curCell);
        }

        _prevCell = curCell;
    }

    public void Pause()
    {
        _terrainBlock.RemoveSelfFromGrid();
        _paused = true;
    }

    public void Resume()
    {
        if (!_paused)
        {
            throw new Exception("Resume() called while not paused");
        }

        if (TerrainDb.Get().Has(_terrainBlock.CellPos()))
        {
            throw new DupeOnResume($"Cannot resume, object exists at {_terrainBlock.CellPos()}");
        }

        _terrainBlock.AddSelfToGrid();
        _prevCell = transform.position.ToCell3();
        _paused = false;
    }

    public class DupeOnResume : Exception
    {
        public DupeOnResume(string msg) : base(msg) {}
    }
}

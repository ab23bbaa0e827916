/*
 * Maps integer cell coordinates to world positions on a grid. The grid spans the current camera
 * view horizontally and the spawner's play-area band vertically. Point is the serializable
 * coordinate pair used to index it.
 */
using System;
using UnityEngine;

#region using



#endregion

public class SceneCameraGrid
{
    #region Fields
    private readonly SceneCutSpawner _sceneCutSpawner;
    #endregion Fields

    #region Constructors
    public SceneCameraGrid(int row, int column, SceneCutSpawner sceneCutSpawner)
    {
        _sceneCutSpawner = sceneCutSpawner;
        Row = row;
        Column = column;
    }
    #endregion Constructors

    #region Properties

    public int Row { get; private set; }

    public int Column { get; private set; }

    public Vector3 this[int coloumnIndex, int rowIndex]
    {
        get
        {
            // Row 0 is the top row: with 4 rows, row 0 becomes 3 before scaling.
            rowIndex = this.Row - 1 - rowIndex;
            // Recomputed on every access, so positions follow the camera as it moves.
            var cellWidth = this._sceneCutSpawner.PlayerController.Camera.Width() / Column;
            var cellHeight = (this._sceneCutSpawner.MaxPlayAreaY - this._sceneCutSpawner.MinPlayAreaY) / Row;
            var startPoint = new Vector2(this._sceneCutSpawner.PlayerController.Camera.Position.x - _sceneCutSpawner.PlayerController.Camera.HalfWidth(), _sceneCutSpawner.MinPlayAreaY);
            // Returns the cell centre. A 20-unit view split into 4 columns puts column 1 at 5/2 +
            // 5 = 7.5 units right of the view's left edge.
            return startPoint + new Vector2(cellWidth / 2 + coloumnIndex * cellWidth, cellHeight / 2 + rowIndex * cellHeight);
        }
    }

    public Vector3 this[Point point]
    {
        get
        {
            return this[point.X, point.Y];
        }
    }

    #endregion Properties

}

[Serializable]
public struct Point
{
    #region Fields

    public int X;

    public int Y;

    #endregion Fields

    #region Constructors

    public Point(int x, int y)
    {
        this.X = x;
        this.Y = y;
    }

    #endregion Constructors
}

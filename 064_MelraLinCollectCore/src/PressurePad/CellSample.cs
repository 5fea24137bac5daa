/*
 * Holds one pressure-pad cell reading with its grid row, column and center position. The
 * constructor throws ArgumentException for a negative row or column and clamps a negative value,
 * so no constructed sample holds a negative field.
 */
using System;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Represents a guaranteed valid reading from a PressurePad
/// </summary>
public readonly struct CellSample
{
    public readonly int Value;
    public readonly int Row;
    public readonly int Column;
    public readonly Length2d CenterPosition;

    public CellSample(int row, int column, int value, Length2d centerPosition)
    {
        if (row < 0)
        {
            throw new ArgumentException("Can't be negative", nameof(row));
        }

        if (column < 0)
        {
            throw new ArgumentException("Can't be negative", nameof(column));
        }

        // Negative readings are clamped rather than rejected, so a value of -5 is stored as 0.
        if (value < 0)
        {
            value = 0;
        }

        CenterPosition = centerPosition;
        Row = row;
        Column = column;
        Value = value;
    }
}

/*
 * Holds one time-stamped pressure frame as an int grid, along with its cell spacing.
 */
using System;
using MelraLin.DomainModel.Interfaces;

namespace TelnoRen.Model.Persistence.FileStorage.LegacyDeserializers;

/// <summary>
/// A POCO version of TelnoRen.Model.PlateMap.PressureSample.
/// </summary>
public sealed record LegacyV1_PressureSample
{
    public double CellSpacingMetersX { get; init; }

    public double CellSpacingMetersY { get; init; }

    /// <summary>
    /// Data is indexed [rows, columns]; an int[3,5] gives Rows 3 and Columns 5.
    /// </summary>
    public int Columns => Data.GetLength(1);

    public int[,] Data { get; init; } = null!;

    public int Rows => Data.GetLength(0);

    public TimeSpan TimeStamp { get; init; }
}

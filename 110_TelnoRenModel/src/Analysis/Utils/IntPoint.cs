namespace TelnoRen.Model.Analysis.Utils;

/// <summary>
/// A point with integer coordinates, e.g. a cell position on a sensor grid.
/// </summary>
public readonly record struct IntPoint(int X, int Y);

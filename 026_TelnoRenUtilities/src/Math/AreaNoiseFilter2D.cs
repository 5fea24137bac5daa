using System;

namespace TelnoRen.Utilities.Math;

/// <summary>
/// Removes noise from a grid of readings by looking at the area around each cell: a reading below T1
/// is noise and becomes 0; a reading of T2 or more is always kept; a reading from T1 up to T2 is kept
/// only when at least MinAboveThresholdCount other cells of its area also read T1 or more. The area is
/// AreaSizeMeters wide and high, turned into cells by the cell spacing, centred on the cell.
/// Parameters are ordered as in <see cref="AreaNoiseFilter2DParameters"/>.
/// </summary>
public sealed class AreaNoiseFilter2D : IFilter2D
{
	private readonly double _cellWidthMeters;
	private readonly double _cellHeightMeters;
	private readonly bool _countCentreCell;
	private double[] _parameters;
	private int _areaColumns;
	private int _areaRows;

	/// <param name="cellSpacing">Cell spacing in metres (width along columns, height along rows).</param>
	/// <param name="parameters">T1, T2, count and area size.</param>
	/// <param name="countCentreCell">True to count the cell itself among the cells of its area.</param>
	public AreaNoiseFilter2D(System.Windows.Size cellSpacing, AreaNoiseFilter2DParameters parameters, bool countCentreCell)
		: this(cellSpacing.Width, cellSpacing.Height, parameters, countCentreCell)
	{
	}

	/// <param name="cellSize">Cell size in metres (width along columns, height along rows).</param>
	/// <param name="parameters">T1, T2, count and area size.</param>
	public AreaNoiseFilter2D(System.Drawing.SizeF cellSize, AreaNoiseFilter2DParameters parameters)
		: this(cellSize.Width, cellSize.Height, parameters, false)
	{
	}

	private AreaNoiseFilter2D(double cellWidthMeters, double cellHeightMeters, AreaNoiseFilter2DParameters parameters, bool countCentreCell)
	{
		ArgumentNullException.ThrowIfNull(parameters);
		_cellWidthMeters = cellWidthMeters;
		_cellHeightMeters = cellHeightMeters;
		_countCentreCell = countCentreCell;
		if (!TrySet(parameters.Parameters))
		{
			throw new ArgumentException("T1 and T2 must be numbers with T1 <= T2, and the count and area size must not be negative.", nameof(parameters));
		}
	}

	public double[] Parameters
	{
		get => (double[])_parameters.Clone();
		set => TrySet(value);
	}

	public void FilterNoise(int[,] src, int[,] dst)
	{
		ArgumentNullException.ThrowIfNull(src);
		ArgumentNullException.ThrowIfNull(dst);

		double t1 = _parameters[AreaNoiseFilter2DParameters.IndexT1];
		double t2 = _parameters[AreaNoiseFilter2DParameters.IndexT2];
		int minCount = (int)_parameters[AreaNoiseFilter2DParameters.IndexMinAboveThresholdCount];
		int rows = src.GetLength(0);
		int columns = src.GetLength(1);
		// The area reaches half its size to each side; an even size reaches one cell further down
		// and right than up and left.
		int rowsBefore = _areaRows / 2;
		int rowsAfter = _areaRows - 1 - rowsBefore;
		int columnsBefore = _areaColumns / 2;
		int columnsAfter = _areaColumns - 1 - columnsBefore;

		for (int row = 0; row < rows; row++)
		{
			for (int column = 0; column < columns; column++)
			{
				int value = src[row, column];
				if (value < t1)
				{
					dst[row, column] = 0;
					continue;
				}

				if (value >= t2)
				{
					dst[row, column] = value;
					continue;
				}

				int count = 0;
				for (int r = System.Math.Max(0, row - rowsBefore); r <= System.Math.Min(rows - 1, row + rowsAfter); r++)
				{
					for (int c = System.Math.Max(0, column - columnsBefore); c <= System.Math.Min(columns - 1, column + columnsAfter); c++)
					{
						if (r == row && c == column && !_countCentreCell)
						{
							continue;
						}

						if (src[r, c] >= t1)
						{
							count++;
						}
					}
				}

				dst[row, column] = count >= minCount ? value : 0;
			}
		}
	}

	private bool TrySet(double[] parameters)
	{
		if (parameters == null || parameters.Length < 4) return false;
		double t1 = parameters[AreaNoiseFilter2DParameters.IndexT1];
		double t2 = parameters[AreaNoiseFilter2DParameters.IndexT2];
		double count = parameters[AreaNoiseFilter2DParameters.IndexMinAboveThresholdCount];
		double areaSize = parameters[AreaNoiseFilter2DParameters.IndexAreaSizeMeters];
		if (double.IsNaN(t1) || double.IsNaN(t2) || t1 > t2 || double.IsNaN(count) || count < 0 || double.IsNaN(areaSize) || areaSize < 0)
			return false;

		_parameters = new[] { t1, t2, (int)count, areaSize };
		_areaColumns = CellsOf(areaSize, _cellWidthMeters);
		_areaRows = CellsOf(areaSize, _cellHeightMeters);
		return true;
	}

	private static int CellsOf(double sizeMeters, double cellMeters)
	{
		// At least the cell itself; a spacing that is not positive leaves the area one cell.
		if (!(cellMeters > 0)) return 1;
		return System.Math.Max(1, (int)System.Math.Round(sizeMeters / cellMeters));
	}
}

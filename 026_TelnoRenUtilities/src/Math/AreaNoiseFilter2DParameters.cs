/*
 * Stores four filter settings in one double array, reachable both as named properties and, through
 * Parameters, as the raw array at the positions given by the Index constants.
 */
using System;
using System.Linq;

namespace TelnoRen.Utilities.Math;

public sealed record AreaNoiseFilter2DParameters
{
	public const int IndexT1 = 0;
	public const int IndexT2 = 1;
	public const int IndexMinAboveThresholdCount = 2;
	public const int IndexAreaSizeMeters = 3;

	/// <summary>
	/// Parameters hands out this array itself, so writes through it also change the named
	/// properties.
	/// </summary>
	private readonly double[] fz;

	public AreaNoiseFilter2DParameters()
	{
		fz = [100, 1300.0, 1, 0.05];
	}

	public AreaNoiseFilter2DParameters(double t1, double t2, int minAboveThresholdCount, double areaSizeMeters)
	{
		fz = [t1, t2, minAboveThresholdCount, areaSizeMeters];
	}

	/// <summary>
	/// Copies the input, but its length is not checked; an array shorter than four entries makes
	/// the matching getters throw.
	/// </summary>
	public AreaNoiseFilter2DParameters(double[] values)
	{
		fz = values.ToArray();
	}

	private AreaNoiseFilter2DParameters(AreaNoiseFilter2DParameters original)
	{
		// Copies made by with-expressions get their own array.
		fz = original.fz.ToArray();
	}

	public double T1
	{
		get => Parameters[IndexT1];
		// Init setters write into this instance's array, so they take effect after whichever
		// constructor ran.
		init => Parameters[IndexT1] = value;
	}

	public double T2
	{
		get => Parameters[IndexT2];
		init => Parameters[IndexT2] = value;
	}

	public int MinAboveThresholdCount
	{
		// The value is stored as a double, so the cast truncates any fraction.
		get => (int)Parameters[IndexMinAboveThresholdCount];
		init => Parameters[IndexMinAboveThresholdCount] = value;
	}

	public double AreaSizeMeters
	{
		get => Parameters[IndexAreaSizeMeters];
		init => Parameters[IndexAreaSizeMeters] = value;
	}

	public double[] Parameters
	{
		get => fz;
	}
}

/*
 * Computes statistics over only the first count elements of plain arrays, so an array may hold
 * more entries than are used. SampleStdDev divides by count − 1, while PopulationVariance and
 * MeanAndVariance divide by count. TukeyFence relies on the private Percentile and expects its
 * input already sorted ascending.
 */
using System;

namespace TelnoRen.Utilities.Math;

public static class ArrayMath
{
	public static double Mean(double[] values, int count)
	{
		if (count == 0)
		{
			return 0.0d;
		}

		double sum = 0.0d;
		for (int i = 0; i < count; i++)
		{
			sum += values[i];
		}

		return sum / count;
	}

	public static double Mean(double[] values)
	{
		return Mean(values, values.Length);
	}

	public static double SampleStdDev(double[] values, int count)
	{
		// Fewer than two values have no sample spread, so 0 is returned instead of dividing by
		// zero.
		if (count <= 1)
		{
			return 0.0d;
		}

		double sum = 0.0d;
		for (int i = 0; i < count; i++)
		{
			sum += values[i];
		}

		double mean = sum / count;
		double sumSquaredDiff = 0.0d;
		for (int i = 0; i < count; i++)
		{
			double d = values[i] - mean;
			sumSquaredDiff += d * d;
		}

		return System.Math.Sqrt(sumSquaredDiff / (count - 1));
	}

	public static double PopulationVariance(double[] values, int count)
	{
		if (count == 0)
		{
			return 0.0d;
		}

		double mean = Mean(values, count);
		double sumSquaredDiff = 0.0d;
		for (int i = 0; i < count; i++)
		{
			double d = values[i] - mean;
			sumSquaredDiff += d * d;
		}

		return sumSquaredDiff / count;
	}

	public static (double mean, double variance) MeanAndVariance(double[] values, int count)
	{
		if (count == 0)
		{
			return (0.0d, 0.0d);
		}

		double sum = 0.0d;
		for (int i = 0; i < count; i++)
		{
			sum += values[i];
		}

		double mean = sum / count;
		double sumSquaredDiff = 0.0d;
		for (int i = 0; i < count; i++)
		{
			double d = values[i] - mean;
			sumSquaredDiff += d * d;
		}

		return (mean, sumSquaredDiff / count);
	}

	public static (double min, double max) MinMax(double[] values, int count)
	{
		if (count == 0)
		{
			return (0.0d, 0.0d);
		}

		double min = values[0];
		double max = values[0];
		for (int i = 1; i < count; i++)
		{
			if (values[i] < min)
			{
				min = values[i];
			}

			if (values[i] > max)
			{
				max = values[i];
			}
		}

		return (min, max);
	}

	public static (double min, double max) MinMax(double[] values)
	{
		return MinMax(values, values.Length);
	}

	/// <summary>
	/// Accumulates into a long so that large int grids do not overflow the running total.
	/// </summary>
	public static long Sum2D(int[,] data, int rows, int cols)
	{
		long sum = 0;
		for (int row = 0; row < rows; row++)
		{
			for (int col = 0; col < cols; col++)
			{
				sum += data[row, col];
			}
		}

		return sum;
	}

	/// <summary>
	/// Returns Q1 − k·IQR and Q3 + k·IQR, with k·IQR raised to at least minRange. For sorted 1, 2,
	/// 3, 4, 100 with the default multiplier, Q1 = 2 and Q3 = 4, so the spread is (4 − 2)·1.5 = 3
	/// and the fences are −1 and 7.
	/// </summary>
	public static (double lowerBound, double upperBound) TukeyFence(double[] sortedValues,
		int count,
		double multiplier = 1.5,
		double minRange = 0)
	{
		if (count == 0)
		{
			return (0.0, 0.0);
		}

		if (count == 1)
		{
			return (sortedValues[0], sortedValues[0]);
		}

		double q1 = Percentile(sortedValues, count, 25);
		double q3 = Percentile(sortedValues, count, 75);

		double iqr = System.Math.Max((q3 - q1) * multiplier, minRange);
		return (q1 - iqr, q3 + iqr);
	}

	private static double Percentile(double[] sortedData, int count, double p)
	{
		if (count == 1)
		{
			return sortedData[0];
		}

		if (p >= 100)
		{
			return sortedData[count - 1];
		}

		// Uses the one-based rank (p/100)(count − 1) + 1 and interpolates between its neighbours;
		// for count 4 and p 25 the rank is 1.75, three quarters of the way from the first value to
		// the second.
		double position = p / 100.0 * (count - 1) + 1;
		int lowerIdx = (int)System.Math.Floor(position) - 1;
		int upperIdx = lowerIdx + 1;

		if (lowerIdx < 0)
		{
			return sortedData[0];
		}

		if (upperIdx >= count)
		{
			return sortedData[count - 1];
		}

		double lower = sortedData[lowerIdx];
		double upper = sortedData[upperIdx];

		if (lower == upper)
		{
			return lower;
		}

		double fraction = position - System.Math.Floor(position);
		return lower + fraction * (upper - lower);
	}
}

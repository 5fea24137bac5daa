/*
 * Computes a fixed set of summary statistics for one data set. Analyze fills the shared Result
 * object from the array given at construction, after which Result can answer further percentile
 * queries from its own sorted copy. Analyze makes a first pass for min, max, sum, product and
 * reciprocal sum, then a second pass for deviations from the mean, and finally sorts a copy to get
 * the quartiles. Both classes compute percentiles by linear interpolation between ranks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRen.Utilities.Math;

public sealed class DescriptiveResult
{
	/// <summary>
	/// Only Analyze fills this field; until then it is null, and Percentile returns 0.
	/// </summary>
	internal double[] sortedData;
	public uint Count = 0;
	public double Sum = 0;
	public double Mean = 0;
	public double GeometricMean = 0;
	public double HarmonicMean = 0;
	public double Min = 0;
	public double Max = 0;
	public double Range = 0;
	public double Variance = 0;
	public double StdDev = 0;
	public double Skewness = 0;
	public double Kurtosis = 0;
	public double IQR = 0;
	public double Median = 0;
	public double FirstQuartile = 0;
	public double ThirdQuartile = 0;
	/// <summary>
	/// Holds the sum of absolute deviations from the mean, not of signed errors.
	/// </summary>
	internal double SumOfError = 0;
	internal double SumOfErrorSquare = 0;

	public double Percentile(double percent)
	{
		return DescriptiveStatistics.Percentile(sortedData, percent);
	}
}

public sealed class DescriptiveStatistics
{
	public double[] SortedData { get; private set; }
	public DescriptiveResult Result = new();
	private readonly double[] data;

	public DescriptiveStatistics()
	{
		data = Array.Empty<double>();
	}

	/// <summary>
	/// Keeps the caller's array without copying it, so later changes to that array show up in the
	/// next Analyze.
	/// </summary>
	public DescriptiveStatistics(double[] dataArray)
	{
		data = dataArray;
	}

	public DescriptiveStatistics(IEnumerable<double> dataVariable)
	{
		data = dataVariable.ToArray();
	}

	/// <summary>
	///     Analyze data set.
	/// </summary>
	public void Analyze()
	{
		// Resets the fields so a repeated Analyze starts from zero, since Sum in particular is
		// accumulated in place.
		Result.Count = 0;
		Result.Min = Result.Max = Result.Range = Result.Mean = Result.Sum = Result.StdDev = Result.Variance = 0;

		double sumOfTwo = 0;
		double prod = 1;
		double inverseSum = 0;
		double[] powData = new double[data.Length];
		for (int i = 0; i < data.Length; i++)
		{
			if (i == 0)
			{
				Result.Min = data[i];
				Result.Max = data[i];
				Result.Mean = data[i];
				Result.Range = 0;
			}
			else
			{
				if (data[i] < Result.Min)
				{
					Result.Min = data[i];
				}

				if (data[i] > Result.Max)
				{
					Result.Max = data[i];
				}
			}

			Result.Sum = Result.Sum + data[i];
			powData[i] = System.Math.Pow(data[i], 2.0);
			sumOfTwo += powData[i];
			prod *= data[i];
			inverseSum += 1.0 / data[i];
		}

		Result.Count = (uint)data.Length;
		double n = Result.Count;
		Result.Mean = Result.Sum / n;
		Result.GeometricMean = System.Math.Pow(prod, 1.0 / n);
		Result.HarmonicMean = 1.0 / (inverseSum / n);
		Result.Range = Result.Max - Result.Min;
		var sumOfError = 0.0;
		var sumOfErrorSquare = 0.0;
		var sumOfErrorCube = 0.0;
		var sumOfErrorForth = 0.0;

		for (var j = 0; j < data.Length; j++)
		{
			var error = data[j] - Result.Mean;
			var errorSquare = error * error;
			var errorCube = errorSquare * error;
			var errorForth = errorCube * error;

			sumOfError += System.Math.Abs(error);
			sumOfErrorSquare += errorSquare;
			sumOfErrorCube += errorCube;
			sumOfErrorForth += errorForth;
		}

		Result.SumOfError = sumOfError;
		Result.SumOfErrorSquare = sumOfErrorSquare;
		// Sample variance with divisor n − 1; StdDev and the skewness loop below both depend on
		// it.
		Result.Variance = sumOfErrorSquare / (Result.Count - 1.0);
		Result.StdDev = System.Math.Sqrt(Result.Variance);
		var cubeSum = 0.0;

		for (var k = 0; k < data.Length; k++)
		{
			cubeSum += System.Math.Pow((data[k] - Result.Mean) / Result.StdDev, 3.0);
		}

		// Adjusted sample skewness: n/((n − 1)(n − 2)) times the sum of cubed standardized
		// deviations.
		Result.Skewness = n / (n - 1.0) / (n - 2.0) * cubeSum;
		var squareSum = System.Math.Pow(sumOfErrorSquare, 2.0);
		// Excess kurtosis from the fourth-moment ratio, with the (n − 2)(n − 3) small-sample
		// correction.
		Result.Kurtosis = (n + 1.0) * n * (n - 1.0) / ((n - 2.0) * (n - 3.0)) * (sumOfErrorForth / squareSum) -
		                  3.0 * System.Math.Pow(n - 1.0, 2.0) / ((n - 2.0) * (n - 3.0));
		// Sorts a copy so the input array keeps its original order.
		SortedData = new double[data.Length];
		data.CopyTo(SortedData, 0);
		Array.Sort(SortedData);
		// Result gets its own copy, so DescriptiveResult.Percentile does not depend on SortedData.
		Result.sortedData = new double[data.Length];

		SortedData.CopyTo(Result.sortedData, 0);
		Result.FirstQuartile = Percentile(SortedData, 25);
		Result.ThirdQuartile = Percentile(SortedData, 75);
		Result.Median = Percentile(SortedData, 50);
		Result.IQR = Percentile(SortedData, 75) - Percentile(SortedData, 25);
	}

	/// <summary>
	///     Using interpolation to calculate percentile.
	/// </summary>
	/// <param name="sortedData">An array of sorted data.</param>
	/// <param name="p">Percent.</param>
	/// <returns>
	///     Return a percentile value based on the method.
	///     For more information please reference:
	///     http://en.wikipedia.org/wiki/Percentile#Definitions
	/// </returns>
	public static double Percentile(IList<double> sortedData, double p)
	{
		if (sortedData == null || sortedData.Count == 0)
		{
			return 0;
		}

		if (sortedData.Count == 1)
		{
			return sortedData[0];
		}

		if (p >= 100.0d)
		{
			return sortedData[sortedData.Count - 1];
		}

		// position only picks between the two branches; the interpolation rank is posFloat =
		// (p/100)(n − 1) + 1. With 1, 2, 3, 4 and p = 25, posFloat is 1.75, lower is 1, upper is
		// 2, and the result is 1.75.
		var position = (sortedData.Count + 1) * p / 100;

		double lower;
		double upper;
		var posFloat = p / 100.0 * (sortedData.Count - 1) + 1;

		if (position >= 1)
		{
			lower = sortedData[(int)System.Math.Floor(posFloat) - 1];
			upper = sortedData[(int)System.Math.Floor(posFloat)];
		}
		else
		{
			lower = sortedData[0];
			upper = sortedData[1];
		}

		if (lower == upper)
		{
			return lower;
		}

		var fraction = posFloat - System.Math.Floor(posFloat);
		var result = lower + fraction * (upper - lower);
		return result;
	}
}

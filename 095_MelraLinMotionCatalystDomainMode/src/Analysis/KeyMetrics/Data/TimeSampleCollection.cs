using System;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;

namespace MelraLin.MotionCatalyst.DomainModel.Analysis.KeyMetrics.Data;

/// <summary>
/// Read-only view over time samples; the binary searches assume the list is sorted by ascending
/// time.
/// </summary>
public sealed class TimeSampleCollection : IReadOnlyList<IMetricTimeSample>
{
	public TimeSampleCollection(List<IMetricTimeSample> samples)
	{
		// The list is held, not copied, so later changes by the caller bypass the time index.
		_samples = samples;
		
		// Build time index for fast lookups
		for (int i = 0; i < _samples.Count; i++)
		{
			// With duplicate timestamps the later index wins in the exact-match index.
			_timeIndex[_samples[i].Time] = i;
		}
	}
    
	private readonly List<IMetricTimeSample> _samples;
	private readonly SortedDictionary<TimeSpan, int> _timeIndex = new();

	/// <summary>
	/// Gets the number of samples in this collection.
	/// </summary>
	public int Count => _samples.Count;

	/// <summary>
	/// Gets the sample at the specified index.
	/// </summary>
	/// <param name="index">The zero-based index.</param>
	/// <returns>The sample at the specified index.</returns>
	public IMetricTimeSample this[int index]
	{
		get
		{
			return _samples[index];
		}
	}

	/// <summary>
	/// Looks up the value at the given timestamp. If there is not an exact value at the requested time, use the nearest sample; on equal distance the left one.
	/// </summary>
	/// <param name="time">The timestamp to look up.</param>
	/// <returns></returns>
	public IQuantity? GetValueAt(TimeSpan time)
	{
		return FindClosestSample(time)?.Value;
	}

	/// <summary>
	/// Gets a contiguous range of samples between the specified time bounds based on expected moment in time, with both boundaries included.
	/// </summary>
	/// <param name="lowerBound">The timestamp of the first sample to be included.</param>
	/// <param name="upperBound">The timestamp of the most recent sample to be included.</param>
	/// <returns></returns>
	public List<IMetricTimeSample> GetSamplesBetween(TimeSpan lowerBound, TimeSpan upperBound)
	{
		// Handle edge cases
		if (_samples.Count == 0 || lowerBound > upperBound)
			return new List<IMetricTimeSample>();
        
		// Check if any samples exist in the time range
		if (upperBound < _samples[0].Time || lowerBound > _samples[^1].Time)
			return new List<IMetricTimeSample>();
        
		// Binary search to find the range
		int leftIndex = BinarySearchLowerBound(lowerBound);
		// Both bounds are inclusive, so a sample exactly at either bound is returned.
		int rightIndex = BinarySearchUpperBound(upperBound);
        
		// Happens when no sample falls inside the bounds, for example between two neighbouring
		// samples.
		if (leftIndex > rightIndex)
			return new List<IMetricTimeSample>();
        
		// Extract the contiguous range
		int rangeSize = rightIndex - leftIndex + 1;
		
		// For very large ranges, use LINQ's optimized ToList()
		if (rangeSize > 50) // Threshold where LINQ might be faster
		{
			return _samples.GetRange(leftIndex, rangeSize).ToList();
		}
		else
		{
			// For small ranges, direct copy is faster
			var result = new List<IMetricTimeSample>(rangeSize);
			// Returns a new list in both branches, so callers may modify the result freely.
			for (int i = leftIndex; i <= rightIndex; i++)
			{
				result.Add(_samples[i]);
			}
			return result;
		}
	}

	private IMetricTimeSample? FindClosestSample(TimeSpan time)
	{
		// Early returns for edge cases
		switch (_samples.Count)
		{
			case 0:
				return null;
			// A single sample is the nearest for any time, so the search is skipped.
			case 1:
				return _samples[0];
		}

		// Try exact match first
		if (_timeIndex.TryGetValue(time, out int exactIndex))
		{
			return _samples[exactIndex];
		}

		// Binary search for insertion point
		return FindNearestUsingBinarySearch(time);
	}

	private IMetricTimeSample? FindNearestUsingBinarySearch(TimeSpan targetTime)
	{
		// Index of the first sample later than targetTime, since exact matches were already
		// handled through the index.
		int insertionPoint = FindInsertionPoint(targetTime);
    
		// Handle boundary cases
		if (insertionPoint <= 0)
			return _samples[0];
        
		// Times past the last sample clamp to it; times before the first clamp to the first.
		if (insertionPoint >= _samples.Count)
			return _samples[^1];
        
		// Compare distances between adjacent samples
		var leftDistance = Math.Abs((targetTime - _samples[insertionPoint - 1].Time).Ticks);
		var rightDistance = Math.Abs((_samples[insertionPoint].Time - targetTime).Ticks);
        
		// Ties go to the earlier sample: with samples at 10 and 20 ms, 15 ms returns the 10 ms
		// sample.
		return leftDistance > rightDistance 
			? _samples[insertionPoint] 
			: _samples[insertionPoint - 1];
	}

	private int FindInsertionPoint(TimeSpan time)
	{
		int left = 0, right = _samples.Count - 1;
        
		while (left <= right)
		{
			int mid = left + ((right - left) >> 1); // Avoid overflow and use bit shift
			int comparison = _samples[mid].Time.CompareTo(time);
            
			switch (comparison)
			{
				case < 0:
					left = mid + 1;
					break;
				case 0:
					return mid;
				default:
					right = mid - 1;
					break;
			}
		}
        
		// When not found, left is where time would be inserted to keep the order.
		return left;
	}
	
	/// <summary>
	/// Index of the first sample at or after lowerBound, or Count when there is none.
	/// </summary>
	private int BinarySearchLowerBound(TimeSpan lowerBound)
	{
		int left = 0, right = _samples.Count - 1, result = _samples.Count;
        
		while (left <= right)
		{
			int mid = left + (right - left) / 2;
			int comparison = _samples[mid].Time.CompareTo(lowerBound);
            
			if (comparison >= 0)
			{
				result = mid;
				right = mid - 1;
			}
			else
			{
				left = mid + 1;
			}
		}
        
		return result;
	}
    
	/// <summary>
	/// Index of the last sample at or before upperBound, or -1 when there is none.
	/// </summary>
	private int BinarySearchUpperBound(TimeSpan upperBound)
	{
		int left = 0, right = _samples.Count - 1, result = -1;
        
		while (left <= right)
		{
			int mid = left + (right - left) / 2;
			int comparison = _samples[mid].Time.CompareTo(upperBound);
            
			if (comparison <= 0)
			{
				result = mid;
				left = mid + 1;
			}
			else
			{
				right = mid - 1;
			}
		}
        
		return result;
	}
	
	public IEnumerator<IMetricTimeSample> GetEnumerator() => _samples.GetEnumerator();
	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

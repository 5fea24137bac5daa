/*
 * Holds a one-dimensional filter kernel as parallel arrays of sample offsets and weights, with
 * value equality based on the array contents. The arrays are stored as passed, not copied, so
 * later changes to them show through the kernel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelraLin.Video.Filtering.Kernels;

public struct FilterKernel1D : IEquatable<FilterKernel1D>
{
    public FilterKernel1D(double[] offsets, double[] weights)
    {
        // Each offset needs exactly one weight; arrays of unequal length throw ArgumentException.
        if (weights.Length != offsets.Length)
        {
            throw new ArgumentException("Offsets and Weights array must be same size");
        }

        Weights = weights;
        Offsets = offsets;
    }

    public double[] Offsets { get; private set; }
    public double[] Weights { get; private set; }

    public bool Equals(FilterKernel1D other)
    {
        // Compares element by element, so two kernels built from separate arrays with equal
        // contents are equal.
        return Weights.AsSpan().SequenceEqual(other.Weights) && Offsets.AsSpan().SequenceEqual(other.Offsets);
    }

    public override bool Equals(object? obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (obj is FilterKernel1D filter1d)
        {
            return Equals(filter1d);
        }
            
        return false;
    }

    public override int GetHashCode()
    {
        // Structural hashes follow the array contents, which keeps them consistent with Equals;
        // multiplying by 397 keeps swapped offset and weight arrays from hashing alike.
        int hashDirection = ((System.Collections.IStructuralEquatable)Offsets).GetHashCode(EqualityComparer<double>.Default);
        int hashKernel = ((System.Collections.IStructuralEquatable)Weights).GetHashCode(EqualityComparer<double>.Default);
        return (hashDirection * 397) ^ hashKernel;
    }

    public override string ToString()
    {
        // Invariant culture keeps the decimal point fixed, e.g. offsets {0,1} and weights
        // {0.5,0.25} print as "O: 0,1 W: 0.5,0.25".
        string offsetParams = string.Join(",", Offsets.Select(f => f.ToString(System.Globalization.CultureInfo.InvariantCulture)));        
        string weightParams = string.Join(",", Weights.Select(f => f.ToString(System.Globalization.CultureInfo.InvariantCulture)));

        return string.Format(System.Globalization.CultureInfo.InvariantCulture,"O: {0} W: {1}", offsetParams, weightParams);
    }
}

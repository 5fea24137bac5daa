using System.Runtime.CompilerServices;
using MelraLin.MotionCatalyst.DomainModel.Types;

namespace MelraLin.Collect.Core.PressurePad;

/// <summary>
/// Represents an island of pressure pad sensors with connected values
/// </summary>
public sealed class PressureIsland : IEquatable<PressureIsland>
{
    /// <summary>
    /// For list-based islands this holds the samples. For compact islands it is only a cache,
    /// filled the first time Samples is read.
    /// </summary>
    private readonly List<CellSample> _samples;

    // Compact array-based representation for performance
    private bool _usesCompactRepresentation;
    /// <summary>
    /// Valid only while _usesCompactRepresentation is true. It holds references to the given
    /// arrays, not copies, so later changes to those arrays show through.
    /// </summary>
    private CompactSampleRepresentation _compactSamples;

    /// <summary>
    /// Equality and hashing use only Id, so two islands with the same Id are equal even if their
    /// samples differ.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Creates an empty pressure island
    /// </summary>
    public PressureIsland()
    {
        _samples = new List<CellSample>();
        _usesCompactRepresentation = false;
    }

    /// <summary>
    /// Creates a pressure island from the given cells
    /// </summary>
    /// <param name="cells">Initial cells list or null for an empty island</param>
    public PressureIsland(List<CellSample> cells)
    {
        // A passed list is used directly, not copied, so later changes to that list change this
        // island.
        _samples = cells ?? new List<CellSample>();
        _usesCompactRepresentation = false;
    }

    /// <summary>
    /// Creates an island using an efficient compact representation
    /// </summary>
    public PressureIsland(int[] values, int[] rows, int[] columns, Length2d[] positions)
    {
        // The four arrays are parallel: index i of each describes the same cell. Count is taken
        // from their length.
        if (values.Length != rows.Length ||
            values.Length != columns.Length ||
            values.Length != positions.Length)
        {
            throw new ArgumentException("Arrays must all have the same length");
        }

        _compactSamples = new CompactSampleRepresentation
        {
            Values = values,
            Rows = rows,
            Columns = columns,
            Positions = positions,
            Count = values.Length
        };

        _usesCompactRepresentation = true;
        // Starts empty and is filled by Samples on demand.
        _samples = new List<CellSample>();
    }

    /// <summary>
    /// Gets a list of samples - efficiently materializes from compact representation if needed
    /// </summary>
    public List<CellSample> Samples
    {
        get
        {
            // The list is only built while the cache is empty, so repeated reads return the same
            // list. Reset clears it, which forces a rebuild from the new arrays.
            if (_usesCompactRepresentation)
            {
                // If _samples was requested, build it only once
                if (_samples.Count == 0 && _compactSamples.Count > 0)
                {
                    for (int i = 0; i < _compactSamples.Count; i++)
                    {
                        _samples.Add(new CellSample(
                            _compactSamples.Rows[i],
                            _compactSamples.Columns[i],
                            _compactSamples.Values[i],
                            _compactSamples.Positions[i]));
                    }
                }

                return _samples;
            }

            return _samples;
        }
    }

    /// <summary>
    /// Converts to compact representation for performance
    /// </summary>
    public void ConvertToCompactRepresentation()
    {
        if (_usesCompactRepresentation) return;

        int count = _samples.Count;
        // An empty island stays list-based, so TryGetCompactData keeps returning false for it.
        if (count == 0) return;

        int[] values = new int[count];
        int[] rows = new int[count];
        int[] columns = new int[count];
        Length2d[] positions = new Length2d[count];

        for (int i = 0; i < count; i++)
        {
            CellSample sample = _samples[i];
            values[i] = sample.Value;
            rows[i] = sample.Row;
            columns[i] = sample.Column;
            positions[i] = sample.CenterPosition;
        }

        _compactSamples = new CompactSampleRepresentation
        {
            Values = values,
            Rows = rows,
            Columns = columns,
            Positions = positions,
            Count = count
        };

        _usesCompactRepresentation = true;
    }

    /// <summary>
    /// Tries to get the compact representation for direct processing
    /// </summary>
    public bool TryGetCompactData(out CompactSampleRepresentation compactData)
    {
        // Callers get the island's own arrays, not copies.
        if (_usesCompactRepresentation)
        {
            compactData = _compactSamples;
            return true;
        }

        compactData = default;
        return false;
    }

    /// <summary>
    /// Resets the island for reuse
    /// </summary>
    internal void Reset(int[] values, int[] rows, int[] columns, Length2d[] positions)
    {
        // Used by the pool to refill a returned island in place. Id is left unchanged.
        if (values.Length != rows.Length ||
            values.Length != columns.Length ||
            values.Length != positions.Length)
        {
            throw new ArgumentException("Arrays must all have the same length");
        }

        _compactSamples = new CompactSampleRepresentation
        {
            Values = values,
            Rows = rows,
            Columns = columns,
            Positions = positions,
            Count = values.Length
        };

        _usesCompactRepresentation = true;
        _samples.Clear();
    }

    /// <summary>
    /// Allows iteration without forcing materialization of objects
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public CellSample GetSample(int index)
    {
        // Compact islands build a new CellSample on each call, while list islands return the
        // stored one. An index at or above Count throws.
        if (_usesCompactRepresentation)
        {
            return new CellSample(
                _compactSamples.Rows[index],
                _compactSamples.Columns[index],
                _compactSamples.Values[index],
                _compactSamples.Positions[index]);
        }

        return _samples[index];
    }

    /// <summary>
    /// Gets the number of samples in this island
    /// </summary>
    public int Count => _usesCompactRepresentation ? _compactSamples.Count : _samples.Count;

    public override bool Equals(object? obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (obj.GetType() != GetType()) return false;
        return Equals((PressureIsland)obj);
    }

    public override int GetHashCode()
    {
        return Id;
    }

    public bool Equals(PressureIsland? other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        return Id == other.Id;
    }

    /// <summary>
    /// Gets the minimum row value across all samples
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int MinRow()
    {
        // An empty island reports 0, the same as an island whose lowest row is 0, so check Count
        // first.
        if (Count == 0) return 0;

        if (_usesCompactRepresentation)
        {
            int min = int.MaxValue;
            for (int i = 0; i < _compactSamples.Count; i++)
            {
                if (_compactSamples.Rows[i] < min)
                    min = _compactSamples.Rows[i];
            }

            return min;
        }

        int minimum = int.MaxValue;
        foreach (CellSample sample in _samples)
        {
            if (sample.Row < minimum)
                minimum = sample.Row;
        }

        return minimum;
    }

    /// <summary>
    /// Gets the maximum row value across all samples
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int MaxRow()
    {
        if (Count == 0) return 0;

        if (_usesCompactRepresentation)
        {
            int max = int.MinValue;
            for (int i = 0; i < _compactSamples.Count; i++)
            {
                if (_compactSamples.Rows[i] > max)
                    max = _compactSamples.Rows[i];
            }

            return max;
        }

        int maximum = int.MinValue;
        foreach (CellSample sample in _samples)
        {
            if (sample.Row > maximum)
                maximum = sample.Row;
        }

        return maximum;
    }

    /// <summary>
    /// Gets the minimum column value across all samples
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int MinColumn()
    {
        if (Count == 0) return 0;

        if (_usesCompactRepresentation)
        {
            int min = int.MaxValue;
            for (int i = 0; i < _compactSamples.Count; i++)
            {
                if (_compactSamples.Columns[i] < min)
                    min = _compactSamples.Columns[i];
            }

            return min;
        }

        int minimum = int.MaxValue;
        foreach (CellSample sample in _samples)
        {
            if (sample.Column < minimum)
                minimum = sample.Column;
        }

        return minimum;
    }

    /// <summary>
    /// Gets the maximum column value across all samples
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int MaxColumn()
    {
        if (Count == 0) return 0;

        if (_usesCompactRepresentation)
        {
            int max = int.MinValue;
            for (int i = 0; i < _compactSamples.Count; i++)
            {
                if (_compactSamples.Columns[i] > max)
                    max = _compactSamples.Columns[i];
            }

            return max;
        }

        int maximum = int.MinValue;
        foreach (CellSample sample in _samples)
        {
            if (sample.Column > maximum)
                maximum = sample.Column;
        }

        return maximum;
    }

    /// <summary>
    /// Executes a callback for each sample in this island without allocating a list
    /// </summary>
    public void ForEachComponents(Action<int /*row*/,int /*col*/,int/*val*/,Length2d/*pos*/> action)
    {
        // Visits samples in storage order without creating CellSample objects in compact form.
        ArgumentNullException.ThrowIfNull(action);

        if (_usesCompactRepresentation)
        {
            for (int i = 0; i < _compactSamples.Count; i++)
            {
                action(
                    _compactSamples.Rows[i], 
                    _compactSamples.Columns[i], 
                    _compactSamples.Values[i], 
                    _compactSamples.Positions[i]
                    );
            }
        }
        else
        {
            foreach (var sample in _samples)
            {
                action(
                    sample.Row, 
                    sample.Column, 
                    sample.Value, 
                    sample.CenterPosition);
            }
        }
    }

    /// <summary>
    /// Compact array-based representation of all samples 
    /// </summary>
    public struct CompactSampleRepresentation
    {
        public int[] Values;        // Sensor values
        public int[] Rows;          // Row indices
        public int[] Columns;       // Column indices
        public Length2d[] Positions; // Center positions
        /// <summary>
        /// Every constructor and Reset in this class set this to the array length.
        /// </summary>
        public int Count;           // Actual number of samples
    }
}

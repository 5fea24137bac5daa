using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

/// <summary>
/// Caches one material per rounded integer value and locks every access to the dictionary.
/// </summary>
public sealed class BillboardVisualCache
{
    // Cache for storing created materials, keyed by value
    private readonly Dictionary<int, MaterialCacheEntry> _materialCache = new Dictionary<int, MaterialCacheEntry>();
    private readonly object _cacheLock = new object();

    // Track if we're dealing with a bounded set (e.g., 0-359)
    private readonly bool _hasValueRange;
    private readonly int _minValue;
    private readonly int _maxValue;

    // Constructor for caches that don't need to track a range
    public BillboardVisualCache() : this(0, 0)
    {
        // The chained constructor has already set this to true, so it is reset here to turn off
        // pre-generation.
        _hasValueRange = false;
    }

    // Constructor for caches that need to track a range for pre-generation
    public BillboardVisualCache(int minValue, int maxValue)
    {
        _minValue = minValue;
        _maxValue = maxValue;
        _hasValueRange = true;
    }

    // Try to get a cached material, or return false
    public bool TryGetMaterial(double numericValue, out MaterialCacheEntry entry)
    {
        // Non-integer values round to even at the midpoint, so 2.5 and 1.5 both map to key 2.
        int key = (int)Math.Round(numericValue);

        lock (_cacheLock)
        {
            return _materialCache.TryGetValue(key, out entry);
        }
    }

    // Add or update a material in the cache
    public void AddOrUpdateMaterial(double numericValue, MaterialCacheEntry entry)
    {
        int key = (int)Math.Round(numericValue);

        lock (_cacheLock)
        {
            _materialCache[key] = entry;
        }
    }

    // Get a material from cache, or create it if not found
    public MaterialCacheEntry GetOrAddMaterial(double numericValue, Func<double, MaterialCacheEntry> valueFactory)
    {
        int key = (int)Math.Round(numericValue);

        lock (_cacheLock)
        {
            if (_materialCache.TryGetValue(key, out var existingEntry))
            {
                return existingEntry;
            }

            // The factory runs while the lock is held, so it must not call back into this cache.
            var newEntry = valueFactory(numericValue);
            _materialCache[key] = newEntry;
            return newEntry;
        }
    }

    // Pre-generate cache entries for all possible values
    public void PreGenerateCache(string suffix, Func<double, string, MaterialCacheEntry> valueFactory)
    {
        if (!_hasValueRange)
        {
            return; // Can't pre-generate without a range
        }

        lock (_cacheLock)
        {
            _materialCache.Clear();

            for (int i = _minValue; i <= _maxValue; i++)
            {
                // Keys are written directly because the values are already integers, and the
                // factory gets the integer as a double.
                var entry = valueFactory(i, suffix);
                _materialCache[i] = entry;
            }
        }
    }

    // Clear the cache
    public void Clear()
    {
        lock (_cacheLock)
        {
            _materialCache.Clear();
        }
    }

    public sealed class MaterialCacheEntry
    {
        public readonly DiffuseMaterial Material;
        public readonly double Width;
        public readonly double Height;

        public MaterialCacheEntry(DiffuseMaterial material, double width, double height)
        {
            // Make sure to clone and freeze material before caching
            if (material != null && material.CanFreeze && !material.IsFrozen)
            {
                material = material.Clone();
                material.Freeze();
            }

            Material = material;
            Width = width;
            Height = height;
        }
    }
}

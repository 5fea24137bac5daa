using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;

/// <summary>
/// Thread-safe cache for <see cref="NumericBillboardVisual3D" /> material entries, keyed by
/// the integer rounding of the displayed value. Owns the per-integer material+size map and
/// the lock guarding it.
/// </summary>
public sealed class BillboardVisualCache
{
   #region Fields
   private readonly int             _minValue;
   private readonly int             _maxValue;
   private readonly bool            _hasValueRange;
   #endregion

   /// <summary>Default constructor; instance starts empty and is filled lazily via
   /// <see cref="GetOrAddMaterial" />.</summary>
   public BillboardVisualCache() => _hasValueRange = false;

   /// <summary>Constructor declaring the full natural value range of the values to cache
   /// (e.g., <c>0..359</c> for an angle), which <see cref="PreGenerateCache" /> fills.</summary>
   public BillboardVisualCache( int minValue, int maxValue )
   {
      _minValue      = minValue;
      _maxValue      = maxValue;
      _hasValueRange = true;
   }

   #region Cache Operations
    /// <summary>Attempts to retrieve a cached material entry for the specified numeric value</summary>
    /// <param name="numericValue">The value whose rounded form is used as the cache key</param>
    /// <param name="entry">The cached entry if found, otherwise <see langword="null" /></param>
    /// <returns><see langword="true" /> if the entry was found in the cache</returns>
    public bool TryGetMaterial ( double numericValue, out MaterialCacheEntry? entry )
   {
      // Keys use Math.Round with banker's rounding, so 2.5 maps to 2 and 3.5 maps to 4. All
      // methods must round the same way or lookups will miss.
      var valueKey = (int)Math.Round( numericValue );
      lock ( _cacheLock ) return _materialCache.TryGetValue( valueKey, out entry );
   }

   /// <summary>Adds or replaces a cached material entry for the specified numeric value</summary>
   /// <param name="numericValue">The value whose rounded form is used as the cache key</param>
   /// <param name="entry">The entry to cache</param>
   public void AddOrUpdateMaterial ( double numericValue, MaterialCacheEntry entry )
   {
      var valueKey = (int)Math.Round( numericValue );
      lock ( _cacheLock ) _materialCache[valueKey] = entry;
   }

   /// <summary>Returns the cached entry for <paramref name="numericValue" /> or, if no entry
   /// is cached at that key, calls <paramref name="valueFactory" /> to produce one and
   /// caches it. Both the lookup and the cache write happen under the cache lock.</summary>
   public MaterialCacheEntry GetOrAddMaterial ( double numericValue, Func<double, MaterialCacheEntry> valueFactory )
   {
      var valueKey = (int)Math.Round( numericValue );
      lock ( _cacheLock )
      {
         if ( _materialCache.TryGetValue( valueKey, out var cached ) ) return cached;

         // The factory runs while the lock is held, so concurrent callers wait rather than
         // building duplicate entries. A factory that re-enters this cache from another thread
         // would deadlock.
         var fresh = valueFactory( numericValue );
         _materialCache[valueKey] = fresh;
         return fresh;
      }
   }

   /// <summary>Eagerly fills the cache for every integer value in the declared
   /// <c>minValue..maxValue</c> range, using <paramref name="valueFactory" /> to build each
   /// entry. No-op if the cache was constructed without a value range (the default
   /// empty-cache constructor). After this returns, every
   /// <see cref="GetOrAddMaterial" /> call within the range hits the cache directly without
   /// invoking the factory.</summary>
   public void PreGenerateCache ( string suffix, Func<double, string, MaterialCacheEntry> valueFactory )
   {
      // Without a declared range there are no bounds to iterate, so the existing contents are left
      // untouched.
      if ( !_hasValueRange ) return;

      lock ( _cacheLock )
      {
         // Clearing first drops entries outside the declared range. Each remaining key is rebuilt,
         // so 0..359 yields exactly 360 entries.
         _materialCache.Clear();

         for ( var value = _minValue; value <= _maxValue; value++ )
         {
            var entry = valueFactory( value, suffix );
            _materialCache[value] = entry;
         }
      }
   }

   /// <summary>Clears all cached entries</summary>
   public void Clear()
   {
      lock ( _cacheLock ) _materialCache.Clear();
   }
   #endregion

   /// <summary>Cached billboard-label material entry, built once per integer rounding of
   /// the displayed value. The material is frozen when possible.</summary>
   public sealed class MaterialCacheEntry
   {
      /// <summary>The 3D diffuse material rendering the value's label image</summary>
      public readonly DiffuseMaterial Material;

      /// <summary>The quad width for this label</summary>
      public readonly double Width;

      /// <summary>The quad height for this label</summary>
      public readonly double Height;

      public MaterialCacheEntry( DiffuseMaterial material, double width, double height )
      {
         // Only unfrozen, freezable materials are cloned and frozen. The caller's instance is
         // never frozen, and the cached copy can be shared across threads and visuals.
         if ( material is { CanFreeze: true, IsFrozen: false } )
         {
            material = (DiffuseMaterial)material.Clone();
            material.Freeze();
         }

         Material = material;
         Width    = width;
         Height   = height;
      }
   }

   #region Private Fields
   private readonly Dictionary<int, MaterialCacheEntry> _materialCache = [];
   private readonly object                              _cacheLock     = new();
   #endregion
}

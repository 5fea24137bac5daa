/*
 * Adds cache-size control to synchronous data-source enumerators by forwarding each
 * ICachingEnumerator member to a wrapped child. SyncCachingDataSourceEnumerator wraps an
 * asynchronous enumerator and passes the calls straight through.
 * SyncCachingDebugLogDataSourceEnumerator wraps a synchronous one and logs each call before and
 * after it reaches the child. Both constructors reject a wrapped enumerator that does not
 * implement ICachingEnumerator, and each member casts ChildEnumerator to that interface.
 */
using System;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// An enumerator that keeps a cache of the items around its current position; the cache can be
  /// resized, trimming from the top by a ratio or down to a given position.
  /// </summary>
  internal interface ICachingEnumerator
  {
    int CacheSize { get; }

    void SetCacheSize( int size );
    void SetCacheSize( int size, double topTrimRatio );
    void SetCacheSize( int size, SourcePosition topTrimLimit );
  }

  internal class SyncCachingDataSourceEnumerator : SyncDataSourceEnumerator, ICachingEnumerator
  {
    internal SyncCachingDataSourceEnumerator(DataSourceEnumeratorBase asyncEnumerator)
      : base(asyncEnumerator)
    {
      // Checked after the base constructor has run; a failing check throws ArgumentException.
      if (!(asyncEnumerator is ICachingEnumerator))
        throw new ArgumentException(@"must implement ICachingEnumerator", "asyncEnumerator");
    }

    public int CacheSize
    {
      get
      {
        // A hard cast: a child lacking the interface makes this throw InvalidCastException rather
        // than return a default.
        return ((ICachingEnumerator)ChildEnumerator).CacheSize;
      }
    }

    public void SetCacheSize(int size)
    {
      ((ICachingEnumerator)ChildEnumerator).SetCacheSize(size);
    }

    public void SetCacheSize(int size, double topTrimRatio)
    {
      ((ICachingEnumerator)ChildEnumerator).SetCacheSize(size, topTrimRatio);
    }

    public void SetCacheSize(int size, SourcePosition topTrimLimit)
    {
      ((ICachingEnumerator)ChildEnumerator).SetCacheSize(size, topTrimLimit);
    }
  }

  internal class SyncCachingDebugLogDataSourceEnumerator : SyncDebugLogDataSourceEnumerator, ICachingEnumerator
  {
    public SyncCachingDebugLogDataSourceEnumerator(ISyncDataSourceEnumerator childEnumerator)
      : base(childEnumerator)
    {
      // The check comes after the base constructors, which have already hooked the child's events
      // and built the log manager.
      CheckEnumerator(childEnumerator);
    }

    public SyncCachingDebugLogDataSourceEnumerator(ISyncDataSourceEnumerator childEnumerator, Action<string> logger) 
      : base(childEnumerator, logger)
    {
      CheckEnumerator(childEnumerator);
    }

    private static void CheckEnumerator(ISyncDataSourceEnumerator childEnumerator)
    {
      if (!(childEnumerator is ICachingEnumerator))
        throw new ArgumentException(string.Format("must implement {0}", typeof(ICachingEnumerator).Name), "childEnumerator");     
    }
    
    public int CacheSize
    {
      get
      {
        // Getter reads are logged too, with the value the child returned.
        int lValue = ((ICachingEnumerator)ChildEnumerator).CacheSize;
        LogManager.LogSingle("CacheSize_get", lValue);
        return lValue;
      }
    }

    public void SetCacheSize(int size)
    {
      // The same label and arguments are logged on both sides of the call, so a before-entry with
      // no after-entry marks a call that threw.
      LogManager.LogBefore("SetCacheSize", size);
      ((ICachingEnumerator)ChildEnumerator).SetCacheSize(size);
      LogManager.LogAfter("SetCacheSize", size);
    }

    public void SetCacheSize(int size, double topTrimRatio)
    {
      LogManager.LogBefore("SetCacheSize", size, topTrimRatio);
      ((ICachingEnumerator)ChildEnumerator).SetCacheSize(size, topTrimRatio);
      LogManager.LogAfter("SetCacheSize", size, topTrimRatio);
    }

    public void SetCacheSize(int size, SourcePosition topTrimLimit)
    {
      LogManager.LogBefore("SetCacheSize", size, topTrimLimit);
      ((ICachingEnumerator)ChildEnumerator).SetCacheSize(size, topTrimLimit);
      LogManager.LogAfter("SetCacheSize", size, topTrimLimit);
    }
  }
}

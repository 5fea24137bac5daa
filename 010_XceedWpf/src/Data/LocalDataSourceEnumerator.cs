using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Keeps a copy of the cache size because the child enumerator may not be a CacheEnumerator.
  /// </summary>
  internal class LocalDataSourceEnumerator : DataSourceEnumeratorBase, ICachingEnumerator
  {
    private int m_cacheSize;
    private readonly CacheEnumerator m_cacheEnumerator;

    internal LocalDataSourceEnumerator( IAsyncEnumerator<DataPath> childEnumerator, IGroupDataHelper dataSourceHelper, GroupHandler groupHandler )
      : base( childEnumerator, null, dataSourceHelper, groupHandler )
    {
      // The result is null when the child is not a CacheEnumerator. In that case sizes are only
      // stored locally.
      m_cacheEnumerator = ( childEnumerator as CacheEnumerator );
    }

    #region ICachingEnumerator Members

    int ICachingEnumerator.CacheSize
    {
      get
      {
        // This explicit implementation is required to get hold on the current cache size.

        return m_cacheSize;
      }
    }

    void ICachingEnumerator.SetCacheSize( int size )
    {
      // This explicit implementation is required to be able to keep track of the CacheSize
      // changes that occur on the encapsulated CacheEnumerator.

      if( m_cacheEnumerator != null )
      {
        m_cacheEnumerator.SetCacheSize( size, this.CurrentPosition );

        // The size is read back because the CacheEnumerator may keep a value other than the one
        // requested.
        m_cacheSize = m_cacheEnumerator.CacheSize;
      }
      else
      {
        m_cacheSize = size;
      }
    }

    void ICachingEnumerator.SetCacheSize( int size, double topTrimRatio )
    {
      // This explicit implementation is required to be able to keep track of the CacheSize
      // changes that occur on the encapsulated CacheEnumerator.

      if( m_cacheEnumerator != null )
      {
        m_cacheEnumerator.SetCacheSize( size, topTrimRatio );

        m_cacheSize = m_cacheEnumerator.CacheSize;
      }
      else
      {
        m_cacheSize = size;
      }
    }

    void ICachingEnumerator.SetCacheSize( int size, SourcePosition topTrimLimit )
    {
      // This explicit implementation is required to be able to keep track of the CacheSize
      // changes that occur on the encapsulated CacheEnumerator.

      if( m_cacheEnumerator != null )
      {
        m_cacheEnumerator.SetCacheSize( size, topTrimLimit );

        m_cacheSize = m_cacheEnumerator.CacheSize;
      }
      else
      {
        m_cacheSize = size;
      }
    }

    #endregion
  }
}

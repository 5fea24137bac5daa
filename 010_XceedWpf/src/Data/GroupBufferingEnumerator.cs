/*
 * Exposes a grouping cache as a peekable enumerator whose cache size can be configured. Create
 * stacks a BufferingEnumerator under a GroupCacheEnumerator and wraps the pair. Peek and the cache
 * members then delegate to that child. Cache calls go through TryGetCachingEnumerator, so they do
 * nothing, or report size 0, when the child is not a GroupCacheEnumerator.
 */
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  internal sealed class GroupBufferingEnumerator : AsyncParentEnumerator<DataPath>, IPeekableEnumerator<DataPath>, ICachingEnumerator
  {
    private GroupBufferingEnumerator( GroupCacheEnumeratorBase childEnumerator )
       : base( childEnumerator )
    {
    }

    /// <summary>
    /// The one dataHelper fills the compare, item, group and context roles, and the cache starts
    /// with size 0.
    /// </summary>
    internal static GroupBufferingEnumerator Create( IAsyncEnumerator<DataPath> childEnumerator, IBufferConfigurable bufferManager, BufferDataHelper dataHelper )
    {
      return new GroupBufferingEnumerator( new GroupCacheEnumerator( new BufferingEnumerator( childEnumerator, bufferManager, dataHelper ), dataHelper, dataHelper, dataHelper, dataHelper, 0 ) );
    }

    #region IPeekableEnumerator<DataPath> members

    /// <summary>
    /// The private constructor only accepts a GroupCacheEnumeratorBase, so this cast always holds.
    /// </summary>
    public PeekResult<DataPath> Peek( PeekParameters parameters )
    {
      return ( (GroupCacheEnumeratorBase)this.ChildEnumerator ).Peek( parameters );
    }

    #endregion

    #region ICachingEnumerator Members

    public int CacheSize
    {
      get
      {
        ICachingEnumerator cachingEnumerator;
        if( !this.TryGetCachingEnumerator( out cachingEnumerator ) )
          return 0;

        return cachingEnumerator.CacheSize;
      }
    }

    public void SetCacheSize( int size )
    {
      ICachingEnumerator cachingEnumerator;
      if( !this.TryGetCachingEnumerator( out cachingEnumerator ) )
        return;

      cachingEnumerator.SetCacheSize( size );
    }

    public void SetCacheSize( int size, double topTrimRatio )
    {
      ICachingEnumerator cachingEnumerator;
      if( !this.TryGetCachingEnumerator( out cachingEnumerator ) )
        return;

      cachingEnumerator.SetCacheSize( size, topTrimRatio );
    }

    public void SetCacheSize( int size, SourcePosition topLimitTrim )
    {
      ICachingEnumerator cachingEnumerator;
      if( !this.TryGetCachingEnumerator( out cachingEnumerator ) )
        return;

      cachingEnumerator.SetCacheSize( size, topLimitTrim );
    }

    /// <summary>
    /// A child that is another GroupCacheEnumeratorBase subclass yields false here.
    /// </summary>
    private bool TryGetCachingEnumerator( out ICachingEnumerator enumerator )
    {
      enumerator = this.ChildEnumerator as GroupCacheEnumerator;
      return ( enumerator != null );
    }

    #endregion
  }
}

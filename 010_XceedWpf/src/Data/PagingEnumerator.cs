/*
 * Base for enumerators that cap each fetch at a page size read from an optional delegate.
 * GetFetchCount turns a requested count into the count actually fetched.
 */
using System;

namespace Xceed.Wpf.Data
{
  internal abstract class PagingEnumerator<T> : AsyncParentEnumerator<T>
  {
    #region Fields

    /// <summary>
    /// Invoked on every GetFetchCount call, so a changed page size applies to the next fetch. When
    /// null, or when it returns zero or less, the fetch count is not capped.
    /// </summary>
    private readonly Func<int> m_pageSize;

    #endregion

    #region Constructors & Destructor

    protected PagingEnumerator( IAsyncEnumerator childEnumerator )
      : base( childEnumerator )
    {
    }

    protected PagingEnumerator( IAsyncEnumerator childEnumerator, Func<int> pageSize )
      : this( childEnumerator )
    {
      m_pageSize = pageSize;
    }

    #endregion Constructors & Destructor

    #region Protected Methods

    protected int GetFetchCount( long expectedFetchCount )
    {
      if( expectedFetchCount == 0 )
        return 0;

      int pageSize = ( m_pageSize != null ) ? m_pageSize.Invoke() : 0;
      if( pageSize <= 0 )
      {
        // With no page size, the request is only clamped to the Int32 range: -5,000,000,000
        // becomes Int32.MinValue.
        return ( expectedFetchCount < 0 )
          ? ( int )Math.Max( expectedFetchCount, Int32.MinValue )
          : ( int )Math.Min( expectedFetchCount, Int32.MaxValue );
      }

      // For example, a page size of 20 and a request of 50 give Math.Min(50, 20) = 20, multiplied
      // by GetUnit(50).
      return ( int )( Math.Min( Math.Abs( expectedFetchCount ), pageSize ) * DataUtils.GetUnit( expectedFetchCount ) );
    }

    #endregion
  }
}

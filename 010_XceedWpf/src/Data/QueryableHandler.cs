/*
 * Abstract base for asynchronous sources backed by an IQueryable. It holds the non-null query and
 * leaves counting to derived classes. The nested ApproximateCountManager keeps a count estimate
 * between lower and upper bounds learned from hints.
 */
using System;
using System.Linq;

namespace Xceed.Wpf.Data
{
  internal abstract class QueryableHandler : SourceHandlerBase, IAsyncHandler
  {
    #region ApproximateCountManager class

    /// <summary>
    /// Starts with an estimate of 1000 and bounds of 0 and int.MaxValue. Each hint tightens one
    /// bound, and AddItemCountHint reports whether the estimate moved.
    /// </summary>
    protected class ApproximateCountManager
    {
      private int m_maxItemCount = int.MaxValue;
      private int m_minItemCount;
      private int m_actualApproximateItemCount = 1000;

      public int ApproximateCount
      {
        get
        {
          return m_actualApproximateItemCount;
        }
      }

      public bool AddItemCountHint( int value, bool isMaximumValue )
      {
        if( isMaximumValue )
        {
          m_maxItemCount = Math.Min( value, m_maxItemCount );
        }
        else
        {
          m_minItemCount = Math.Max( value, m_minItemCount );
        }

        var lastApproximateItemCount = m_actualApproximateItemCount;

        // Doubles the estimate until it reaches the lower bound. From 1000 with a minimum hint of
        // 2500 it goes to 2000, then 4000, and a later maximum hint of 3000 clamps it to 3000.
        // Above int.MaxValue / 2 the minimum is taken instead of doubling, which avoids overflow.
        // Math.Max keeps an estimate clamped to 0 from doubling forever.
        while( lastApproximateItemCount < m_minItemCount )
          lastApproximateItemCount = ( lastApproximateItemCount > int.MaxValue / 2 )
            ? m_minItemCount
            : Math.Max( 1, lastApproximateItemCount ) * 2;

        // The upper bound is applied last, so when the hints conflict the maximum wins.
        lastApproximateItemCount = Math.Min( lastApproximateItemCount, m_maxItemCount );

        if( lastApproximateItemCount != m_actualApproximateItemCount )
        {
          m_actualApproximateItemCount = lastApproximateItemCount;
          return true;
        }
        else
          return false;
      }
    }
    #endregion ApproximateCountManager class

    protected QueryableHandler( IQueryable dataSource )
      : base()
    {
      if( dataSource == null )
        throw new ArgumentNullException( "dataSource" );

      m_dataSource = dataSource;
    }

    public IQueryable QueryableSource
    {
      get
      {
        return m_dataSource;
      }
    }
    private IQueryable m_dataSource;

    public abstract ValueSource ItemCountSource
    {
      get;
    }

    public abstract bool IsFullySynchronized
    {
      get;
    }

    internal abstract void AddItemCountHint( int value, bool isMaximumValue );

    public abstract IAsyncResult BeginGetItemCount( AsyncCallback userCallback, object asyncState );

    public abstract GetCountResult EndGetItemCount( IAsyncResult getCountAsyncResult );
  }
}

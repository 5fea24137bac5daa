/*
 * Collects the data items covered by a set of selection ranges. It walks a data range enumerator
 * built from those ranges and implements IAsyncResult for the caller. Launch starts a loop that
 * pulls items through BeginGetNext/EndGetNext for as long as each call completes synchronously.
 * When a call goes pending, the loop exits, and WorkerMethod later resumes as that call's
 * callback. When a result reports no success, the object marks itself completed, signals any wait
 * handle and invokes the user callback. SelectedItems then holds the items in enumeration order.
 */
using System;
using System.Collections.Generic;
using Xceed.Wpf.Data;
using System.Threading;

namespace Xceed.Wpf.ListBox
{
  internal class SelectedItemsAsyncResult : IAsyncResult
  {
    IDataRangeEnumerator m_enumerator;
    ManualResetEvent m_waitHandle;
    bool m_isCompleted;

    /// <summary>
    /// CompletedSynchronously starts true and is cleared once any enumerator step goes pending. The
    /// enumerator is reset so Launch starts from the first item.
    /// </summary>
    internal SelectedItemsAsyncResult( IEnumerable<SelectionRange> selectionRanges, AsyncCallback asyncCallback, object asyncState, DataSourceWrapper dataSource )
    {
      if( selectionRanges == null )
        throw new ArgumentNullException( "selectionRanges" );
      if( dataSource == null )
        throw new ArgumentNullException( "dataSource" );

      this.AsyncState = asyncState;
      this.AsyncCallback = asyncCallback;
      this.SelectedItems = new List<object>();
      this.IsCompleted = false;
      this.CompletedSynchronously = true;

      // The ranges are converted lazily, as the enumerator pulls them.
      m_enumerator = dataSource.GetDataRangeEnumerator( this.GetDataRangeEnumerator( selectionRanges ) );
      m_enumerator.Reset();
    }

    internal List<object> SelectedItems
    {
      get;
      private set;
    }

    internal AsyncCallback AsyncCallback
    {
      get;
      private set;
    }

    internal void Launch()
    {
      this.WorkerMethod( null );
    }

    /// <summary>
    /// A null argument marks the pass started by Launch. A non-null one is a BeginGetNext callback.
    /// If that call completed synchronously, the loop that issued it already handles the result, so
    /// it returns to avoid adding the item twice. Otherwise the passed result is consumed first,
    /// without issuing a new Begin.
    /// </summary>
    private void WorkerMethod( IAsyncResult asyncResult )
    {
      bool first = false;
      if( asyncResult != null )
      {
        if( asyncResult.CompletedSynchronously )
          return;

        if( !asyncResult.IsCompleted )
          throw new ListBoxInternalException();

        first = true;
      }

      bool canGetNext = true;
      bool success = true;
      do
      {
        if( !first )
          asyncResult = m_enumerator.BeginGetNext( WorkerMethod, null );

        if( asyncResult.IsCompleted )
        {
          var result = m_enumerator.EndGetNext( asyncResult );

          success = result.Success;
          if( success )
            this.SelectedItems.Add( result.Item.LastChild.Data );
        }
        else
        {
          // The pending call will re-enter WorkerMethod through its callback, so this pass stops.
          canGetNext = false;
        }

        first = false;

      } while( canGetNext & success );

      if( !canGetNext )
        this.CompletedSynchronously = false;

      // Only a result without Success ends the work. A pass that stopped on a pending call leaves
      // success true and does not complete.
      if( !success )
      {
        this.IsCompleted = true;

        if( this.AsyncCallback != null )
          this.AsyncCallback( this );
      }
    }

    private IEnumerable<DataRange> GetDataRangeEnumerator( IEnumerable<SelectionRange> selectionRanges )
    {
      foreach( SelectionRange selectionRange in selectionRanges )
      {
        yield return this.ConvertSelectionRange( selectionRange );
      }
    }

    /// <summary>
    /// Selection maps to true and any other type to false. A single item uses one path for both
    /// ends. Otherwise, with neither flag set both bounds are used, with only SelectToEnd set it
    /// runs From the lower bound, with only SelectFromStart set it runs To the upper bound, and
    /// with both set it is All.
    /// </summary>
    private DataRange ConvertSelectionRange( SelectionRange selectionRange )
    {
      DataRangeContext context = selectionRange.DataRangeContext;
      var selectionType = ( selectionRange.SelectionType == SelectionType.Selection );

      if( selectionRange.IsSingleItem )
      {
        var internalPath = selectionRange.StartRangeInfos.TargetPath;
        var startInclusive = selectionRange.StartRangeInfos.IsInclusive;
        var endInclusive = selectionRange.EndRangeInfos.IsInclusive;

        return DataRange.From( selectionType, internalPath, startInclusive, internalPath, endInclusive, context );
      }

      bool lowerBoundIsInclusive;
      var lowerPath = selectionRange.GetLowerBound( out lowerBoundIsInclusive );

      bool upperBoundIsInclusive;
      var upperPath = selectionRange.GetUpperBound( out upperBoundIsInclusive );

      if( selectionRange.SelectFromStart == false && selectionRange.SelectToEnd == false )
        return DataRange.From( selectionType, lowerPath, lowerBoundIsInclusive, upperPath, upperBoundIsInclusive, context );

      if( selectionRange.SelectFromStart == false )
        return DataRange.From( selectionType, lowerPath, lowerBoundIsInclusive, context );

      if( selectionRange.SelectToEnd == false )
        return DataRange.To( selectionType, upperPath, upperBoundIsInclusive, context );

      return DataRange.All( selectionType, context );
    }

    #region IAsyncResult Members

    public object AsyncState
    {
      get;
      private set;
    }

    /// <summary>
    /// The handle is created lazily, already signaled if the work has finished, so a late waiter
    /// does not block.
    /// </summary>
    public WaitHandle AsyncWaitHandle
    {
      get
      {
        if( m_waitHandle == null )
        {
          m_waitHandle = new ManualResetEvent( this.IsCompleted );
        }

        return m_waitHandle;
      }
    }

    public bool CompletedSynchronously
    {
      get;
      private set;
    }

    public bool IsCompleted
    {
      get
      {
        return m_isCompleted;
      }
      private set
      {
        // The handle is set only on the change to true. A handle created afterwards starts
        // signaled through its constructor argument.
        if( value == m_isCompleted )
          return;

        m_isCompleted = value;

        if( m_isCompleted && m_waitHandle != null )
          m_waitHandle.Set();
      }
    }

    #endregion
  }
}

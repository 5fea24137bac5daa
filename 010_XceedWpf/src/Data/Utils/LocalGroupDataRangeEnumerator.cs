using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

namespace Xceed.Wpf.Data.Utils
{
  /// <summary>
  /// Enumerates the items of a set of data ranges when the provider cannot filter them itself:
  /// every item of the grouped and sorted source is read, and kept when the ranges select it. The
  /// ranges apply in order, as for the provider-side enumerator: an inclusive range adds the items
  /// it contains, an exclusive one removes them. The ranges' tests, which may call the user's
  /// filters, run on the dispatcher's thread.
  /// </summary>
  internal sealed class LocalGroupDataRangeEnumerator : DataRangeEnumeratorBase
  {
    private static readonly Guid GetNextCallId = DataUtils.CreateCallId();

    private readonly List<DataRange> m_ranges;
    private readonly Dispatcher m_dispatcher;
    private IAsyncEnumerator<DataPath> m_enumerator;
    private SourcePosition m_currentPosition = SourcePosition.BeforeFirst;
    private bool m_disposed;

    internal LocalGroupDataRangeEnumerator( IEnumerable<DataRange> ranges,
      IEnumerable<GroupDescription> groupDescriptions,
      IEnumerable<SortDescription> sortDescriptions,
      IEnumerable<SortDescription> primaryKeys,
      Type userObjectType,
      Func<GroupHandler, SortingHandler, FilteringHandler, IAsyncEnumerator<DataPath>> enumeratorCreator,
      Func<DataSourceProvider, GroupHandler, SortingHandler, FilteringHandler, IAsyncEnumerator<DataPath>> dataPathEnumeratorCreator,
      Dispatcher dispatcher )
      : base()
    {
      if( enumeratorCreator == null )
        throw new ArgumentNullException( "enumeratorCreator" );

      if( userObjectType == null )
        throw new ArgumentNullException( "userObjectType" );

      m_ranges = ( ranges != null ) ? ranges.ToList() : new List<DataRange>();
      m_dispatcher = dispatcher;

      // With no ranges nothing is selected, so no enumerator is made and the enumeration is empty.
      if( m_ranges.Count > 0 )
      {
        var groupHandler = new GroupHandler();
        groupHandler.GroupCountPolicy = GroupCountPolicy.DoNotHandleCounts;
        foreach( var groupDescription in groupDescriptions )
        {
          groupHandler.GroupDescriptions.Add( groupDescription );
        }

        var sortingHandler = new SortingHandler();
        foreach( var sortDescription in sortDescriptions )
        {
          sortingHandler.SortDescriptions.Add( sortDescription );
        }

        m_enumerator = enumeratorCreator( groupHandler, sortingHandler, new FilteringHandler() );
      }
    }

    protected override bool HasMore
    {
      get
      {
        return !m_disposed && !m_currentPosition.IsAfterLast && ( m_enumerator != null );
      }
    }

    public override void Reset()
    {
      this.CheckState();

      m_currentPosition = SourcePosition.BeforeFirst;
    }

    protected override void Dispose( bool disposing )
    {
      base.Dispose( disposing );

      if( m_enumerator != null )
      {
        m_enumerator.Dispose();
        m_enumerator = null;
      }

      m_currentPosition = SourcePosition.AfterLast;
      m_disposed = true;
    }

    protected override IAsyncResult BeginGetNextCore( AsyncCallback callback, object state )
    {
      var asyncResult = new AsyncResult( LocalGroupDataRangeEnumerator.GetNextCallId, callback, state );
      asyncResult.Start( this.CreateGetNextCall() );

      return asyncResult;
    }

    protected override GetNextResult EndGetNextCore( IAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( LocalGroupDataRangeEnumerator.GetNextCallId );

      return asyncResult.GetCallResult<GetNextResult>() ?? new GetNextResult();
    }

    /// <summary>
    /// Reads the next item; an item the ranges do not select is skipped by reading the one after.
    /// </summary>
    private DependentCall CreateGetNextCall()
    {
      return new DependentCall(
        ( cb, st ) => m_enumerator.BeginJumpMoveAndFetch( new JumpMoveAndFetchParameters( m_currentPosition, 1L, 1 ), cb, st ),
        ( par, iar ) =>
        {
          // A disposal while the call was running ends the enumeration.
          if( m_disposed )
            return new DependentCallResult( new GetNextResult() );

          var result = m_enumerator.EndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar );
          m_currentPosition = result.EndPositionObject;

          if( !this.HasMore )
          {
            m_currentPosition = SourcePosition.AfterLast;
            return new DependentCallResult( new GetNextResult( false, null, true ) );
          }

          DataPath item = ( result.FetchedItems != null ) ? result.FetchedItems.FirstOrDefault() : null;
          if( ( item != null ) && this.IsSelected( item ) )
            return new DependentCallResult( new GetNextResult( true, item, true ) );

          return new DependentCallResult( null, this.CreateGetNextCall() );
        } );
    }

    private bool IsSelected( DataPath item )
    {
      if( ( m_dispatcher != null ) && !m_dispatcher.CheckAccess() )
        return ( bool )m_dispatcher.Invoke( new Func<DataPath, bool>( this.IsSelectedCore ), item );

      return this.IsSelectedCore( item );
    }

    private bool IsSelectedCore( DataPath item )
    {
      bool isSelected = false;
      bool isFirst = true;

      foreach( DataRange range in m_ranges )
      {
        bool contains = range.Contains( item );

        if( isFirst )
        {
          isSelected = range.IsSelectionRangeInclusive ? contains : !contains;
          isFirst = false;
        }
        else if( range.IsSelectionRangeInclusive )
        {
          isSelected = isSelected || contains;
        }
        else
        {
          isSelected = isSelected && !contains;
        }
      }

      return isSelected;
    }
  }
}

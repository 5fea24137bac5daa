/*
 * Wraps a group-aware child enumerator so that, after each jump-move-and-fetch, the group levels
 * found in the fetched paths are decorated with data from the request's group context: the group's
 * item count, its items, and the results of the stat functions selected for it.
 * BeginJumpMoveAndFetch runs the inherited fetch first, then hands its result to
 * HandleGroupContexts, which walks the fetched paths group by group. For each group that needs
 * work it builds a chain of asynchronous steps that share one enumerator of steps, each step's
 * callback returning the next. The last step recurses to find the next group, and the fetch result
 * is returned once the paths are exhausted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  internal class GroupContextEnumerator :
    AsyncParentEnumerator<DataPath>
  {
    /// <summary>
    /// Throws ArgumentNullException when groupHelper is null; the child enumerator goes to the base
    /// class and is read back through GroupEnumerator.
    /// </summary>
    internal GroupContextEnumerator( IGroupEnumerator childEnumerator, IContextualGroupHelper groupHelper )
      : base( childEnumerator )
    {
      if( groupHelper == null )
        throw new ArgumentNullException( "groupHelper" );

      m_groupHelper = groupHelper;
    }

    private IGroupEnumerator GroupEnumerator
    {
      get
      {
        return ( IGroupEnumerator )this.ChildEnumerator;
      }
    }

    /// <summary>
    /// The completion callback passes the request's context and the inherited fetch result to
    /// HandleGroupContexts, whose returned step chain decides when this async result completes.
    /// </summary>
    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      var asyncResult = new JumpMoveAndFetchAsyncResult( JumpMoveAndFetchCallId, userCallback, asyncState, parameters );
      var context = parameters.Context;
      asyncResult.Start( ( cb, st ) => this.BaseBeginJumpMoveAndFetch( parameters, cb, st ), ( par, iar ) => this.HandleGroupContexts( context, this.BaseEndJumpMoveAndFetch( ( JumpMoveAndFetchAsyncResult )iar ) ) );

      return asyncResult;
    }

    /// <summary>
    /// Checks that the async result belongs to this class's BeginJumpMoveAndFetch, matched by
    /// JumpMoveAndFetchCallId, before reading its result.
    /// </summary>
    public override JumpMoveAndFetchResult<DataPath> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult asyncResult )
    {
      asyncResult.ValidateCallEnd( JumpMoveAndFetchCallId );

      return asyncResult.GetCallResult<JumpMoveAndFetchResult<DataPath>>();
    }

    /// <summary>
    /// The flag is set before base disposal so that callbacks completing afterwards see it:
    /// HandleGroupContexts then returns a null result, and the item and stat callbacks store null
    /// data.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      m_disposed = true;
      base.Dispose( disposing );
    }

    /// <summary>
    /// A disposed enumerator or a null result gives a null final result, and an empty fetch is
    /// returned as is. Otherwise the walk starts on the first fetched path at depth 0, which
    /// MoveToNextGroup raises to 1 before looking.
    /// </summary>
    private DependentCallResult HandleGroupContexts( DataSourceContext context, JumpMoveAndFetchResult<DataPath> result )
    {
      if( m_disposed || result == null )
        return new DependentCallResult( null );

      if( result.FetchedItems == null || result.FetchedItems.Count == 0 )
        return new DependentCallResult( result );

      var fetchedItems = result.FetchedItems.GetEnumerator();
      if( !fetchedItems.MoveNext() )
        return new DependentCallResult( null );

      return this.HandleGroupContextsCallback( context, result, fetchedItems, 0 );
    }

    /// <summary>
    /// Handles one group per call and returns the first step of its chain; the last step re-enters
    /// this method with the same enumerator and depth, so groups are processed one after another.
    /// </summary>
    private DependentCallResult HandleGroupContextsCallback( DataSourceContext context, JumpMoveAndFetchResult<DataPath> result, IEnumerator<DataPath> fetchedItems, int currentDepth )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      var groupContext = context.GroupContext;
      var statFunctionsSelector = groupContext.GroupStatFunctionsSelector;
      var includeItemsCount = groupContext.IncludeGroupItemsCount;
      var includeItems = groupContext.IncludeGroupItems;

      // With no selector and neither count nor items requested there is nothing to add, so the
      // paths are not walked.
      if( statFunctionsSelector == null && !includeItemsCount && !includeItems )
        return new DependentCallResult( result );

      DataPath groupPath;
      IEnumerable<StatFunction> statFunctions = null;
      // When only stats are requested, groups whose selector returns null or no functions are
      // skipped.
      do
      {
        if( !this.MoveToNextGroup( ref fetchedItems, ref currentDepth ) )
          return new DependentCallResult( result );

        groupPath = fetchedItems.Current.CreateAncestorOrSamePath( currentDepth );
        if( statFunctionsSelector != null )
        {
          statFunctions = statFunctionsSelector.GetStatFunctions( groupPath );
        }
      } while( !includeItemsCount && !includeItems && ( statFunctions == null || !statFunctions.Any() ) );

      var dataItem = ( GroupDataItem )groupPath.LastChild;
      var contextCallsList = new List<DependentCallResult>();
      IEnumerator<DependentCallResult> contextCalls = null;

      // Assigned further down; the count step's closure reads these variables only when it runs,
      // by which time they are set.
      Func<AsyncCallback, object, IAsyncResult> includeItemsCall = null;
      Func<AsyncResult, IAsyncResult, DependentCallResult> includeItemsCallback = null;

      // The count is fetched even when only items are wanted, because the item fetch uses it as
      // its size.
      if( includeItemsCount || includeItems )
      {
        contextCallsList.Add( new DependentCallResult( null,
          ( cb, st ) => this.GroupEnumerator.BeginGroupItemCount( context, groupPath, cb, st ),
          ( par, iar ) =>
          {
            dataItem.ItemCount = this.GroupEnumerator.EndGroupItemCount( iar );

            // Items are fetched only for a known, exact count; a null or estimated count moves
            // straight to the next step.
            if( includeItems && dataItem.ItemCount != null && !dataItem.ItemCount.IsEstimate )
              return new DependentCallResult( null, includeItemsCall, includeItemsCallback );

            contextCalls.MoveNext();
            return contextCalls.Current;
          } )
        );
      }

      // Starts just before the group's first sort position, moves zero and fetches ItemCount
      // items; a count above Int32.MaxValue makes Convert.ToInt32 throw.
      includeItemsCall = ( cb, st ) =>
      {
        int itemCountValue = Convert.ToInt32( dataItem.ItemCount.Value );
        var startPosition = m_groupHelper.CreateSortPosition( context, groupPath, StartPosition.Before );
        var parameters = new JumpMoveAndFetchParameters( startPosition, 0, itemCountValue, false, context );
        return this.GroupEnumerator.BeginGetBaseItems( parameters, cb, st );
      };

      includeItemsCallback = ( par, iar ) =>
      {
        var result = this.GroupEnumerator.EndGetBaseItems( ( JumpMoveAndFetchAsyncResult )iar );
        if( m_disposed || result == null )
        {
          dataItem.Items = null;
        }
        else
        {
          dataItem.Items = result.FetchedItems;
        }

        contextCalls.MoveNext();
        return contextCalls.Current;
      };

      if( statFunctions != null )
      {
        var parameters = new StatParameters( statFunctions, groupPath, context );
        contextCallsList.Add( new DependentCallResult( null,
          ( cb, st ) => this.BeginGetStatValues( parameters, cb, st ),
          ( par, iar ) =>
          {
            var results = this.EndGetStatValues( iar );
            var names = parameters.StatFunctions.Select( func => func.ResultPropertyName ).ToArray();

            IEnumerable<StatResult> statResults;
            if( m_disposed || results == null )
            {
              // One null result per function keeps the names and results the same length.
              statResults = Enumerable.Repeat<StatResult>( null, names.Length );
            }
            else
            {
              statResults = results.Results;
            }

            dataItem.StatContext = new StatContext( names, statResults );

            contextCalls.MoveNext();
            return contextCalls.Current;
          } )
        );
      }

      // A synchronously completed no-op call whose callback recurses into this method, so the next
      // group's chain is returned through the same step mechanism.
      contextCallsList.Add( new DependentCallResult( null,
        ( cb, st ) =>
        {
          var result2 = new AsyncResult( Guid.Empty, cb, st );
          result2.StartSync( null );
          return result2;
        },
        ( par, iar ) => this.HandleGroupContextsCallback( context, result, fetchedItems, currentDepth ) )
        );

      // contextCalls is set only after every step is listed; each step callback advances this
      // shared enumerator to return its successor.
      contextCalls = contextCallsList.GetEnumerator();
      contextCalls.MoveNext();
      return contextCalls.Current;
    }

    /// <summary>
    /// Example: for a path [group A, group B, raw item], calls from depth 0 return true at depths 1
    /// and 2; the next reaches depth 3, finds a raw item, and moves to the next path at depth 1.
    /// Groups shared by several paths are visited again for each path.
    /// </summary>
    private bool MoveToNextGroup( ref IEnumerator<DataPath> fetchedItems, ref int currentDepth )
    {
      currentDepth++;

      var item = fetchedItems.Current;
      while( currentDepth > item.Depth || !( item[ currentDepth - 1 ] is GroupDataItem ) )
      {
        if( !fetchedItems.MoveNext() )
          return false;

        item = fetchedItems.Current;
        currentDepth = 1;
      }

      return true;
    }

    private static readonly Guid JumpMoveAndFetchCallId = DataUtils.CreateCallId();
    private readonly IContextualGroupHelper m_groupHelper;
    private bool m_disposed;

    #region Base Calls

    /// <summary>
    /// Gives the lambdas in BeginJumpMoveAndFetch the inherited fetch, so they do not re-enter this
    /// class's override.
    /// </summary>
    private JumpMoveAndFetchAsyncResult BaseBeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      return base.BeginJumpMoveAndFetch( parameters, userCallback, asyncState );
    }

    private JumpMoveAndFetchResult<DataPath> BaseEndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult )
    {
      return base.EndJumpMoveAndFetch( jumpMoveAndFetchAsyncResult );
    }

    #endregion

  }
}

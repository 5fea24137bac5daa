/*
 * Wraps another asynchronous enumerator, sending calls on to the child through the parent base
 * class. The count, group-count and jump-move-fetch calls, the IsFullySynchronized property and
 * data-change notifications are logged around that forwarding through one DebugLogManager built in
 * the constructor. Begin calls log their parameters before forwarding. End calls let the base call
 * finish first, so the log shows the values actually returned. Fetched items are flattened into a
 * comma-separated string for the log.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Text;

namespace Xceed.Wpf.Data
{
  internal class AsyncDebugLogEnumerator<T> : AsyncParentEnumerator<T>
  {
    private DebugLogManager m_debugLogManager = null;

    /// <summary>
    /// Without a logger, a no-op delegate is passed on, so this path always gives the log manager a
    /// non-null callback.
    /// </summary>
    public AsyncDebugLogEnumerator( IAsyncEnumerator<T> childEnumerator )
      : this( childEnumerator, ( s ) => { } )
    { }

    public AsyncDebugLogEnumerator( IAsyncEnumerator<T> childEnumerator, Action<string> logger )
      : base( childEnumerator )
    {
      // Reading ChildEnumerator here works because the base constructor has already stored the
      // child; the type's short name labels the log entries.
      string childEnumeratorType = this.ChildEnumerator.GetType().Name;

      // StartsWith rather than equality is needed because a generic type's Name carries an arity
      // suffix (AsyncDebugLogEnumerator`1). When the child is itself such a wrapper, the manager
      // is given a null logger instead of the one passed in.
      if( childEnumeratorType.StartsWith( "AsyncDebugLogEnumerator", StringComparison.Ordinal ) )
      {
        logger = null;
      }

      m_debugLogManager = new DebugLogManager( childEnumeratorType, logger );
    }

    private DebugLogManager LogManager
    {
      get
      {
        return m_debugLogManager;
      }
    }

    public override bool IsFullySynchronized
    {
      get
      {
        this.LogManager.LogBefore( "IsFullySynchronized" );
        // The value is read between the two log calls, so the log shows the request and then its
        // result in order.
        var isFullySynchronized = base.IsFullySynchronized;
        this.LogManager.LogR( "IsFullySynchronized", isFullySynchronized );

        return isFullySynchronized;
      }
    }

    /// <summary>
    /// Returns null for a null collection; otherwise it joins the items' ToString texts with ", ".
    /// For example, items 1, 2, 3 give "1, 2, 3", and an empty collection gives an empty string.
    /// </summary>
    private string SerializeItems( IEnumerable items )
    {
      if( items == null )
        return null;

      StringBuilder text = new StringBuilder();

      bool first = true;
      foreach( object i in items )
      {
        if( ! first )
          text.Append( ", " );

        text.Append( i.ToString() );

        first = false;
      }

      return text.ToString();
    }

    protected override void ChildDataChanged(DataChangedEventArgs args)
    {
      // Logs the change before the base relay raises it to this enumerator's listeners, and logs
      // again after the relay returns.
      LogManager.LogBefore(string.Format("DataChanged_event(Action={0}, NewItem={1}, OldItem={2})", args.Action, args.NewItem, args.OldItem));

      base.ChildDataChanged( args );

      LogManager.LogBefore(string.Format("DataChanged_event (Handling unknown) (Action={0}, NewItem={1}, OldItem={2})", args.Action, args.NewItem, args.OldItem));
    }

    public override JumpMoveAndFetchResult<T> EndJumpMoveAndFetch( JumpMoveAndFetchAsyncResult jumpMoveAndFetchAsyncResult )
    {
      JumpMoveAndFetchResult<T> moveResult = base.EndJumpMoveAndFetch( jumpMoveAndFetchAsyncResult );

      // These defaults show "(null)" when the result carries no end offset or no total count.
      string refPosText = "RefPos=(null)";
      string totalText = "Total=(null)";

      if( moveResult.EndPositionOffset != null )
      {
        // Any reference point other than BeforeFirst is shown as "end"; e.g. a precise offset of 3
        // from BeforeFirst logs "RefPos=(Val=3(precise), From=start)".
        string refPosBoundText = ( moveResult.EndPositionOffset.ReferencePosition == ReferencePoint.BeforeFirst ) ? "start" : "end";
        string estimateText = moveResult.EndPositionOffset.IsEstimate ? "approx" : "precise";

        refPosText = String.Format( "RefPos=(Val={0}({1}), From={2})", moveResult.EndPositionOffset.Value, estimateText, refPosBoundText );
      }

      if( moveResult.TotalCount != null )
      {
        string estimateText = moveResult.TotalCount.IsEstimate ? "approx" : "precise";
        totalText = String.Format( "Total=(Val={0}({1}))", moveResult.TotalCount.Value, estimateText );
      }

      LogManager.LogR( "EndJumpMoveAndFetch", moveResult.Result, moveResult.ActualMoveCount, SerializeItems( moveResult.FetchedItems ), moveResult.EndPositionObject, refPosText, totalText );

      return moveResult;
    }

    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      // Only the source position and the two expected counts are logged, not the callback or the
      // state.
      LogManager.LogBefore( "BeginJumpMoveAndFetch", parameters.SourcePosition, parameters.ExpectedMoveCount, parameters.ExpectedFetchCount );

      return base.BeginJumpMoveAndFetch( parameters, userCallback, asyncState );
    }

    public override CountResult EndCount( IAsyncResult asyncResult )
    {
      CountResult countResult = base.EndCount( asyncResult );
      LogManager.LogR( "EndCount", countResult.Count );

      return countResult;
    }

    public override IAsyncResult BeginCount( CountParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      LogManager.LogBefore( "BeginCount", parameters );

      return base.BeginCount( parameters, userCallback, asyncState );
    }

    public override GroupCountResult EndGroupCount( IAsyncResult asyncResult )
    {
      GroupCountResult countResult = base.EndGroupCount( asyncResult );
      LogManager.LogR( "EndGroupCount", countResult );

      return countResult;
    }

    public override IAsyncResult BeginGroupCount( CountParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      LogManager.LogBefore( "BeginGroupCount", parameters );

      return base.BeginGroupCount( parameters, userCallback, asyncState );
    }
  }
}

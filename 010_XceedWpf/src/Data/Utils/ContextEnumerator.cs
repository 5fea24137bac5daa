/*
 * The constructor subscribes to the source's change notifications when it is given a notifier.
 * Dispose removes that subscription, and the disposed flag then drops any later notifications.
 * Each Begin call, each group expand or collapse, and Peek fill in a missing context by asking the
 * IContextHelper at the moment of the call. Two requests can therefore see different contexts if
 * it changes between them. Each source change is handed to the child chain for the current
 * context, and each change that comes back is raised as a data change.
 */
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Data.Utils
{
  /// <summary>
  /// Top of a synchronous enumerator chain: requests made without a data source context get the
  /// context currently in force (grouping, sorting, filtering), peeks are served by the child when
  /// it can peek and by a synchronous jump otherwise, and the data source's changes are turned into
  /// this chain's data changes.
  /// </summary>
  internal sealed class ContextEnumerator : AsyncParentEnumerator<DataPath>, IPeekableEnumerator<DataPath>
  {
    /// <summary>
    /// May be null; in that case no source change is ever turned into a data change.
    /// </summary>
    private readonly INotifyDataSourceChanged m_dataSourceChanged;
    private readonly IContextHelper m_contextHelper;
    /// <summary>
    /// Set by Dispose. It stops a second unsubscribe and makes notifications that arrive later be
    /// ignored.
    /// </summary>
    private bool m_disposed;

    internal ContextEnumerator( IAsyncEnumerator<DataPath> childEnumerator, INotifyDataSourceChanged dataSourceChanged, IContextHelper contextHelper, GroupHandler groupHandler )
      : base( childEnumerator )
    {
      if( childEnumerator == null )
        throw new ArgumentNullException( "childEnumerator" );

      if( contextHelper == null )
        throw new ArgumentNullException( "contextHelper" );

      if( groupHandler == null )
        throw new ArgumentNullException( "groupHandler" );

      m_contextHelper = contextHelper;
      m_dataSourceChanged = dataSourceChanged;

      // The subscription keeps this enumerator reachable from the notifier until Dispose removes
      // it.
      if( m_dataSourceChanged != null )
        m_dataSourceChanged.DataSourceChanged += this.OnDataSourceChanged;
    }

    /// <summary>
    /// The helper is asked on every call rather than cached, so each request uses the context in
    /// force when it is made.
    /// </summary>
    private DataSourceContext GetCurrentContext()
    {
      return m_contextHelper.GetContext();
    }

    /// <summary>
    /// The parameters are rebuilt with the context rather than modified in place; a request that
    /// already carries a context passes through unchanged.
    /// </summary>
    public override IAsyncResult BeginCount( CountParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      if( parameters.Context == null )
        parameters = new CountParameters( parameters.StartPosition, parameters.TargetGroup, this.GetCurrentContext() );

      return base.BeginCount( parameters, userCallback, asyncState );
    }

    public override IAsyncResult BeginGroupCount( CountParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      if( parameters.Context == null )
        parameters = new CountParameters( parameters.StartPosition, parameters.TargetGroup, this.GetCurrentContext() );

      return base.BeginGroupCount( parameters, userCallback, asyncState );
    }

    /// <summary>
    /// The rebuilt parameters keep the same functions and target path.
    /// </summary>
    public override IAsyncResult BeginGetStatValues( StatParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      if( parameters.Context == null )
        parameters = new StatParameters( parameters.StatFunctions, parameters.TargetPath, this.GetCurrentContext() );

      return base.BeginGetStatValues( parameters, userCallback, asyncState );
    }

    /// <summary>
    /// CreateWithNewContext keeps the jump's other settings and only supplies the context.
    /// </summary>
    public override JumpMoveAndFetchAsyncResult BeginJumpMoveAndFetch( JumpMoveAndFetchParameters parameters, AsyncCallback userCallback, object asyncState )
    {
      if( parameters.Context == null )
        parameters = parameters.CreateWithNewContext( this.GetCurrentContext() );

      return base.BeginJumpMoveAndFetch( parameters, userCallback, asyncState );
    }

    /// <summary>
    /// The expand and collapse calls below replace only a null context; a context the caller gives
    /// is passed on as is.
    /// </summary>
    public override bool ExpandGroups( DataSourceContext context )
    {
      return base.ExpandGroups( context ?? this.GetCurrentContext() );
    }

    public override DataPath ExpandGroup( DataSourceContext context, DataPath group )
    {
      return base.ExpandGroup( context ?? this.GetCurrentContext(), group );
    }

    public override bool CollapseGroups( DataSourceContext context )
    {
      return base.CollapseGroups( context ?? this.GetCurrentContext() );
    }

    public override DataPath CollapseGroup( DataSourceContext context, DataPath group )
    {
      return base.CollapseGroup( context ?? this.GetCurrentContext(), group );
    }

    public PeekResult<DataPath> Peek( PeekParameters parameters )
    {
      if( parameters.Context == null )
        parameters = new PeekParameters( parameters.SourcePosition, parameters.ExpectedSkipCount, parameters.ExpectedPeekCount, parameters.ApproximateSkip, this.GetCurrentContext() );

      // A child that can peek gets the parameters with the context already filled in, so it works
      // against the same context.
      IPeekableEnumerator<DataPath> peekableChild = this.ChildEnumerator as IPeekableEnumerator<DataPath>;
      if( peekableChild != null )
        return peekableChild.Peek( parameters );

      long? actualSkipCount;
      ICollection<DataPath> peekedItems;
      SourcePosition endPosition;
      RelativeOffset endPositionOffset;
      EstimateInt64 totalCount;

      // Otherwise the peek becomes a jump-move-and-fetch whose results come back as out values.
      // The call therefore completes before the result below is built.
      this.ChildEnumerator.SyncJumpMoveAndFetch( parameters.ConvertToJumpMoveAndFetchParameters(), out actualSkipCount, out peekedItems, out endPosition, out endPositionOffset, out totalCount );

      // The requested position, skip and counts are returned next to what the jump actually did,
      // so a caller can compare the expected skip with the actual one.
      return new PeekResult<DataPath>( parameters.SourcePosition, parameters.ApproximateSkip, parameters.ExpectedSkipCount, parameters.ExpectedPeekCount, actualSkipCount, peekedItems, endPosition, endPositionOffset, totalCount );
    }

    protected override void Dispose( bool disposing )
    {
      // The unsubscribe happens only when disposing is true and has not happened before; a second
      // Dispose does not unsubscribe again.
      if( disposing && !m_disposed && ( m_dataSourceChanged != null ) )
        m_dataSourceChanged.DataSourceChanged -= this.OnDataSourceChanged;

      // The flag is set even when disposing is false, so later notifications are still dropped.
      m_disposed = true;
      base.Dispose( disposing );
    }

    /// <summary>
    /// The changed properties with their old values where known (UnsetValue: unknown).
    /// </summary>
    private static ItemChangedInfo CreateItemChangedInfo( ItemChangedDescription description )
    {
      // With no changed properties, the info carries only the item.
      if( description.ChangedProperties.Count == 0 )
        return new ItemChangedInfo( description.Item );

      var updatedProperties = new List<string>();
      var oldPropertyValues = new Dictionary<string, object>();

      foreach( PropertyChangedDescription changedProperty in description.ChangedProperties )
      {
        updatedProperties.Add( changedProperty.PropertyName );

        // Compared by reference with the UnsetValue marker. For example, property A with old value
        // 3 and property B with no old value give updated names [A, B] and old values {A: 3}.
        if( changedProperty.OldValue != PropertyChangedDescription.UnsetValue )
          oldPropertyValues.Add( changedProperty.PropertyName, changedProperty.OldValue );
      }

      // When no old value is known, the constructor without an old-values dictionary is used
      // instead of passing an empty one.
      return ( oldPropertyValues.Count > 0 )
        ? new ItemChangedInfo( description.Item, updatedProperties, oldPropertyValues )
        : new ItemChangedInfo( description.Item, updatedProperties );
    }

    /// <summary>
    /// Each change the chain makes of the data source's change becomes the matching data change:
    /// added, removed, replaced (paired by index), changed or reset.
    /// </summary>
    private void OnDataSourceChanged( object sender, DataSourceChangedEventArgs e )
    {
      // Drops a notification that arrives after disposal.
      if( m_disposed )
        return;

      // The child chain may turn one source change into several changes or into none; null entries
      // are skipped.
      foreach( DataSourceChangedEventArgs args in this.ChildEnumerator.TransformDataSourceChangedEventArgs( this.GetCurrentContext(), e ) )
      {
        if( args == null )
          continue;

        switch( args.Action )
        {
          case DataSourceChangedAction.Add:
            foreach( object item in args.NewItems )
              this.RaiseDataAdd( item );
            break;

          case DataSourceChangedAction.Remove:
            // Each removed item raises its own event, in the order of OldItems.
            foreach( object item in args.OldItems )
              this.RaiseDataRemoved( item, null, null );
            break;

          case DataSourceChangedAction.Replace:
            // Items are paired by index, so the two counts must match. For example, 2 new items
            // against 3 old ones throws before any replacement of that change is raised, although
            // changes handled earlier in the loop have already raised their events.
            if( args.NewItems.Count != args.OldItems.Count )
              throw new ArgumentException( "The new item count is different than the old item count.", "e" );

            for( int i = 0; i < args.NewItems.Count; i++ )
            {
              this.RaiseDataReplaced( args.OldItems[ i ], args.NewItems[ i ] );
            }
            break;

          case DataSourceChangedAction.ItemChanged:
            foreach( ItemChangedDescription description in args.ItemsChanged )
            {
              this.RaiseDataItemChanged( ContextEnumerator.CreateItemChangedInfo( description ) );
            }
            break;

          case DataSourceChangedAction.Reset:
            this.RaiseDataReset();
            break;

          default:
            // An action not listed above stops the loop with an exception; events for changes
            // already handled stay raised.
            throw new DataInternalException();
        }
      }
    }
  }
}

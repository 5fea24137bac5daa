/*
 * Keeps the grouping setup: the ordered group descriptions, a per-level collection built over them
 * that tracks collapsed groups, and the selectors that supply headers, footers and statistics for
 * a group path. Changes in the level collection are re-raised as a GroupingChanged source change,
 * and its expansion events are forwarded with this handler as sender. It also answers questions
 * about data paths, such as how many leading group items a path has. It can also produce async
 * enumerators that turn a group's headers or footers into child data paths.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Xceed.Wpf.Data
{
  internal class GroupHandler : HandlerBase
  {
    #region Constructors

    internal GroupHandler()
      : base()
    {
      // m_groupDescriptions is set by its field initializer, which runs before this constructor
      // body, so the level collection receives the live description list and not null.
      m_groupCollections = new GroupLevelCollection( m_groupDescriptions );

      // These three subscriptions are the only way grouping and expansion changes in the level
      // collection reach this handler's own listeners.
      m_groupCollections.CollectionChanged += new NotifyCollectionChangedEventHandler( this.OnGroupCollectionsCollectionChanged );
      m_groupCollections.ExpansionChanging += new EventHandler<ExpansionChangedEventArgs>( this.OnGroupCollectionsExpansionChanging );
      m_groupCollections.ExpansionChanged += new EventHandler<ExpansionChangedEventArgs>( this.OnGroupCollectionsExpansionChanged );
    }

    #endregion Constructors

    #region Internal properties

    internal IGroupHeadersFootersSelector GroupHeadersFootersSelector
    {
      get;
      set;
    }

    internal IGroupStatFunctionsSelector GroupStatFunctionsSelector
    {
      get;
      set;
    }

    internal ObservableCollection<GroupDescription> GroupDescriptions
    {
      get
      {
        return m_groupDescriptions;
      }
    }

    internal GroupLevelCollection GroupCollections
    {
      get
      {
        return m_groupCollections;
      }
    }

    internal GroupCountPolicy GroupCountPolicy
    {
      get
      {
        return m_groupCountPolicy;
      }
      set
      {
        m_groupCountPolicy = value;
        // No other methods are to be called on the enumerators.
      }
    }

    internal bool IncludeGroupItems
    {
      get
      {
        return m_includeGroupItems;
      }
      set
      {
        m_includeGroupItems = value;
      }
    }

    internal bool IncludeGroupItemsCount
    {
      get
      {
        return m_includeGroupItemsCount;
      }
      set
      {
        m_includeGroupItemsCount = value;
      }
    }

    /// <summary>
    /// With no selector or no group description the answer is false without asking the selector
    /// anything.
    /// </summary>
    internal bool AnyHeaderFooter
    {
      get
      {
        if( ( this.GroupHeadersFootersSelector == null )
        || ( this.GroupDescriptions.Count == 0 ) )
        {
          return false;
        }
        else
        {
          // Level i is probed with a path of i + 1 wildcard group items. With two descriptions it
          // asks about [Any] and then [Any, Any], and it stops at the first level that reports
          // headers or footers.
          for( int i = 0; i < this.GroupDescriptions.Count; i++ )
          {
            var dataItems = Enumerable.Repeat( GroupDataItem.Any, i + 1 ).ToArray();

            var dataPath = new DataPath( dataItems );

            if( ( this.GroupHeadersFootersSelector.HasHeaders( dataPath ) )
              || ( this.GroupHeadersFootersSelector.HasFooters( dataPath ) ) )
            {
              return true;
            }
          }

          return false;
        }
      }
    }

    /// <summary>
    /// A level whose AnyCollapsedGroup is null falls back to IsCollapsedByDefault, so a level that
    /// collapses by default counts as collapsed even with no explicit state.
    /// </summary>
    internal bool AnyCollapsedGroup
    {
      get
      {
        return ( m_groupCollections.Any( collection => collection.AnyCollapsedGroup
          ?? collection.IsCollapsedByDefault ) );
      }
    }

    internal IEnumerable<string> PropertyNames
    {
      get
      {
        return GroupDescriptions.GetPropertyNames();
      }
    }

    #endregion Internal properties

    #region Internal events

    internal event EventHandler<ExpansionChangedEventArgs> ExpansionChanging;

    private void RaiseExpansionChanging( ExpansionChangedEventArgs e )
    {
      if( this.ExpansionChanging != null )
      {
        this.ExpansionChanging( this, e );
      }
    }

    internal event EventHandler<ExpansionChangedEventArgs> ExpansionChanged;

    private void RaiseExpansionChanged( ExpansionChangedEventArgs e )
    {
      if( this.ExpansionChanged != null )
      {
        this.ExpansionChanged( this, e );
      }
    }

    #endregion Internal events

    #region Internal methods

    internal bool IsCollapsed( DataPath groupPath )
    {
      return m_groupCollections.IsCollapsedAtTargetLevel( groupPath, groupPath.Depth );
    }

    /// <summary>
    /// Trims a path to its leading run of group items. For [group A, group B, item] the grouping
    /// depth is 2, and the ancestor path [group A, group B] is returned. A path made only of
    /// groups, or an empty one, comes back as the same instance.
    /// </summary>
    internal DataPath GetGroupingPath( DataPath completePath )
    {
      var groupingDepth = this.GetGroupingDepth( completePath );

      if( groupingDepth != completePath.Depth )
      {
        return completePath.CreateAncestorPath( groupingDepth );
      }
      else
      {
        return completePath;
      }
    }

    /// <summary>
    /// Counts the group items before the first entry that is not a group. The loop variable lives
    /// outside the loop, so the break position is the result, and a path made only of groups yields
    /// its full depth.
    /// </summary>
    internal int GetGroupingDepth( DataPath completePath )
    {
      if( completePath == null )
        throw new ArgumentNullException( "completePath" );

      int i = 0;

      for( ; i < completePath.Depth; i++ )
      {
        if( !( completePath[ i ] is GroupDataItem ) )
          break;
      }

      return i;
    }

    internal int GetCollapsedDepth( DataPath path )
    {
      return m_groupCollections.GetCollapsedDepth( path );
    }

    internal IAsyncEnumerator<DataPath> GetHeadersDataPathEnumerator( DataPath groupPath )
    {
      return ConvertEnumerator( groupPath, HeaderFooterType.Header, this.GetHeadersFootersEnumerator( groupPath, true ) );
    }

    internal IAsyncEnumerator<DataPath> GetFootersDataPathEnumerator( DataPath groupPath )
    {
      return ConvertEnumerator( groupPath, HeaderFooterType.Footer, this.GetHeadersFootersEnumerator( groupPath, false ) );
    }

    private IAsyncEnumerator<DataPath> ConvertEnumerator( DataPath groupPath, HeaderFooterType headerType, IAsyncEnumerator<object> objectHeadersFootersEnum )
    {
      return new GroupHandler.HeaderFooterEnumerator( objectHeadersFootersEnum, groupPath, headerType );
    }

    /// <summary>
    /// The path must end at a group item. With no selector, or a selector returning null, an empty
    /// list is used; otherwise the sequence is copied with ToList, so the enumerator works on a
    /// snapshot taken at this call.
    /// </summary>
    private IAsyncEnumerator<object> GetHeadersFootersEnumerator( DataPath groupPath, bool headers )
    {
      if( groupPath == null )
        throw new ArgumentNullException( "groupPath" );

      if( !( groupPath.LastChild is GroupDataItem ) )
        throw new ArgumentException( "path must refer to a group", "groupPath" );

      IEnumerable<object> enumerable = null;

      if( this.GroupHeadersFootersSelector != null )
      {
        if( headers )
        {
          enumerable = this.GroupHeadersFootersSelector.GetHeaders( groupPath );
        }
        else
        {
          enumerable = this.GroupHeadersFootersSelector.GetFooters( groupPath );
        }
      }

      return new SyncToAsyncEnumerator<object>( new LocalListEnumerator<object>( ( enumerable == null ) ? new List<object>() : enumerable.ToList() ) );
    }

    /// <summary>
    /// Maps each raw header or footer object to a child path of the group by wrapping it in a
    /// HeaderFooterDataItem tagged with its type. It maps back by unwrapping the last item of the
    /// path.
    /// </summary>
    private class HeaderFooterEnumerator : ConversionEnumerator<object, DataPath>
    {
      private readonly DataPath n_groupPath;
      private readonly HeaderFooterType n_type;

      internal HeaderFooterEnumerator( IAsyncEnumerator childEnumerator, DataPath groupPath, HeaderFooterType headerType )
        : base( childEnumerator )
      {
        if( groupPath == null )
          throw new ArgumentNullException( "groupPath" );

        n_groupPath = groupPath;
        n_type = headerType;
      }

      protected override DataPath Convert( DataSourceContext context, object value )
      {
        return n_groupPath.CreateChildPath( new HeaderFooterDataItem( value, n_type ) );
      }

      protected override object ConvertBack( DataSourceContext context, DataPath value )
      {
        // Expects a path ending in a HeaderFooterDataItem, as Convert produces.
        return ( value.LastChild as HeaderFooterDataItem ).Data;
      }
    }
    #endregion Internal methods

    #region Private fields
    private readonly ObservableCollection<GroupDescription> m_groupDescriptions
      = new ObservableCollection<GroupDescription>();
    private readonly GroupLevelCollection m_groupCollections;
    private GroupCountPolicy m_groupCountPolicy;
    private bool m_includeGroupItems;
    private bool m_includeGroupItemsCount;
    #endregion Private fields

    #region Private methods

    /// <summary>
    /// Every kind of change in the level collection is reported the same way, as a grouping change.
    /// </summary>
    private void OnGroupCollectionsCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      this.RaiseSourceChanged( new SourceChangedEventArgs( SourceChangedType.GroupingChanged ) );
    }

    private void OnGroupCollectionsExpansionChanging( object sender, ExpansionChangedEventArgs e )
    {
      this.RaiseExpansionChanging( e );
    }

    private void OnGroupCollectionsExpansionChanged( object sender, ExpansionChangedEventArgs e )
    {
      this.RaiseExpansionChanged( e );
    }

    #endregion Private methods
  }
}

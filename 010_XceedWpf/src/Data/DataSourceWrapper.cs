/*
 * Presents a DataSource through a narrower facade. Most members forward directly to the wrapped
 * source. SourceChanged and ExpansionChanged are re-raised with the wrapper as sender. The wrapper
 * subscribes to the source only while at least one handler is attached. It also builds DataPaths
 * from object arrays and answers group expansion questions through the source's collapsed-group
 * collections. ConvertIfNeeded is the entry point that wraps a raw DataSource handed in as an
 * items source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;

namespace Xceed.Wpf.Data
{
  internal class DataSourceWrapper
  {
    private IDataSourceWrapperHelper m_dataSourceWrapperHelper;
    private DataSource m_dataSource;
    /// <summary>
    /// Combined subscriber delegates; null means the wrapper is not currently attached to the
    /// source's event.
    /// </summary>
    private EventHandler<SourceChangedEventArgs> m_sourceChangedHandler;
    private EventHandler<ExpansionChangedEventArgs> m_expansionChangedHandler;

    internal DataSourceWrapper( DataSource dataSource )
    {
      if( dataSource == null )
        throw new ArgumentNullException( "dataSource" );

      m_dataSource = dataSource;
    }

    public DataSourceWrapper( Dispatcher dispatcher, DataSourceProvider provider )
      : this( new DataSource( dispatcher, provider ) )
    {
    }

    public event EventHandler<SourceChangedEventArgs> SourceChanged
    {
      // The first subscriber attaches the wrapper to the source. Removal creates a new delegate
      // for the same target and method, which compares equal, so detaching works.
      add
      {
        if( m_sourceChangedHandler == null )
          m_dataSource.SourceChanged += new EventHandler<SourceChangedEventArgs>( this.OnSourceChanged );

        m_sourceChangedHandler = (EventHandler<SourceChangedEventArgs>)Delegate.Combine( m_sourceChangedHandler, value );
      }

      remove
      {
        m_sourceChangedHandler = (EventHandler<SourceChangedEventArgs>)Delegate.Remove( m_sourceChangedHandler, value );

        // Detaches only when the last subscriber is gone, so the source does not keep the wrapper
        // alive for no listeners.
        if( m_sourceChangedHandler == null )
          m_dataSource.SourceChanged -= new EventHandler<SourceChangedEventArgs>( this.OnSourceChanged );
      }
    }

    public event EventHandler<ExpansionChangedEventArgs> ExpansionChanged
    {
      add
      {
        // Same on-demand attach and detach scheme as SourceChanged.
        if( m_expansionChangedHandler == null )
          m_dataSource.ExpansionChanged += new EventHandler<ExpansionChangedEventArgs>( this.OnExpansionChanged );

        m_expansionChangedHandler = (EventHandler<ExpansionChangedEventArgs>)Delegate.Combine( m_expansionChangedHandler, value );
      }

      remove
      {
        m_expansionChangedHandler = (EventHandler<ExpansionChangedEventArgs>)Delegate.Remove( m_expansionChangedHandler, value );

        if( m_expansionChangedHandler == null )
          m_dataSource.ExpansionChanged -= new EventHandler<ExpansionChangedEventArgs>( this.OnExpansionChanged );
      }
    }

    public Type ElementType
    {
      get
      {
        return m_dataSource.ElementType;
      }
    }

    public DataSourceProvider Provider
    {
      get
      {
        return m_dataSource.Provider;
      }
    }

    protected DataSource DataSource
    {
      get
      {
        return m_dataSource;
      }
    }

    /// <summary>
    /// Created lazily on first access and then cached; it wraps the source's DataHelper captured at
    /// that moment.
    /// </summary>
    internal IDataSourceWrapperHelper DataHelper
    {
      get
      {
        if( m_dataSourceWrapperHelper == null )
        {
          m_dataSourceWrapperHelper = new DataSourceWrapperDataHelper( m_dataSource.DataHelper );
        }

        return m_dataSourceWrapperHelper;
      }
    }

    internal IEnumerable<SortDescription> PrimaryKeyInfo
    {
      get
      {
        return m_dataSource.PrimaryKeyInfo;
      }
    }

    public Predicate<object> Filter
    {
      get
      {
        return m_dataSource.Filter;
      }
      set
      {
        m_dataSource.Filter = value;
      }
    }

    public FilterExpressionBase FilterExpression
    {
      get
      {
        return m_dataSource.FilterExpression;
      }
      set
      {
        m_dataSource.FilterExpression = value;
      }
    }

    /// <summary>
    /// Returns a snapshot array, so later sort changes are not reflected in it.
    /// </summary>
    public SortDescription[] AppliedSortDescriptions
    {
      get
      {
        return m_dataSource.CurrentSortOrder.ToArray();
      }
    }

    public SortDescriptionCollection SortDescriptions
    {
      get
      {
        return m_dataSource.SortDescriptions;
      }
    }

    public ObservableCollection<GroupDescription> GroupDescriptions
    {
      get
      {
        return m_dataSource.GroupDescriptions;
      }
    }

    internal bool IsPrimaryKeyVolatile
    {
      get
      {
        return m_dataSource.IsPrimaryKeyVolatile;
      }
    }

    public IGroupHeadersFootersSelector GroupHeadersFootersSelector
    {
      get
      {
        return m_dataSource.GroupHeadersFootersSelector;
      }
      set
      {
        m_dataSource.GroupHeadersFootersSelector = value;
      }
    }

    public IGroupStatFunctionsSelector GroupStatFunctionsSelector
    {
      get
      {
        return m_dataSource.GroupStatFunctionsSelector;
      }
      set
      {
        m_dataSource.GroupStatFunctionsSelector = value;
      }
    }

    public DataPath CreateDataPathForObject( object item )
    {
      if( item == null )
        throw new ArgumentNullException( "item" );

      // Conversion is delegated to the source helper's DeepConvert.
      return m_dataSource.DataHelper.DeepConvert( item );
    }

    /// <summary>
    /// Each element below the group count becomes a GroupDataItem, and the element after the last
    /// group goes through UserObjectConverter. For example, with two groups,
    /// {"East","Retail",order} gives [group, group, converted order]. With {"East"} alone, the path
    /// holds one group item. Arrays longer than the group count plus one are rejected.
    /// </summary>
    public DataPath CreateDataPathForArray( object[] array )
    {
      if( array == null )
        throw new ArgumentNullException( "array" );

      if( array.Rank != 1 )
        throw new ArgumentException( "The specified array must be unidimensional.", "array" );

      int arrayLength = array.Length;

      if( arrayLength == 0 )
        throw new ArgumentException( "The specified array cannot be empty.", "array" );

      int groupDescriptorsCount = m_dataSource.GroupDescriptions.Count;

      if( arrayLength > ( groupDescriptorsCount + 1 ) )
        throw new ArgumentException( "The specified array contains more elements than the maximum depth of DataPath.", "array" );

      DataItem[] path = new DataItem[ arrayLength ];

      for( int i = 0; i < arrayLength; i++ )
      {
        DataItem dataItem = null;

        if( i < groupDescriptorsCount )
        {
          dataItem = new GroupDataItem( array[ i ] );
        }
        else
        {
          dataItem = m_dataSource.UserObjectConverter( array[ i ] );
        }

        path[ i ] = dataItem;
      }

      return new DataPath( path );
    }

    public object GetDataObjectPropertyValue( string propertyName, DataItem referenceObject )
    {
      return m_dataSource.GetDataObjectPropertyValue( propertyName, referenceObject );
    }

    public DataSourceEnumeratorWrapper GetSyncDataEnumerator()
    {
      return new DataSourceEnumeratorWrapper( m_dataSource.GetSyncDataEnumerator() );
    }

    public void InvalidateData()
    {
      m_dataSource.InvalidateData();
    }

    public void InvalidateDataPath( DataPath dataPath )
    {
      m_dataSource.InvalidateDataPath( dataPath );
    }

    public IEnumerable<FilterOperator> GetSupportedFilterOperators( Type dataType )
    {
      return m_dataSource.GetSupportedFilterOperators( dataType );
    }

    public bool IsGroupPath( DataPath dataPath )
    {
      return m_dataSource.GroupHelper.IsGroupPath( dataPath );
    }

    /// <summary>
    /// level is zero-based here; the collapsed collections are queried with level + 1.
    /// </summary>
    public bool IsGroupExpanded( int level, DataPath group )
    {
      return !m_dataSource.CollapsedGroupCollections.IsCollapsedAtTargetLevel( group, level + 1 );
    }

    /// <summary>
    /// A collapsed depth of 0 is reported as -1; any other value passes through unchanged.
    /// </summary>
    public int GetCollapsedDepth( DataPath path )
    {
      int res = m_dataSource.CollapsedGroupCollections.GetCollapsedDepth( path );

      if( res == 0 )
        return -1;

      return res;
    }

    /// <summary>
    /// Recursion tests parents first, so the outermost collapsed ancestor wins. For [A,B,x] with A
    /// collapsed, the call returns false with collapsedGroupPath [A], and deeper levels are not
    /// tested. The last item is tested only if it is a GroupDataItem, so a non-group leaf inherits
    /// its parents' result.
    /// </summary>
    public bool IsGroupExpanded( DataPath dataPath, out DataPath collapsedGroupPath )
    {
      collapsedGroupPath = null;

      bool isExpanded = true;
      DataPath testedPath = dataPath.ParentPath;

      if( testedPath != null )
      {
        isExpanded = this.IsGroupExpanded( testedPath, out collapsedGroupPath );
      }

      if( isExpanded )
      {
        int testedLevel = dataPath.Depth - 1;

        isExpanded = !( dataPath[ testedLevel ] is GroupDataItem ) || this.IsGroupExpanded( testedLevel, dataPath );

        if( !isExpanded )
        {
          collapsedGroupPath = dataPath;
        }
      }

      return isExpanded;
    }

    /// <summary>
    /// Here level indexes the collapsed collections directly, while IsGroupExpanded(level, group)
    /// passes level + 1.
    /// </summary>
    public void ExpandGroup( int level, DataPath group )
    {
      m_dataSource.CollapsedGroupCollections[ level ].Expand( group );
    }

    public void CollapseGroup( int level, DataPath group )
    {
      m_dataSource.CollapsedGroupCollections[ level ].Collapse( group );
    }

    public DataRangeContext GetCurrentDataRangeContext()
    {
      return m_dataSource.GetCurrentDataRangeContext();
    }

    public IDataRangeEnumerator GetDataRangeEnumerator( IEnumerable<DataRange> ranges )
    {
      return m_dataSource.GetDataRangeEnumerator( ranges );
    }

    public IDataRangeEnumerator GetDataRangeEnumerator( IEnumerable<DataRange> ranges, IEnumerable<GroupDescription> groupDescriptions, IEnumerable<SortDescription> sortDescriptions )
    {
      return m_dataSource.GetDataRangeEnumerator( ranges, groupDescriptions, sortDescriptions );
    }

    private void OnSourceChanged( object sender, SourceChangedEventArgs e )
    {
      // Re-raised with the wrapper as sender; the event arguments pass through unchanged.
      m_sourceChangedHandler( this, e );
    }

    private void OnExpansionChanged( object sender, ExpansionChangedEventArgs e )
    {
      this.m_expansionChangedHandler( this, e );
    }

    /// <summary>
    /// Any value that is not a DataSource, including null, is returned unchanged; each call on a
    /// DataSource makes a new wrapper.
    /// </summary>
    public static object ConvertIfNeeded( object newItemsSource )
    {
      if( newItemsSource is DataSource )
      {
        newItemsSource = new DataSourceWrapper( (DataSource)newItemsSource );
      }

      return newItemsSource;
    }
  }
}

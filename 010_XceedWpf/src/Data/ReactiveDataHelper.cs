/*
 * Outermost grouping helper that adapts the contextual helper chain to the context-free
 * IGroupDataHelper and IContextHelper interfaces. Each context-free call builds a new
 * DataSourceContext from the stored group, sort and filter handlers and primary keys, and passes
 * it to the matching contextual overload. The contextual overrides add one rule on top of the base
 * class: a dummy path, whose last element is not yet loaded, is refused with DataInternalException
 * by conversion back, member and group queries. DeepConvertBack returns null for a dummy path,
 * Invalidate ignores it, and comparisons answer -1 without reading its values.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  internal sealed class ReactiveDataHelper : ContextualGroupParentDataHelper, IGroupDataHelper, IContextHelper
  {
    private readonly GroupHandler m_groupHandler;
    private readonly SortingHandler m_sortHandler;
    private readonly FilteringHandler m_filterHandler;
    private readonly IEnumerable<SortDescription> m_primaryKeys;

    /// <summary>
    /// All four arguments are kept for the helper's lifetime and reused by every GetContext call,
    /// so each must be non-null here.
    /// </summary>
    internal ReactiveDataHelper( IContextualGroupDataHelper childDataHelper,
      GroupHandler groupHandler, SortingHandler sortHandler, FilteringHandler filterHandler, IEnumerable<SortDescription> primaryKeys )
      : base( childDataHelper )
    {
      if( groupHandler == null )
        throw new ArgumentNullException( "groupHandler" );

      if( sortHandler == null )
        throw new ArgumentNullException( "sortHandler" );

      if( filterHandler == null )
        throw new ArgumentNullException( "filterHandler" );

      if( primaryKeys == null )
        throw new ArgumentNullException( "primaryKeys" );

      m_groupHandler = groupHandler;
      m_sortHandler = sortHandler;
      m_filterHandler = filterHandler;
      m_primaryKeys = primaryKeys;
    }

    #region IContextualReactiveDataHelper Members

    public override DataPath ConvertBack( DataSourceContext context, DataPath value )
    {
      // The explicit null check comes first because IsDummy treats null as not dummy and would let
      // it through.
      if( value == null )
        throw new ArgumentNullException( "value" );

      // Dummy paths cannot be converted back; they must be filtered out first, as DeepConvertBack
      // does.
      if( this.IsDummy( value ) )
        throw new DataInternalException();

      return base.ConvertBack( context, value );
    }

    public override object DeepConvertBack( DataSourceContext context, DataPath value )
    {
      if( value == null )
        throw new ArgumentNullException( "value" );

      // Unlike ConvertBack, a dummy quietly maps to no source object.
      if( this.IsDummy( value ) )
        return null;

      return base.DeepConvertBack( context, value );
    }

    public override object GetMemberValue( DataSourceContext context, string propertyPath, DataPath item )
    {
      if( item == null )
        throw new ArgumentNullException( "item" );

      if( this.IsDummy( item ) )
        throw new DataInternalException();

      return base.GetMemberValue( context, propertyPath, item );
    }

    public override bool TryGetMemberValue( DataSourceContext context, string propertyPath, DataPath item, out object value )
    {
      if( item == null )
        throw new ArgumentNullException( "item" );

      // Member values are not available on a placeholder, so asking for one is treated as an
      // internal error.
      if( this.IsDummy( item ) )
        throw new DataInternalException();

      return base.TryGetMemberValue( context, propertyPath, item, out value );
    }

    public override int Compare( DataSourceContext context, DataPath firstItem, DataPath secondItem )
    {
      // Reference equality comes before the null checks, so two null arguments compare equal
      // instead of throwing.
      if( firstItem == secondItem )
        return 0;

      if( firstItem == null )
        throw new ArgumentNullException( "firstItem" );

      if( secondItem == null )
        throw new ArgumentNullException( "secondItem" );

      bool isFirstItemDummy = this.IsDummy( firstItem );
      bool isSecondItemDummy = this.IsDummy( secondItem );

      // If either path is a dummy, the answer is -1 whichever argument it is, and the sort order
      // is not consulted. Only two loaded paths reach the base comparison.
      if( isFirstItemDummy || isSecondItemDummy )
        return -1;

      return base.Compare( context, firstItem, secondItem );
    }

    public override int Compare( DataSourceContext context, DataPath item, SourcePosition position )
    {
      if( item == null )
        throw new ArgumentNullException( "item" );

      if( position == null )
        throw new ArgumentNullException( "position" );

      // Sentinels are answered before the dummy test, so a dummy still sorts after BeforeFirst and
      // before AfterLast. An ItemPosition is unwrapped and goes through the path overload above,
      // which applies the dummy rule; other positions give -1 for a dummy.
      if( position.IsBeforeFirst )
        return 1;

      if( position.IsAfterLast )
        return -1;

      ItemPosition itemSourcePosition = position as ItemPosition;
      if( itemSourcePosition != null )
        return this.Compare( context, item, ( DataPath )itemSourcePosition.Item );

      if( this.IsDummy( item ) )
        return -1;

      return base.Compare( context, item, position );
    }

    public override void Invalidate( DataSourceContext context, DataPath item )
    {
      // Null and dummy paths are silently ignored rather than rejected.
      if( ( item != null ) && !this.IsDummy( item ) )
        base.Invalidate( context, item );
    }

    /// <summary>
    /// Gets a boolean indicating whether the specified DataPath is a path to a group.
    /// </summary>
    public override bool IsGroupPath( DataSourceContext context, DataPath item )
    {
      if( this.IsDummy( item ) )
        throw new DataInternalException();

      return base.IsGroupPath( context, item );
    }

    /// <summary>
    /// Gets the deepest group path contained in the specified DataPath, or null if the DataPath
    /// does not correspond to a group.
    /// </summary>
    public override DataPath GetGroupPath( DataSourceContext context, DataPath item )
    {
      if( this.IsDummy( item ) )
        throw new DataInternalException();

      return base.GetGroupPath( context, item );
    }

    /// <summary>
    /// Creates a SortPosition associated with the specified DataPath.
    /// </summary>
    /// <param name="item">The DataPath.</param>
    /// <param name="startPosition">The StartPosition associated with the specified DataPath.</param>
    public override SortPosition CreateSortPosition( DataSourceContext context, DataPath item, StartPosition startPosition )
    {
      if( this.IsDummy( item ) )
        throw new DataInternalException();

      return base.CreateSortPosition( context, item, startPosition );
    }

    #endregion

    #region Internal Members

    /// <summary>
    /// Gets a boolean indicating whether the specified item is a dummy DataPath. Dummy DataPath 
    /// are used to fill the source while the actual items are loading.
    /// </summary>
    internal bool IsDummy( DataPath item )
    {
      // A path is a dummy when its last element reports IsLoaded as false. Null is never a dummy,
      // so callers that must reject null check it first.
      return ( item != null ) && !item.LastChild.IsLoaded;
    }

    #endregion

    #region IContextHelper Members

    public DataSourceContext GetContext()
    {
      // A new context is created on every call; none is cached on the helper.
      return new DataSourceContext( m_groupHandler, m_sortHandler, m_filterHandler, m_primaryKeys );
    }

    #endregion

    #region IEditHelper Members

    public object GetMemberValue( string propertyPath, DataPath item )
    {
      // This member and the context-free ones below delegate to their contextual overloads with a
      // fresh context from GetContext.
      return this.GetMemberValue( this.GetContext(), propertyPath, item );
    }

    public Boolean TryGetMemberValue( string propertyPath, DataPath item, out object value )
    {
      return this.TryGetMemberValue( this.GetContext(), propertyPath, item, out value );
    }

    #endregion

    #region IConvertHelper Members

    public DataPath Convert( DataPath value )
    {
      return this.Convert( this.GetContext(), value );
    }

    public DataPath ConvertBack( DataPath value )
    {
      return this.ConvertBack( this.GetContext(), value );
    }

    public DataPath DeepConvert( object value )
    {
      return this.DeepConvert( this.GetContext(), value );
    }

    public object DeepConvertBack( DataPath value )
    {
      return this.DeepConvertBack( this.GetContext(), value );
    }

    #endregion

    #region ICompareHelper Members

    public int Compare( DataPath firstItem, DataPath secondItem )
    {
      return this.Compare( this.GetContext(), firstItem, secondItem );
    }

    public int Compare( DataPath item, SourcePosition position )
    {
      return this.Compare( this.GetContext(), item, position );
    }

    public int Compare( SourcePosition position, DataPath item )
    {
      return this.Compare( this.GetContext(), position, item );
    }

    public int Compare( SourcePosition firstPosition, SourcePosition secondPosition )
    {
      return this.Compare( this.GetContext(), firstPosition, secondPosition );
    }

    public int Compare( System.Collections.Generic.IList<SortDescription> sortDescriptions, DataPath firstItem, DataPath secondItem )
    {
      // Puts the caller's sort descriptions into a separate SortingHandler and leaves
      // m_sortHandler untouched, while grouping, filtering and primary keys stay the same.
      SortingHandler sorting = new SortingHandler();
      foreach( SortDescription sd in sortDescriptions )
        sorting.SortDescriptions.Add( sd );

      DataSourceContext context = new DataSourceContext( m_groupHandler, sorting, m_filterHandler, m_primaryKeys );
      return this.Compare( context, firstItem, secondItem );
    }

    public int Compare( string propertyPath, object firstValue, object secondValue )
    {
      return this.Compare( this.GetContext(), propertyPath, firstValue, secondValue );
    }

    #endregion

    #region IItemHelper Members

    public void Invalidate( DataPath item )
    {
      this.Invalidate( this.GetContext(), item );
    }

    #endregion

    #region IGroupHelper Members

    public bool IsGroupPath( DataPath item )
    {
      return this.IsGroupPath( this.GetContext(), item );
    }

    public DataPath GetGroupPath( DataPath item )
    {
      return this.GetGroupPath( this.GetContext(), item );
    }

    public SortPosition CreateSortPosition( DataPath item, StartPosition startPosition )
    {
      return this.CreateSortPosition( this.GetContext(), item, startPosition );
    }

    #endregion

    #region IContextHelper Members


    public System.Collections.Generic.IEnumerable<SortDescription> GetCurrentCompleteSortOrder()
    {
      // Unlike the other context-free members, this builds no DataSourceContext. It passes the
      // group names from the group handler, the current sort descriptions and the primary keys to
      // DataUtils.GetSortOrder, in that order.
      return DataUtils.GetSortOrder( DataUtils.GetGroupNames( m_groupHandler.GroupDescriptions ), m_sortHandler.SortDescriptions, m_primaryKeys );
    }

    #endregion
  }
}

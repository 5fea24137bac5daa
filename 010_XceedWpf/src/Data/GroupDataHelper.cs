/*
 * Maps between a child helper's item paths and grouped paths that start with one GroupDataItem per
 * group level, and orders grouped paths. Convert prepends a group item for each group name, taking
 * its value from the child helper. ConvertBack strips those leading items again and returns null
 * for group and header or footer paths, which have no child counterpart. Compare hands plain item
 * paths to the base class. Group and header or footer paths become SortPositions built from the
 * current sort order and the values read through TryGetMemberValue, and the group's header and
 * footer selector breaks ties between two headers or footers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Xceed.Wpf.Data
{
  internal sealed class GroupDataHelper : ContextualParentDataHelper, IContextualGroupDataHelper
  {
    internal GroupDataHelper( IContextualDataHelper childDataHelper )
      : base( childDataHelper )
    {
    }

    /// <summary>
    /// Orders two header or footer paths that tie on sort position by which of their data objects
    /// the group's selector yields first. Only the first path's parent and its IsHeader flag decide
    /// which list is searched, and matches use reference equality. Example: headers [A, B], first
    /// is B and second is A; A is met first and matches the second, so the result is 1. Throws when
    /// no selector is set or neither object is listed.
    /// </summary>
    private int CompareHeadersFooters( DataSourceContext context, DataPath firstItem, DataPath secondItem )
    {
      DataPath itemPath = firstItem.ParentPath;
      HeaderFooterDataItem firstHeaderFooterDataItem = ( HeaderFooterDataItem )firstItem.LastChild;
      HeaderFooterDataItem secondHeaderFooterDataItem = ( HeaderFooterDataItem )secondItem.LastChild;

      object firstHeaderOrFooter = firstHeaderFooterDataItem.Data;
      object secondHeaderOrFooter = secondHeaderFooterDataItem.Data;

      // If both headers are the same, return 0.
      if( firstHeaderOrFooter == secondHeaderOrFooter )
        return 0;

      IGroupHeadersFootersSelector selector = context.GroupContext.GroupHeadersFootersSelector;
      if( selector == null )
        throw new InvalidOperationException( "Cannot compare headers and footers." );

      // If the first header or footer is found before the second, return -1; if it
      // is found after, return 1.
      IEnumerable<object> headersOrFooters = firstHeaderFooterDataItem.IsHeader ? selector.GetHeaders( itemPath ) : selector.GetFooters( itemPath );

      foreach( object headerOrFooter in headersOrFooters )
      {
        if( firstHeaderOrFooter == headerOrFooter )
          return -1;

        if( secondHeaderOrFooter == headerOrFooter )
          return 1;
      }

      // The specified headers don't appear in the set provided by the selector.
      throw new InvalidOperationException( "The header or footer was not found." );
    }

    /// <summary>
    /// Picks the anchor of a path's sort position. Groups and items anchor on themselves with
    /// After. A header or footer anchors on its parent path, with Before for a header and After for
    /// a footer, so it shares its group's sort values.
    /// </summary>
    private SortPosition CreateSortPosition( DataSourceContext context, DataPath item, DataPathType itemType )
    {
      if( item == null )
        throw new ArgumentNullException( "item" );

      if( itemType == DataPathType.Group || itemType == DataPathType.Item )
      {
        return this.CreateSortPosition( context, item, StartPosition.After );
      }
      else if( itemType == DataPathType.HeaderFooter )
      {
        DataPath itemPath = item.CreateAncestorPath( item.Depth - 1 );
        StartPosition startPosition = GetStartPosition( item );
        return this.CreateSortPosition( context, itemPath, startPosition );
      }
      else
      {
        // There are only 3 possible types.
        throw new DataInternalException();
      }
    }

    /// <summary>
    /// Lazily yields one value per property path and stops at the first path TryGetMemberValue
    /// cannot resolve. The result is therefore a prefix that stays aligned with the leading sort
    /// descriptions, never a list with gaps.
    /// </summary>
    private IEnumerable<object> GetSortValues( DataSourceContext context, IEnumerable<string> propertyPaths, DataPath item )
    {
      foreach( string propertyPath in propertyPaths )
      {
        object memberValue;
        if( !this.TryGetMemberValue( context, propertyPath, item, out memberValue ) )
          break;

        yield return memberValue;
      }
    }

    private bool IsGroupHeaderFooterPath( DataSourceContext context, DataPath item )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( item == null )
        throw new ArgumentNullException( "item" );

      // True only when the last element is a HeaderFooterDataItem and the element just before it
      // is a group. Passing index as the depth makes IsGroupPath inspect item[depth - 2]; for a
      // one-element path that position is -1, so the result is false.
      int depth = item.Depth;
      int index = depth - 1;

      if( ( depth <= 0 ) || !( item[ index ] is HeaderFooterDataItem ) )
        return false;

      return IsGroupPath( context.GroupContext, item, index );
    }

    /// <summary>
    /// The group test runs first, so a path ending in a group item is never classed as a header or
    /// footer; anything that is neither falls through to Item.
    /// </summary>
    private DataPathType GetDataPathType( DataSourceContext context, DataPath item )
    {
      if( this.IsGroupPath( context, item ) )
        return DataPathType.Group;

      if( IsGroupHeaderFooterPath( context, item ) )
        return DataPathType.HeaderFooter;

      return DataPathType.Item;
    }

    private Boolean IsGroupRelatedPath( DataSourceContext context, DataPath item )
    {
      return IsGroupRelatedPath( this.GetDataPathType( context, item ) );
    }

    /// <summary>
    /// Checks the element at position min(item.Depth, depth) - 1. Within the group levels, an
    /// element that is neither a group nor a header or footer breaks the path layout and raises
    /// DataInternalException. Beyond them, a non-group element simply yields false, as do an empty
    /// path and a depth of zero.
    /// </summary>
    private static bool IsGroupPath( DataSourceGroupContext context, DataPath item, int depth )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( item == null )
        throw new ArgumentNullException( "item" );

      int itemDepth = item.Depth;
      int index = Math.Min( itemDepth, depth ) - 1;

      if( index >= 0 )
      {
        if( item[ index ] is GroupDataItem )
          return true;

        if( ( index < context.GroupDescriptions.Count ) && !( item[ index ] is HeaderFooterDataItem ) )
          throw new DataInternalException();
      }

      return false;
    }

    private static Boolean IsGroupRelatedPath( DataPathType dataPathType )
    {
      return ( ( dataPathType == DataPathType.Group ) || ( dataPathType == DataPathType.HeaderFooter ) );
    }

    /// <summary>
    /// Headers start Before their group's position and footers After it. The cast throws when the
    /// last element is not a HeaderFooterDataItem, so only header or footer paths may be passed.
    /// </summary>
    private static StartPosition GetStartPosition( DataPath item )
    {
      if( item == null )
        throw new ArgumentNullException( "item" );

      HeaderFooterDataItem headerFooterDataItem = ( HeaderFooterDataItem )item.LastChild;
      return headerFooterDataItem.IsHeader ? StartPosition.Before : StartPosition.After;
    }

    #region private enum DataPathType

    private enum DataPathType : byte
    {
      Item,
      Group,
      HeaderFooter
    }

    #endregion

    #region IContextualGroupDataHelper Members

    /// <summary>
    /// Same lookup as TryGetMemberValue, but an unresolved member becomes an ArgumentException
    /// naming propertyPath.
    /// </summary>
    public override object GetMemberValue( DataSourceContext context, string propertyPath, DataPath item )
    {
      object value;
      if( !TryGetMemberValue( context, propertyPath, item, out value ) )
        throw new ArgumentException( "The specified member was not found on the item.", "propertyPath" );

      return value;
    }

    public override bool TryGetMemberValue( DataSourceContext context, string propertyPath, DataPath item, out object value )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( item == null )
        throw new ArgumentNullException( "item" );

      DataSourceGroupContext groupContext = context.GroupContext;
      int groupCount = groupContext.GroupDescriptions.Count;
      int index = 0;
      bool foundPropertyPath = false;

      if( groupCount > 0 )
      {
        // index ends as the position of propertyPath among the group names, which is also the
        // position of its GroupDataItem in the path. Example: group names Country then City and
        // path [Group(France), Group(Paris), item]; City gives index 1, and the value is the data
        // of Group(Paris).
        foreach( string groupName in groupContext.GroupNames )
        {
          if( groupName == propertyPath )
          {
            foundPropertyPath = true;
            break;
          }

          index++;
        }
      }

      // The depth check lets a shallow group path, such as one holding only the Country level,
      // fall through without indexing past its end.
      if( foundPropertyPath && ( index < item.Depth ) )
      {
        GroupDataItem groupDataItem = item[ index ] as GroupDataItem;
        if( groupDataItem != null )
        {
          value = groupDataItem.Data;
          return true;
        }
      }

      // Group and header or footer paths hold no child item, so names other than their own group
      // levels cannot be resolved, and the base lookup is skipped.
      if( this.IsGroupRelatedPath( context, item ) )
      {
        value = null;
        return false;
      }

      return base.TryGetMemberValue( context, propertyPath, item, out value );
    }

    public override DataPath Convert( DataSourceContext context, DataPath value )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( value == null )
        throw new ArgumentNullException( "value" );

      DataSourceGroupContext groupContext = context.GroupContext;

      // Without grouping, paths need no group prefix and the base conversion applies.
      if( !groupContext.AnyGroup )
        return base.Convert( context, value );

      // Builds the grouped path. For each group name in order, the child helper reads the member
      // value from the ungrouped path and the value is wrapped in a GroupDataItem; the ungrouped
      // elements follow. Example: group names Country and City and the path [item] give
      // [Group(country value), Group(city value), item].
      return new DataPath(
        ( from propertyPath in groupContext.GroupNames
          select new
          {
            propertyPath,
            groupValue = ChildDataHelper.GetMemberValue( context, propertyPath, value )
          } ).Select( a => new GroupDataItem( a.groupValue ) ).Cast<DataItem>().Concat( value.Path ).ToArray(),
        true
        );
    }

    public override DataPath ConvertBack( DataSourceContext context, DataPath value )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( value == null )
        throw new ArgumentNullException( "value" );

      // Group and header or footer paths map to null. DeepConvertBack and Invalidate rely on this
      // to skip them.
      if( ( value.LastChild is GroupDataItem ) || ( value.LastChild is HeaderFooterDataItem ) )
        return null;

      // A grouped item path must hold every group level plus at least one element, and the leading
      // groupCount elements are dropped. Example: groupCount 2 and [G1, G2, item] give [item].
      int groupCount = context.GroupContext.GroupDescriptions.Count;

      if( groupCount == 0 )
        return base.ConvertBack( context, value );
      else if( value.Depth < ( groupCount + 1 ) )
        throw new DataInternalException( "The specified data path is invalid." );
      else
        return new DataPath( value.Path.Skip( groupCount ).ToArray(), true );
    }

    public override object DeepConvertBack( DataSourceContext context, DataPath value )
    {
      // A null result for group-related paths stops here instead of reaching the child helper.
      DataPath convertedValue = this.ConvertBack( context, value );
      if( convertedValue != null )
        return ChildDataHelper.DeepConvertBack( context, convertedValue );
      return null;
    }

    public override int Compare( DataSourceContext context, DataPath firstItem, DataPath secondItem )
    {
      // Reference equality short-cuts identical paths before any type lookup.
      if( firstItem == secondItem )
        return 0;

      DataPathType firstPathType = this.GetDataPathType( context, firstItem );
      DataPathType secondPathType = this.GetDataPathType( context, secondItem );

      // Two plain item paths are ordered entirely by the base class.
      if( !IsGroupRelatedPath( firstPathType ) && !IsGroupRelatedPath( secondPathType ) )
        return base.Compare( context, firstItem, secondItem );

      // A group cannot be compared with a path inside it, in either argument order.
      if( ( firstPathType == DataPathType.Group ) && firstItem.IsAncestorOf( secondItem ) )
        throw new InvalidOperationException( "Cannot compare a path with one of its descendants." );

      if( ( secondPathType == DataPathType.Group ) && secondItem.IsAncestorOf( firstItem ) )
        throw new InvalidOperationException( "Cannot compare a path with one of its descendants." );

      SortPosition firstSortPosition = this.CreateSortPosition( context, firstItem, firstPathType );
      SortPosition secondSortPosition = this.CreateSortPosition( context, secondItem, secondPathType );

      // Sort positions decide first. Only when they tie do two header or footer paths fall back to
      // the selector order; any other tie yields 0.
      int result = Compare( context, firstSortPosition, secondSortPosition );

      if( result != 0 )
        return result;

      if( ( firstPathType == DataPathType.HeaderFooter ) && ( secondPathType == DataPathType.HeaderFooter ) )
        return this.CompareHeadersFooters( context, firstItem, secondItem );

      return 0;
    }

    /// <summary>
    /// Places the path through the same sort position used by path comparison, then compares it
    /// with the SourcePosition through the context-based overload.
    /// </summary>
    public override int Compare( DataSourceContext context, DataPath item, SourcePosition position )
    {
      DataPathType itemType = this.GetDataPathType( context, item );
      SortPosition sortPosition = this.CreateSortPosition( context, item, itemType );

      return Compare( context, sortPosition, position );
    }

    public override void Invalidate( DataSourceContext context, DataPath item )
    {
      // ConvertBack yields null for group and header or footer paths, so only item paths are
      // invalidated in the child helper.
      DataPath value = this.ConvertBack( context, item );
      if( value != null )
        ChildDataHelper.Invalidate( context, value );
    }

    #endregion

    #region IContextualGroupHelper Members

    public bool IsGroupPath( DataSourceContext context, DataPath item )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( item == null )
        throw new ArgumentNullException( "item" );

      // Passing the full depth makes the answer depend on the last element being a GroupDataItem.
      return IsGroupPath( context.GroupContext, item, item.Depth );
    }

    public DataPath GetGroupPath( DataSourceContext context, DataPath item )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( item == null )
        throw new ArgumentNullException( "item" );

      // Paths shallower than the group count are returned as they are; deeper ones are cut to
      // their first groupCount elements. Example: groupCount 2 and [G1, G2, item] give [G1, G2].
      int groupCount = context.GroupContext.GroupDescriptions.Count;
      if( item.Depth < groupCount )
        return item;

      return item.CreateAncestorPath( groupCount );
    }

    public SortPosition CreateSortPosition( DataSourceContext context, DataPath item, StartPosition startPosition )
    {
      if( context == null )
        throw new ArgumentNullException( "context" );

      if( item == null )
        throw new ArgumentNullException( "item" );

      System.Collections.Generic.IEnumerable<SortDescription> sortOrder = context.GetCurrentCompleteSortOrder();

      List<SortDescription> currentSortOrder;
      // A path no deeper than the group count keeps only its first item.Depth sort descriptions,
      // one for each level it holds; deeper paths use the whole complete sort order. Example: with
      // two group levels, [G1] keeps one description.
      if( item.Depth <= context.GroupContext.GroupDescriptions.Count )
        currentSortOrder = sortOrder.Take( item.Depth ).ToList();
      else
        currentSortOrder = sortOrder.ToList();

      IEnumerable<string> propertyPaths = currentSortOrder.Select( sd => sd.PropertyName );

      // Values come through this class's TryGetMemberValue, so group names resolve from
      // GroupDataItems. The list may stop early and hold fewer values than descriptions.
      List<object> sortValues = this.GetSortValues( context, propertyPaths, item ).ToList();

      return new SortPosition( currentSortOrder, sortValues, startPosition );
    }

    #endregion
  }
}

/*
 * Bottom level of the data helper chain. It wraps and unwraps plain objects as RawDataItem through
 * a DataSourceProvider, reads member values from items, and orders items and positions. All
 * ordering follows context.GetCurrentCompleteSortOrder(), comparing member values one sort
 * description at a time. A sort position carries the sort descriptions it was built for, which
 * must be a prefix of the current order, plus values for the leading ones; ties between such
 * partial keys are broken by StartPosition.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Xceed.Wpf.Data
{
  internal sealed class DataSourceProviderDataHelper : IContextualDataHelper<object, RawDataItem>
  {
    private readonly DataSourceProvider m_dataSourceProvider;

    internal DataSourceProviderDataHelper( DataSourceProvider dataSourceProvider )
    {
      if( dataSourceProvider == null )
        throw new ArgumentNullException( "dataSourceProvider" );

      m_dataSourceProvider = dataSourceProvider;
    }

    /// <summary>
    /// Same references are equal, null sorts before any non-null value, and other values must
    /// implement IComparable or the cast throws InvalidCastException. For descending order, reverse
    /// negates the result, which also moves nulls last: 3 versus 5 is negative ascending and
    /// positive descending.
    /// </summary>
    private static int Compare( object firstValue, object secondValue, bool reverse )
    {
      if( object.ReferenceEquals( firstValue, secondValue ) )
        return 0;

      int result;
      if( firstValue == null )
      {
        result = -1;
      }
      else if( secondValue == null )
      {
        result = 1;
      }
      else
      {
        result = ( ( IComparable )firstValue ).CompareTo( secondValue );
      }

      if( reverse )
        return -result;

      return result;
    }

    /// <summary>
    /// Compares the item's member values with the position's sort values, for as many leading sort
    /// descriptions as the position has values. A full tie means the item lies inside the
    /// position's range of equal keys. A Before position precedes that range, so the item compares
    /// greater (1); otherwise the result is -1. For example, with order Name then Age and a Before
    /// position holding ["Bob"], any item named Bob returns 1.
    /// </summary>
    private int Compare( DataSourceContext context, RawDataItem item, SortPosition position )
    {
      SortDescription[] completeSortOrder = context.GetCurrentCompleteSortOrder().ToArray();
      var positionSortOrder = position.SortingReference;

      // A position built for a longer sort order than the current one cannot be placed, so it is
      // treated as an internal error.
      if( positionSortOrder.Count > completeSortOrder.Length )
        throw new DataInternalException();

      var positionSortValues = position.SortValues;
      int result = 0;

      for( int i = 0; i < completeSortOrder.Length; i++ )
      {
        var sortDescription = completeSortOrder[ i ];

        // The loop keeps running after a difference is found, so every sort description in the
        // position's reference is still checked against the current order.
        if( ( i < positionSortOrder.Count )
            && ( sortDescription != positionSortOrder[ i ] ) )
          throw new DataInternalException();

        if( ( result == 0 )
            && ( i < positionSortValues.Count ) )
        {
          var reverse = ( sortDescription.Direction == ListSortDirection.Descending );
          result = Compare( this.GetMemberValue( context, sortDescription.PropertyName, item ), positionSortValues[ i ], reverse );
        }
      }

      if( result == 0 )
        result = ( position.StartPosition == StartPosition.Before ) ? 1 : -1;

      return result;
    }

    /// <summary>
    /// Both positions must have been built for a prefix of the current sort order. Values are
    /// compared only over the count that both positions have.
    /// </summary>
    private int Compare( DataSourceContext context, SortPosition firstPosition, SortPosition secondPosition )
    {
      if( object.ReferenceEquals( firstPosition, secondPosition ) )
        return 0;

      SortDescription[] completeSortOrder = context.GetCurrentCompleteSortOrder().ToArray();
      var firstPositionSortOrder = firstPosition.SortingReference;
      var secondPositionSortOrder = secondPosition.SortingReference;

      if( ( firstPositionSortOrder.Count > completeSortOrder.Length )
          || ( secondPositionSortOrder.Count > completeSortOrder.Length ) )
        throw new DataInternalException();

      var firstPositionSortValues = firstPosition.SortValues;
      var secondPositionSortValues = secondPosition.SortValues;
      var minimumCommonSortValueCount = Math.Min( firstPositionSortValues.Count, secondPositionSortValues.Count );
      int result = 0;

      for( int i = 0; i < completeSortOrder.Length; i++ )
      {
        var sortDescription = completeSortOrder[ i ];

        if( ( ( i < firstPositionSortOrder.Count )
              && ( sortDescription != firstPositionSortOrder[ i ] ) )
            || ( ( i < secondPositionSortOrder.Count )
                 && ( sortDescription != secondPositionSortOrder[ i ] ) ) )
          throw new DataInternalException();

        if( ( result == 0 )
            && ( i < minimumCommonSortValueCount ) )
        {
          var reverse = ( sortDescription.Direction == ListSortDirection.Descending );
          result = Compare( firstPositionSortValues[ i ], secondPositionSortValues[ i ], reverse );
        }
      }

      if( result == 0 )
      {
        // If all sort values are equal, it means that one of the two positions has a shorter list of 
        // sort values than the other and that condition determines which one of the two goes before the other.
        // Using the "StartPosition" value when there is the same number of SortValues and when all corresponding sort values are equal.

        if( firstPositionSortValues.Count < secondPositionSortValues.Count )
        {
          // The shorter key spans a range containing the longer one: ["Bob"] Before versus ["Bob",
          // 30] gives -1, while ["Bob"] After gives 1.
          result = ( firstPosition.StartPosition == StartPosition.Before ) ? -1 : 1;
        }
        else if( secondPositionSortValues.Count < firstPositionSortValues.Count )
        {
          result = ( secondPosition.StartPosition == StartPosition.Before ) ? 1 : -1;
        }
        else if( firstPosition.StartPosition != secondPosition.StartPosition )
        {
          // With equal keys but different starts, the Before position comes first; equal keys with
          // equal starts leave the result at 0.
          result = ( firstPosition.StartPosition == StartPosition.Before ) ? -1 : 1;
        }
      }

      return result;
    }

    /// <summary>
    /// Null items are rejected; the lookup itself is done by the RawDataItem.
    /// </summary>
    public object GetMemberValue( DataSourceContext context, string propertyPath, RawDataItem item )
    {
      if( item == null )
        throw new ArgumentNullException( "item" );

      return item.GetDataMemberValue( propertyPath );
    }

    public bool TryGetMemberValue( DataSourceContext context, string propertyPath, RawDataItem item, out object value )
    {
      if( item == null )
        throw new ArgumentNullException( "item" );

      return item.TryGetDataMemberValue( propertyPath, out value );
    }

    public RawDataItem Convert( DataSourceContext context, object value )
    {
      // NB: We could do without passing the context, but since it is there on the interface ...
      return m_dataSourceProvider.WrapDataObject( value );
    }

    public object ConvertBack( DataSourceContext context, RawDataItem value )
    {
      return m_dataSourceProvider.UnwrapDataObject( value );
    }

    /// <summary>
    /// As the bottom of the chain, deep conversion is the same as the single-step conversion.
    /// </summary>
    public RawDataItem DeepConvert( DataSourceContext context, object value )
    {
      return Convert( context, value );
    }

    public object DeepConvertBack( DataSourceContext context, RawDataItem value )
    {
      return ConvertBack( context, value );
    }

    /// <summary>
    /// Lexicographic order over the sort descriptions, where the first differing member decides.
    /// With an empty sort order, any two distinct items compare equal.
    /// </summary>
    public int Compare( DataSourceContext context, RawDataItem firstItem, RawDataItem secondItem )
    {
      if( object.ReferenceEquals( firstItem, secondItem ) )
        return 0;

      foreach( var sortDescription in context.GetCurrentCompleteSortOrder() )
      {
        var propertyName = sortDescription.PropertyName;
        var firstValue = GetMemberValue( context, propertyName, firstItem );
        var secondValue = GetMemberValue( context, propertyName, secondItem );
        var reverse = ( sortDescription.Direction == ListSortDirection.Descending );

        int result = Compare( firstValue, secondValue, reverse );

        if( result != 0 )
          return result;
      }

      return 0;
    }

    /// <summary>
    /// Item and sort positions are checked before the boundary flags. An after-last position sorts
    /// after every item (-1) and a before-first position sorts before it (1). Any other kind of
    /// position throws DataInternalException.
    /// </summary>
    public int Compare( DataSourceContext context, RawDataItem item, SourcePosition position )
    {
      ItemPosition comparedItemPosition = position as ItemPosition;
      if( comparedItemPosition != null )
      {
        return this.Compare( context, item, ( RawDataItem )comparedItemPosition.Item );
      }

      SortPosition comparedPosition = position as SortPosition;
      if( comparedPosition != null )
      {
        return this.Compare( context, item, comparedPosition );
      }

      if( position.IsAfterLast )
      {
        return -1;
      }
      else if( position.IsBeforeFirst )
      {
        return 1;
      }

      throw new DataInternalException();
    }

    public int Compare( DataSourceContext context, SourcePosition position, RawDataItem item )
    {
      return -this.Compare( context, item, position );
    }

    /// <summary>
    /// Boundary positions are settled first, and two before-first or two after-last positions are
    /// equal. The remaining item and sort combinations are handled pairwise, with a sort position
    /// against an item handled by negating the item-versus-sort result. Any other pairing throws.
    /// </summary>
    public int Compare( DataSourceContext context, SourcePosition firstPosition, SourcePosition secondPosition )
    {
      if( object.ReferenceEquals( firstPosition, secondPosition ) )
        return 0;

      if( firstPosition.IsBeforeFirst )
      {
        return ( secondPosition.IsBeforeFirst ) ? 0 : -1;
      }
      else if( firstPosition.IsAfterLast )
      {
        return ( secondPosition.IsAfterLast ) ? 0 : 1;
      }
      else if( secondPosition.IsBeforeFirst )
      {
        return 1;
      }
      else if( secondPosition.IsAfterLast )
      {
        return -1;
      }

      ItemPosition firstItemPosition = firstPosition as ItemPosition;
      SortPosition firstSortPosition = null;

      if( firstItemPosition != null )
      {
        RawDataItem firstRawDataItem = ( RawDataItem )firstItemPosition.Item;

        ItemPosition secondItemPosition = secondPosition as ItemPosition;
        if( secondItemPosition != null )
        {
          return this.Compare( context, firstRawDataItem, ( RawDataItem )secondItemPosition.Item );
        }

        SortPosition secondSortPosition = secondPosition as SortPosition;
        if( secondSortPosition != null )
        {
          return this.Compare( context, firstRawDataItem, secondSortPosition );
        }
      }

      firstSortPosition = firstPosition as SortPosition;

      if( firstSortPosition != null )
      {
        ItemPosition secondItemPosition = secondPosition as ItemPosition;
        if( secondItemPosition != null )
        {
          return -this.Compare( context, ( RawDataItem )secondItemPosition.Item, firstSortPosition );
        }

        SortPosition secondSortPosition = secondPosition as SortPosition;
        if( secondSortPosition != null )
        {
          return this.Compare( context, firstSortPosition, secondSortPosition );
        }
      }

      throw new DataInternalException();
    }

    public int Compare( DataSourceContext context, string propertyPath, object firstValue, object secondValue )
    {
      if( object.ReferenceEquals( firstValue, secondValue ) )
        return 0;

      // Takes the direction of the sort description for propertyPath. A property that is not in
      // the sort order yields false, meaning ascending, and one listed more than once makes
      // SingleOrDefault throw InvalidOperationException.
      var reverse = context
                      .GetCurrentCompleteSortOrder()
                      .Where( sd => sd.PropertyName == propertyPath )
                      .Select( sd => sd.Direction == ListSortDirection.Descending )
                      .SingleOrDefault();

      return Compare( firstValue, secondValue, reverse );
    }

    public void Invalidate( DataSourceContext context, RawDataItem item )
    {
      m_dataSourceProvider.InvalidateDataItem( item );
    }
  }
}

/*
 * Defines a span of source data by a start bound and an end bound. Each bound is one of three
 * kinds: sort-key values (property name to value) paired with a SortPosition, an item path paired
 * with an ItemPosition, or an open BeforeFirst/AfterLast marker. The static From, To and All
 * factories turn their inputs into dictionaries and positions and pass them to the private
 * constructor. The constructor checks the keys against the context's sort descriptions, then swaps
 * the bounds if the start sorts above the end. Contains combines a key comparison against both
 * bounds (IsOutside) with the context's filters (IsFilteredOut), and builds the filters once on
 * first use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// After construction the bounds never change; the only field assigned later is the cached filter
  /// predicate.
  /// </summary>
  internal sealed class DataRange
  {
    #region Members

    #region Private Members

    #region Positions
    /// <summary>
    /// When both bounds are within bounds, the constructor ensures this bound sorts no higher than
    /// m_endRangePosition.
    /// </summary>
    SourcePosition m_startRangePosition;

    SourcePosition m_endRangePosition;

    /// <summary>
    /// Tells whether an item whose sort values equal m_startRange counts as inside the range.
    /// </summary>
    bool m_isStartInclusive;

    bool m_isEndInclusive;
    #endregion //Positions

    /// <summary>
    /// Supplies the sort descriptions used for key validation, comparison and SortPosition
    /// creation, plus the filters applied by IsFilteredOut.
    /// </summary>
    DataRangeContext m_context;

    bool m_isSelectionRangeInclusive;

    #region Ranges
    /// <summary>
    /// Start bound's sort values keyed by property name. It is null only when the start position is
    /// out of bounds, and IsOutside then applies no lower limit. Its keys must form a leading
    /// prefix of the context's sort descriptions.
    /// </summary>
    IDictionary<string, object> m_startRange;

    IDictionary<string, object> m_endRange;
    #endregion //Ranges

    #region Items

    /// <summary>
    /// Combined local and expression filter, built on the first IsFilteredOut call. It stays null
    /// when the context has neither filter.
    /// </summary>
    Func<object, bool> m_filterPredicate;

    #endregion //Items

    #endregion //Private Members

    #endregion //Members

    #region Constructors

    /// <summary>
    /// Creates a new instance of a DataRange.
    /// </summary>
    /// <param name="rangeStart">The values defining the start of the data range. Can be <c>null</c>, implying
    /// that the range has no start limitation. Will be <c>null</c> when the RangeBundle is used to define 
    /// the latter part of a range using To.</param>
    /// <param name="rangeStartPosition">The <see cref="StartPosition"/> value associated with the <paramref name="startPosition" /> instance. Cannot be <c>null</c>.</param>
    /// <param name="startInclusive">Defines if the start of range is inclusive. Is <c>false</c> when the 
    /// RangeBundle is used to define the latter part of a range using To.</param>
    /// <param name="rangeEnd">The values defining the end of the data range. Can be <c>null</c>, implying
    /// that the range has no end limitation. Will be <c>null</c> when the RangeBundle is used to define 
    /// the first part of a range using From.</param>
    /// <param name="rangeEndPosition">The value associated with the <paramref name="endPosition" /> instance. Cannot be <c>null</c>.</param>
    /// <param name="endInclusive">Defines if the end of range is inclusive. Is <c>false</c> when the 
    /// RangeBundle is used to define the first part of a range using From.</param>
    /// <param name="context">The range context. Cannot be <c>null</c>.</param>
    /// <param name="isSelectionRangeInclusive"></param>
    private DataRange(
      IDictionary<string, object> rangeStart,
      SourcePosition rangeStartPosition,
      bool startInclusive,
      IDictionary<string, object> rangeEnd,
      SourcePosition rangeEndPosition,
      bool endInclusive,
      DataRangeContext context,
      bool isSelectionRangeInclusive )
    {
      // Each position is required. A null dictionary is accepted only with an out-of-bound
      // position. Factories produce a null position when their dictionary or path can't form one,
      // or when the context is null, so those inputs are rejected here.
      if( rangeStartPosition == null )
        throw new ArgumentNullException( "rangeStartPosition" );

      if( rangeEndPosition == null )
        throw new ArgumentNullException( "rangeEndPosition" );

      if( ( rangeStart == null ) && ( !rangeStartPosition.IsOutOfBound ) )
        throw new ArgumentException( "rangeStart cannot be null when the rangeStartPosition is within bounds.", "rangeStart" );

      if( ( rangeEnd == null ) && ( !rangeEndPosition.IsOutOfBound ) )
        throw new ArgumentException( "rangeEnd cannot be null when the rangeEndPosition is within bounds.", "rangeEnd" );

      if( context == null )
        throw new ArgumentNullException( "context" );

      m_startRange = rangeStart;
      m_startRangePosition = rangeStartPosition;
      m_isStartInclusive = startInclusive;

      m_endRange = rangeEnd;
      m_endRangePosition = rangeEndPosition;
      m_isEndInclusive = endInclusive;

      m_context = context;
      m_isSelectionRangeInclusive = isSelectionRangeInclusive;

      // Key validation runs first, so the ordering step below only compares dictionaries whose
      // keys name a leading run of sorts.
      this.CheckDataRangeConsistency();

      this.MakeStartRangeLowest();
    }
    #endregion //Constructors

    #region Properties

    #region StartPosition Property

    internal SourcePosition StartPosition
    {
      get
      {
        return m_startRangePosition;
      }
    }

    #endregion //StartPosition Property

    #region EndPosition Property

    internal SourcePosition EndPosition
    {
      get
      {
        return m_endRangePosition;
      }
    }

    #endregion //EndPosition Property

    #region IsStartPositionInclusive Property

    internal bool IsStartPositionInclusive
    {
      get
      {
        return m_isStartInclusive;
      }
    }

    #endregion //IsStartPositionInclusive Property

    #region IsEndPositionInclusive Property

    internal bool IsEndPositionInclusive
    {
      get
      {
        return m_isEndInclusive;
      }
    }

    #endregion //IsEndPositionInclusive Property

    #region Context Property

    internal DataRangeContext Context
    {
      get
      {
        return m_context;
      }
    }

    #endregion //Context Property

    #region IsSelectionRangeInclusive Property

    internal bool IsSelectionRangeInclusive
    {
      get
      {
        return m_isSelectionRangeInclusive;
      }
    }

    #endregion //IsSelectionRangeInclusive Property

    #endregion //Properties

    #region Methods

    #region Private Methods

    /// <summary>
    /// For each sort description, in order, reads the named member from the path's last item. The
    /// cast relies on callers having already obtained an ItemPosition, which requires that item to
    /// be a RawDataItem. Dictionary.Add throws if two sort descriptions name the same property.
    /// </summary>
    private static IDictionary<string, object> ExtractValues( DataPath dataPath, IEnumerable<SortDescription> sortDescriptions )
    {
      var values = new Dictionary<string, object>();

      RawDataItem dataItem = ( RawDataItem )dataPath.LastChild;

      foreach( var sortDescription in sortDescriptions )
      {
        string sorting = sortDescription.PropertyName;

        object value = dataItem.GetDataMemberValue( sorting );
        values.Add( sorting, value );
      }

      return values;
    }

    /// <summary>
    /// Returns null when either argument is null. Keys absent from keyValues are skipped, so the
    /// value list holds only the sorts present, in sort order. Factories pass startInclusive for a
    /// start bound and !endInclusive for an end bound. For example, an inclusive start {Age 20}
    /// gets Before, placing the position ahead of items with Age 20. An inclusive end gets After,
    /// placing it past them.
    /// </summary>
    private static SortPosition CreateSortPosition( IDictionary<string, object> keyValues, IList<SortDescription> sortDescriptions, bool startBefore ) 
    { 
      if( keyValues == null || sortDescriptions == null ) 
        return null; 

      IList<object> sortValues = new List<object>(); 
      foreach( var sortDescription in sortDescriptions ) 
      { 
        string sorting = sortDescription.PropertyName; 
        
        object value; 
        if( keyValues.TryGetValue( sorting, out value ) ) 
          sortValues.Add( value ); 
      } 
      
      StartPosition position = startBefore ? Xceed.Wpf.Data.StartPosition.Before : Xceed.Wpf.Data.StartPosition.After; 

      return new SortPosition( sortDescriptions, sortValues, position ); 
    } 
    
    /// <summary>
    /// A null result here becomes a null position, which the constructor rejects.
    /// </summary>
    private static ItemPosition CreateItemPosition( DataPath dataPath )
    {
      //If there is no data, there is no range
      if( dataPath == null )
        return null;

      if( !( dataPath.LastChild is RawDataItem ) )
        return null;

      return new ItemPosition( dataPath );
    }

    private static Func<string, object> GetMemberValue( RawDataItem dataItem )
    {
      return new Func<string, object>( dataItem.GetDataMemberValue );
    } 

    /// <summary>
    /// Compare two IComparable objects.
    /// </summary>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    private static int CompareValueHelper( object a, object b )
    {
      // Reference equality also covers the case where both are null. Boxed values with equal
      // content are distinct references, so they fall through to CompareTo, which returns 0. A
      // null value sorts before any non-null value.
      if( a == b )
        return 0;

      if( a == null )
        return -1;

      if( b == null )
        return 1;

      IComparable valueA = a as IComparable;

      // Only the first value must implement IComparable; the second is handed to its CompareTo as
      // is.
      if( !( a is IComparable ) )
        throw new ArgumentException( "The specified objects must implement IComparable." );

      return valueA.CompareTo( b );
    }

    /// <summary>
    /// Compares two sets of values, one from a ViewModel item, the other from a Range.
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="keyValues"></param>
    /// <param name="isRangeInclusive"></param>
    /// <param name="sortDescriptions"></param>
    /// <returns></returns>
    private static int CompareHelper( RawDataItem dataItem, IDictionary<string, object> keyValues, bool isRangeInclusive, IEnumerable<SortDescription> sortDescriptions )
    {
      // Compares an item against a bound key by key, in sort-description order, and returns at the
      // first nonzero result. Example with sorts [Name ascending, Age descending], item {Name "B",
      // Age 30} and keys {Name "B", Age 20}. Name gives 0. Age gives a positive CompareTo, which
      // is negated for descending, so the item sorts before the bound.
      int result = 0;

      foreach( var sortDescription in sortDescriptions )
      {
        string sorting = sortDescription.PropertyName;

        object itemValue;
        bool itemValueFound = dataItem.TryGetDataMemberValue( sorting, out itemValue );

        object rangeValue;
        bool rangeValueFound = keyValues.TryGetValue( sorting, out rangeValue );

        result = CompareValueHelper(
          itemValueFound, 
          itemValue, true /*item is inclusive*/, 
          rangeValueFound, 
          rangeValue, isRangeInclusive, 
          sortDescription );

        if( result != 0 )
          return result;
      }

      return 0;
    }

    /// <summary>
    /// Compares two sets of values from two Ranges.
    /// </summary>
    /// <param name="first"></param>
    /// <param name="isFirstRangeInclusive"></param>
    /// <param name="second"></param>
    /// <param name="isSecondRangeInclusive"></param>
    /// <param name="sortDescriptions"></param>
    /// <returns></returns>
    internal static int CompareHelper( IDictionary<string, object> first, bool isFirstRangeInclusive, IDictionary<string, object> second, bool isSecondRangeInclusive, IEnumerable<SortDescription> sortDescriptions )
    {
      // Compares two bounds key by key in sort order; the first key that differs decides the
      // result, as in the item-versus-bound overload.
      int result = 0;

      foreach( var sortDescription in sortDescriptions )
      {
        string sorting = sortDescription.PropertyName;

        object firstRangeValue;
        bool firstRangeValueFound = first.TryGetValue( sorting, out firstRangeValue );

        object secondRangeValue;
        bool secondRangeValueFound = second.TryGetValue( sorting, out secondRangeValue );

        result = CompareValueHelper(
          firstRangeValueFound,
          firstRangeValue, isFirstRangeInclusive,
          secondRangeValueFound,
          secondRangeValue, isSecondRangeInclusive,
          sortDescription );

        if( result != 0 )
          return result;
      }

      return 0;
    }

    private static int CompareValueHelper(
      bool isFirstValueFound, 
      object firstValue, 
      bool isFirstRangeInclusive, 
      bool isSecondValueFound, 
      object secondValue, 
      bool isSecondRangeInclusive, 
      SortDescription sortDesc )
    {
      // Both values present: compare them, negating the result for a descending sort.
      if( isFirstValueFound && isSecondValueFound )
      {
        int rangeResult = CompareValueHelper( firstValue, secondValue );

        if( sortDesc.Direction != ListSortDirection.Ascending )
          return -rangeResult;
        else
          return rangeResult;
      }

      // Only one side has the key. In ascending order the side that has it sorts after; in
      // descending order it sorts before. Example: first {Name "B", Age 5}, second {Name "B"}, all
      // ascending. Name ties, only first has Age, so the result is 1. Neither side having the key
      // counts as a tie.
      if( isFirstValueFound )
      {
        if( sortDesc.Direction != ListSortDirection.Ascending )
          return -1;
        else
          return 1;
      }

      if( isSecondValueFound )
      {
        if( sortDesc.Direction != ListSortDirection.Ascending )
          return 1;
        else
          return -1;
      }

      return 0;
    }

    private ListSortDirection GetSortAffectingDataRangeDirection()
    {
      foreach( var sortDescription in m_context.SortDescriptions )
      {
        string sorting = sortDescription.PropertyName;

        object startValue = null;
        object endValue = null;

        bool startValueFound = false;
        bool endValueFound = false;

        if( m_startRange != null )
        {
          startValueFound = m_startRange.TryGetValue( sorting, out startValue );
        }

        if( m_endRange != null )
        {
          endValueFound = m_endRange.TryGetValue( sorting, out endValue );
        }

        bool sortValuesAreEqual = false;

        if( startValueFound && endValueFound )
        {
          sortValuesAreEqual = startValue == endValue;
        }
        else if( ( !startValueFound ) && ( !endValueFound ) )
        {
          sortValuesAreEqual = true;
        }

        if( !sortValuesAreEqual )
        {
          return sortDescription.Direction;
        }
      }

      return ListSortDirection.Ascending;
    }

    private void SwapBoundaries() 
    { 
      // The dictionary, position and inclusive flag of each bound move together, so the three stay
      // consistent.
      IDictionary<string, object> previousEndRange = m_endRange; 
      SourcePosition previousEndRangePosition = m_endRangePosition; 
      bool previousIsEndInclusive = m_isEndInclusive; 
      
      m_endRange = m_startRange; 
      m_endRangePosition = m_startRangePosition; 
      m_isEndInclusive = m_isStartInclusive; 
      
      m_startRange = previousEndRange; 
      m_startRangePosition = previousEndRangePosition; 
      m_isStartInclusive = previousIsEndInclusive; 
      
      //if startrange and endrange want to be inclusive with SortPositions, we have to invert the StartPosition. 
      if( m_startRangePosition is SortPosition ) 
        m_startRangePosition = CreateSortPosition( m_startRange, m_context.SortDescriptions, m_isStartInclusive ); 
      
      // The SortPositions are rebuilt with the same Before/After convention the factories use:
      // start from its inclusive flag, end from the negated flag. Item positions and out-of-bound
      // markers carry over unchanged.
      if( m_endRangePosition is SortPosition ) 
        m_endRangePosition = CreateSortPosition( m_endRange, m_context.SortDescriptions, !m_isEndInclusive ); 
    } 
     
    private void CheckDataRangeConsistency()
    {
      // Throws ArgumentException if a key isn't a sort property, or if a key's earlier sorts are
      // missing. Null dictionaries pass both checks.
      this.ValidateRangeInfoSorts( m_startRange );
      this.ValidateRangeInfoSorts( m_endRange );

      this.ValidateRangeInfoPreviousSorts( m_startRange );
      this.ValidateRangeInfoPreviousSorts( m_endRange );
    }

    private void ValidateRangeInfoSorts( IDictionary<string, object> rangeInfo )
    {
      IList<SortDescription> sortDescriptions = m_context.SortDescriptions;

      if( rangeInfo != null )
      {
        // Every key must match the PropertyName of some sort description. Order is not checked
        // here.
        for( int i = 0; i < rangeInfo.Count; i++ )
        {
          if( !sortDescriptions.Any( delegate ( SortDescription SortDescription )
                                     {
                                       return SortDescription.PropertyName == rangeInfo.ElementAt( i ).Key;
                                     } ) )
          {
            throw new ArgumentException( "The specified range info contains the value '" + rangeInfo.ElementAt( i ).Key + "', which is not a valid range sort.", "rangeInfo" );
          }
        }
      }
    }

    private void ValidateRangeInfoPreviousSorts( IDictionary<string, object> rangeInfo )
    {
      IList<SortDescription> sortDescriptions = m_context.SortDescriptions;

      if( rangeInfo != null )
      {
        object value = null;

        // Scans backward to the highest-index sort present, then requires every earlier sort to be
        // present, so the keys form a leading prefix. Example with sorts [A, B, C]: keys {A, C}
        // find C at index 2, then B is missing and the method throws. Keys {A, B} pass, and an
        // empty dictionary passes.
        for( int i = sortDescriptions.Count - 1; i >= 0; i-- )
        {
          if( rangeInfo.TryGetValue( sortDescriptions[ i ].PropertyName, out value ) )
          {
            for( int j = 0; j <= i - 1; j++ )
            {
                if( !rangeInfo.TryGetValue( sortDescriptions[ j ].PropertyName, out value ) )
                  throw new ArgumentException( "The specified range info is missing missing the sort '" + sortDescriptions[ j ].PropertyName + "' primary sort.", "rangeInfo" );
              }

            return;
          }
        }
      }
    }

    internal bool IsSameRange( DataRange obj )
    {
      // Compares both positions by value and the contexts through DataRangeContext.Equals. The
      // inclusive flags and key dictionaries are not compared themselves. For sort bounds,
      // inclusiveness shows up through the SortPosition's Before/After value.
      return AreSamePositions( this.StartPosition, obj.StartPosition ) && AreSamePositions( this.EndPosition, obj.EndPosition ) && object.Equals( this.Context, obj.Context );
    }

    private static bool AreSamePositions( SourcePosition firstPosition, SourcePosition secondPosition )
    {
      // Reference equality is checked first, which covers shared markers such as BeforeFirst and
      // AfterLast.
      bool identical = ReferenceEquals( firstPosition, secondPosition );

      if( identical )
        return identical;

      ItemPosition firstItemPosition = firstPosition as ItemPosition;
      ItemPosition secondItemPosition = secondPosition as ItemPosition;

      // Item positions are equal when their Item values are equal; an item position never equals a
      // position of another kind.
      if( firstItemPosition != null || secondItemPosition != null )
      {
        //Both need to be the same type
        if( firstItemPosition == null || secondItemPosition == null )
          return false;

        return Object.Equals( firstItemPosition.Item, secondItemPosition.Item );
      }

      SortPosition firstSortPosition = firstPosition as SortPosition;
      SortPosition secondSortPosition = secondPosition as SortPosition;

      if( firstSortPosition != null || secondSortPosition != null )
      {
        //Both need to be the same type
        if( firstSortPosition == null || secondSortPosition == null )
          return false;

        // Sort positions must match in Before/After, and element by element in both the sorting
        // reference and the values.
        return firstSortPosition.StartPosition == secondSortPosition.StartPosition
          && firstSortPosition.SortingReference.SequenceEqual( secondSortPosition.SortingReference )
          && firstSortPosition.SortValues.SequenceEqual( secondSortPosition.SortValues );
      }

      // At this point identical is false, so any other pair of distinct positions is unequal.
      return identical;
    }
    
    /// <summary>
    /// The start of the Range should always be the Lesser value.
    /// The end of the range should always be the greater value.
    /// This method checks the start and end and swap them if
    /// the start is greater than the end.
    /// </summary>
    private void MakeStartRangeLowest()
    {
      bool isStartInfinityPosition = m_startRangePosition.IsOutOfBound;
      bool isEndInfinityPosition = m_endRangePosition.IsOutOfBound;
      IList<SortDescription> sortDescriptions = m_context.SortDescriptions;

      // Only bounds that are both within bounds have dictionaries to compare. Example, ascending
      // Age: start {Age 40} and end {Age 10} compare to 1, so the bounds are swapped. Equal keys
      // give 0 and leave them as they are.
      if( !isStartInfinityPosition && !isEndInfinityPosition )
      {
        /*
         * Need to compare start with end to see if the start is bigger then the end.
         * If it is bigger, we must make sure the start is actually the lowest value, 
         * and the end is the highest value.
         */
        int result = DataRange.CompareHelper( m_startRange, m_isStartInclusive, m_endRange, m_isEndInclusive, sortDescriptions );

        if( result > 0 )
        {
          this.SwapBoundaries();
        }
      }
      else
      {
        /*If we have an infinity start and an infinity end, there is no
         * need to check for ranges, as given their nature, they always original in a true and valid range with
         * a infinity Start (which is negative) and a infinity end (which is positive).
         */
      }
    }

    #endregion //Private Methods

    #region Internal Methods

    internal bool Contains( DataPath item )
    {
      // An item counts only if it lies within both bounds and passes the filters. A null path, or
      // one whose tail is not a RawDataItem, fails both checks.
      return !this.IsOutside( item ) && !this.IsFilteredOut( item );
    }

    internal bool IsOutside( DataPath item )
    {
      bool isOutside = true;

      // A null path, or one whose last child is not a RawDataItem, is reported as outside.
      if( ( item != null ) && ( item.LastChild is RawDataItem ) )
      {
        isOutside = false;

        var rawDataItem = ( RawDataItem )item.LastChild;

        IEnumerable<SortDescription> sorts = m_context.SortDescriptions;

        //Start range looks only if its not a infinity set. If it is an
        //infinity range, we need to ignore the StartRange check.
        if( ( !isOutside ) && m_startRange != null )
        {
          int compare = CompareHelper( rawDataItem, m_startRange, m_isStartInclusive, sorts );

          // Example, start {Age 20}: an item with Age 19 compares negative and is outside. An item
          // with Age 20 compares 0 and is inside only when the start is inclusive.
          isOutside = ( ( compare < 0 ) || ( ( compare == 0 ) && ( !m_isStartInclusive ) ) );
        }

        //End range looks only if its not a infinity set. If it is an
        //infinity range, we need to ignore the EndRange check.
        if( ( !isOutside ) && m_endRange != null )
        {
          int compare = CompareHelper( rawDataItem, m_endRange, m_isEndInclusive, sorts );

          // The end test mirrors the start test. When the item yields a value for a sort the bound
          // omits, that key makes the item compare greater in ascending order. So with sorts
          // [Name, Age] and end {Name "B"}, the item {Name "B", Age 1} compares above the end and
          // is outside.
          isOutside = ( ( compare > 0 ) || ( ( compare == 0 ) && ( !m_isEndInclusive ) ) );
        }
      }

      return isOutside;
    }

    internal bool IsFilteredOut( DataPath item )
    {
      bool isOutside = true;

      // A null path, or one whose tail is not a RawDataItem, is reported as filtered out.
      if( ( item != null ) && ( item.LastChild is RawDataItem ) )
      {
        isOutside = false;

        var rawDataItem = ( RawDataItem )item.LastChild;

        if( m_filterPredicate == null )
        {
          // The filtering logic (both local and remote) is initialized only once,
          // since they're expensive to build.

          var localFilter = m_context.Filter;

          Func<object, bool> remoteFilter = null;
          if( m_context.FilterExpression != null )
          {
            // The remote filter predicate wasn't created, let's build one.
            var builder = new PredicateBuilder( m_context.FilterExpression );
            // The expression is turned into a predicate for the context's user object type.
            remoteFilter = builder.ToPredicate( m_context.UserObjectType );
          }

          // With neither filter present, m_filterPredicate stays null, this block runs again on
          // each call, and every raw item passes.
          if( localFilter != null || remoteFilter != null )
          {
            m_filterPredicate = delegate ( object value )
            {
              RawDataItem dataItem = ( RawDataItem )value;

              // The local filter receives the item's Data, while the expression predicate receives
              // the RawDataItem itself. Both must accept for the item to pass, and the local
              // filter runs first.
              if( localFilter != null && !localFilter( dataItem.Data ) )
              {
                // Data was filtered out by local filter.
                return false;
              }

              if( remoteFilter != null && !remoteFilter( value ) )
              {
                // Data was filtered out by remote filter.
                return false;
              }

              return true;
            };
          }
        }

        if( m_filterPredicate != null )
        {
          isOutside = !m_filterPredicate( rawDataItem );
        }
      }

      return isOutside;
    }

    #endregion //Internal Methods

    #region Static Methods

    internal static DataRange All( bool isSelectionRangeInclusive, DataRangeContext context )
    {
      // Both bounds are open with null dictionaries, so IsOutside accepts every raw data item and
      // only the filters can exclude one.
      return new DataRange( null, 
        SourcePosition.BeforeFirst, 
        false, 
        null, 
        SourcePosition.AfterLast, 
        false, 
        context, 
        isSelectionRangeInclusive );
    }

    internal static DataRange From( bool isSelectionRangeInclusive, IDictionary<string, object> rangeStart, bool startInclusive, DataRangeContext context )
    {
      // A null context or null rangeStart leaves the start position null, which the constructor
      // rejects. The end is open at AfterLast.
      SortPosition startPosition = null; 
       
      if( context != null ) 
        startPosition = CreateSortPosition( rangeStart, context.SortDescriptions, startInclusive ); 

      return new DataRange( rangeStart, 
        startPosition, 
        startInclusive, 
        null, 
        SourcePosition.AfterLast, 
        false, 
        context, 
        isSelectionRangeInclusive );
    }

    internal static DataRange From( bool isSelectionRangeInclusive, DataPath rangeStart, bool startInclusive, DataRangeContext context )
    {
      IDictionary<string, object> startValues = null;

      // The start bound's values are read from the item itself, so IsOutside compares by that
      // item's sort values while the ItemPosition keeps the path.
      ItemPosition startPosition = CreateItemPosition( rangeStart );

      if( startPosition != null && context != null )
      {
        startValues = ExtractValues( rangeStart, context.SortDescriptions );
      }

      return new DataRange( startValues, 
        startPosition, 
        startInclusive, 
        null, 
        SourcePosition.AfterLast, 
        false, 
        context, 
        isSelectionRangeInclusive );
    }

    internal static DataRange From( bool isSelectionRangeInclusive, IDictionary<string, object> rangeStart, bool startInclusive, IDictionary<string, object> rangeEnd, bool endInclusive, DataRangeContext context )
    {
      SortPosition startPosition = null; 
      SortPosition endPosition = null; 
       
      if( context != null ) 
      {
        IList<SortDescription> sortDescriptions = context.SortDescriptions; 

        startPosition = CreateSortPosition( rangeStart, sortDescriptions, startInclusive ); 
        // The end uses !endInclusive and the start uses startInclusive, matching the Before/After
        // convention in CreateSortPosition. The constructor may still swap the bounds.
        endPosition = CreateSortPosition( rangeEnd, sortDescriptions, !endInclusive ); 
      } 

      return new DataRange( rangeStart, startPosition, startInclusive, rangeEnd, endPosition, endInclusive, context, isSelectionRangeInclusive );
    }

    internal static DataRange From( bool isSelectionRangeInclusive, DataPath rangeStart, bool startInclusive, IDictionary<string, object> rangeEnd, bool endInclusive, DataRangeContext context )
    {
      IDictionary<string, object> startValues = null;

      // The start comes from an item path and the end from sort values; each bound is built the
      // same way as in the single-kind overloads.
      ItemPosition startPosition = CreateItemPosition( rangeStart );

      SortPosition endPosition = null;

      if( context != null )
      {
        IList<SortDescription> sortDescriptions = context.SortDescriptions;

        if( startPosition != null )
        {
          startValues = ExtractValues( rangeStart, context.SortDescriptions );
        }

        endPosition = CreateSortPosition( rangeEnd, sortDescriptions, !endInclusive );
      }

      return new DataRange( startValues, 
        startPosition, 
        startInclusive, 
        rangeEnd, 
        endPosition, 
        endInclusive, 
        context, 
        isSelectionRangeInclusive );
    }

    internal static DataRange From( bool isSelectionRangeInclusive, IDictionary<string, object> rangeStart, bool startInclusive, DataPath rangeEnd, bool endInclusive, DataRangeContext context )
    {
      IDictionary<string, object> endValues = null;

      SortPosition startPosition = null;

      // The mirror of the previous overload: the start comes from sort values and the end from an
      // item path.
      ItemPosition endPosition = CreateItemPosition( rangeEnd );

      if( context != null )
      {
        IList<SortDescription> sortDescriptions = context.SortDescriptions;

        startPosition = CreateSortPosition( rangeStart, sortDescriptions, startInclusive );

        if( endPosition != null )
        {
          endValues = ExtractValues( rangeEnd, sortDescriptions );  
        }
      }

      return new DataRange( rangeStart, 
        startPosition, 
        startInclusive, 
        endValues, 
        endPosition, 
        endInclusive, 
        context, 
        isSelectionRangeInclusive );
    }

    internal static DataRange From( bool isSelectionRangeInclusive, DataPath rangeStart, bool startInclusive, DataPath rangeEnd, bool endInclusive, DataRangeContext context )
    {
      // When both ends are the same path reference, one ItemPosition and one dictionary serve both
      // bounds. With both ends inclusive, an item whose sort values equal that item's compares 0
      // on each side, so it is inside.
      bool sameDataPath = ReferenceEquals( rangeStart, rangeEnd );

      IDictionary<string, object> startValues = null;
      IDictionary<string, object> endValues = null;

      ItemPosition startPosition = CreateItemPosition( rangeStart );
      ItemPosition endPosition = null;

      if( sameDataPath )
        endPosition = startPosition;
      else
        endPosition = CreateItemPosition( rangeEnd );

      if( context != null )
      { 
        IList<SortDescription> sortDescriptions = context.SortDescriptions; 

        if( startPosition != null )
        {
          startValues = ExtractValues( rangeStart, sortDescriptions );
        }

        if( endPosition != null )
        {
          if( sameDataPath )
            endValues = startValues;
          else
            endValues = ExtractValues( rangeEnd, sortDescriptions );
        }
      } 

      return new DataRange( startValues, 
        startPosition, 
        startInclusive, 
        endValues, 
        endPosition, 
        endInclusive, 
        context, 
        isSelectionRangeInclusive );
    }

    internal static DataRange To( bool isSelectionRangeInclusive, IDictionary<string, object> rangeEnd, bool endInclusive, DataRangeContext context )
    {
      SortPosition endPosition = null; 
       
      if( context != null ) 
        endPosition = CreateSortPosition( rangeEnd, context.SortDescriptions, !endInclusive ); 

      // The open start uses BeforeFirst with a null dictionary. Its inclusive flag has no effect,
      // because IsOutside skips a null bound.
      return new DataRange( 
        null, 
        SourcePosition.BeforeFirst, 
        false, 
        rangeEnd, 
        endPosition, 
        endInclusive, 
        context, 
        isSelectionRangeInclusive );
    }

    internal static DataRange To( bool isSelectionRangeInclusive, DataPath rangeEnd, bool endInclusive, DataRangeContext context )
    {
      IDictionary<string, object> endValues = null;

      // As above, but the end values are read from the item at the end of the path.
      ItemPosition endPosition = CreateItemPosition( rangeEnd );

      if( endPosition != null && context != null )
      {
        endValues = ExtractValues( rangeEnd, context.SortDescriptions );
      }

      return new DataRange( 
        null, 
        SourcePosition.BeforeFirst, 
        false, 
        endValues, 
        endPosition, 
        endInclusive, 
        context, 
        isSelectionRangeInclusive );
    }

    #endregion //Static Methods
    #endregion //Methods
  }
}

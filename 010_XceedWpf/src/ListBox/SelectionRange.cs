/*
 * Describes a selectable span of data items as a lower and an upper bound, plus an optional filter
 * predicate and filter expression. Each bound is a dictionary of sort-property values, or a target
 * item or DataPath. A range is built and edited freely. Freeze then copies the filter and sort
 * descriptions from a DataRangeContext, resolves each bound's target item to a path or the
 * reverse, and fills the bound dictionaries with the target's value for each sort property;
 * afterwards the setters and dictionary edits throw. Contains relies on the data helper stored by
 * Freeze: it orders the two bounds, compares the item's values against each bound property by
 * property in sort order, and finally applies the filters. The nested bound dictionaries wrap a
 * Dictionary, raise changing and changed events around each edit, and read their owner's frozen
 * flag to become read-only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Xceed.Wpf.Data;

namespace Xceed.Wpf.ListBox {
    // the SelectionRange is light enough that it has been made
    // mutable. So, one SelectionRange object can be changed and used
    // for many selection. At the first selection made with the 
    // SelectionRange object, it becomes immutable, i.e. readonly.
    public class SelectionRange {
        /// <summary>
        /// Sort order that the bound dictionaries are keyed and compared by. Freeze replaces its
        /// contents with the context's sort order, but the list instance stays the same, so the
        /// ReadOnlyCollection created in the constructor keeps reflecting it.
        /// </summary>
        private readonly List<SortDescription> m_sortDescriptions = new List<SortDescription>( 0 );
        /// <summary>
        /// Left true by the parameterless, DataPath and item constructors; the filter and sort
        /// constructors set it to false, and the copy constructor carries the source's value over.
        /// </summary>
        private readonly bool m_useDefaultDataRangeContext = true;
        private SelectionType m_selectionType;
        private FilterExpressionBase m_filterExpression;
        /// <summary>
        /// Predicate compiled from the filter expression on first use in IsFilteredOut and reused
        /// for every later item.
        /// </summary>
        private Func<object, bool> m_filterExpressionPredicate;
        private Predicate<object> m_filter;
        private readonly StartRangeDictionary m_startRange;
        private readonly EndRangeDictionary m_endRange;
        private bool m_isSingleItem;
        private DataRangeContext m_dataRangeContext;
        /// <summary>
        /// Lazily computed relations between the two bounds, null until first read; see the
        /// properties of the same names.
        /// </summary>
        private bool? m_isStartRangeBeforeEndRange = null;
        private bool? m_isLowerBoundChildOfUpperBound = null;
        private bool? m_isUpperBoundChildOfLowerBound = null;
        /// <summary>
        /// Set as the last step of Freeze; once true, the SelectionType setter, the IsInclusive
        /// setters and every bound dictionary edit throw InvalidOperationException.
        /// </summary>
        private bool m_frozen;
        /// <summary>
        /// Resolves member values and converts between items and DataPath; supplied by Freeze and
        /// used by Contains and its helpers.
        /// </summary>
        private IDataSourceWrapperHelper m_dataHelper;

        // empty SelectionRange implies ALL
        internal SelectionRange() {
            // The bound dictionaries receive this instance so their IsReadOnly can read the frozen
            // flag and their Clear can reset m_isSingleItem.
            m_startRange = new StartRangeDictionary( this );
            m_endRange = new EndRangeDictionary( this );
            // The wrapper is a live view over m_sortDescriptions, so later AddRange and Clear
            // calls on the list show through without reassigning the property.
            this.SortDescriptions = new ReadOnlyCollection<SortDescription>( m_sortDescriptions );
        }

        // used in conjunction with the DataViewBase.GetSelectionRange(DataPath item) method
        // keeping this internal because it should only be used by the DataViewBase class.
        internal SelectionRange( DataPath item ) : this() {
            if( item == null )
                throw new ArgumentNullException( "item" );

            // Both bounds point at the same path, which together with m_isSingleItem makes
            // IsSingleItem true and lets IsStartRangeBeforeEndRange skip the bound comparison.
            this.StartRangeInfos.SetTargetPath( item );
            this.EndRangeInfos.SetTargetPath( item );
            m_isSingleItem = true;
        }

        // used in conjunction with the DataViewBase.GetSelectionRange(Object item) method
        public SelectionRange( object item ) : this() {
            if( item == null )
                throw new ArgumentNullException( "item" );

            // Both bounds target the same item reference; Freeze later converts it to a DataPath
            // through the data helper and fills the key values of both bounds from it.
            this.StartRangeInfos.SetTargetItem( item );
            this.EndRangeInfos.SetTargetItem( item );
            m_isSingleItem = true;
        }
        // used to create a range which will contains items based on the filterExpression and/or filter

        public SelectionRange( FilterExpressionBase filterExpression, Predicate<object> filter ) : this() {
            // At least one filter is required. The bounds stay empty, so until bounds are set the
            // range is open at both ends and selects by filter alone.
            if(  ( filterExpression == null ) && ( filter == null ) )
                throw new InvalidOperationException( "An attempt was made to create a selection range while both the filterExpression and filter parameters are null." );

            m_filterExpression = filterExpression;
            m_filter = filter;
            // Freeze later replaces both filters with those of the context it receives, whatever
            // was passed here.
            m_useDefaultDataRangeContext = false;
        }

        // used to create a range which will contain items based on the SortDescriptions,
        // the SelectionRange.FilterExpression and the SelectionRange.Filter.
        // The last two can be null.
        public SelectionRange( IEnumerable<SortDescription> sortDescriptons, FilterExpressionBase filterExpression, Predicate<object> filter ) : this() {
            // A null sequence leaves the sort list empty; with no sort descriptions, the bound
            // tests in IsAfterLowerBound and IsBeforeUpperBound go straight to the inclusive
            // flags.
            if( sortDescriptons != null )
                m_sortDescriptions.AddRange( sortDescriptons );

            m_filterExpression = filterExpression;
            m_filter = filter;

            m_useDefaultDataRangeContext = false;
        }

        // used to clone a SelectionRange. Cannot use a simple memberwise
        // clone because of the start and end range dictionaries which have
        // another readonly member, m_selectionRange which must be set
        // to the cloned SelectionRange.
        // keeping this internal because it should only be used by the
        // DataViewBase class.
        internal SelectionRange( SelectionRange selectionRange ) : this() {
            if( selectionRange == null )
                throw new ArgumentNullException( "selectionRange" );

            // The clone starts unfrozen, with no data range context and no data helper, so it can
            // be edited and frozen again.
            m_sortDescriptions.AddRange( selectionRange.SortDescriptions );

            m_filterExpression = selectionRange.FilterExpression;
            m_filter = selectionRange.Filter;
            m_useDefaultDataRangeContext = selectionRange.UseDefaultDataRangeContext;

            m_selectionType = selectionRange.SelectionType;
            // Copies the raw flag; IsSingleItem still rechecks that the copied targets are the
            // same references.
            m_isSingleItem = selectionRange.m_isSingleItem;

            // The clone is not frozen, so these setters do not throw even when the source range is
            // frozen.
            this.StartRangeInfos.IsInclusive = selectionRange.StartRangeInfos.IsInclusive;
            this.EndRangeInfos.IsInclusive = selectionRange.EndRangeInfos.IsInclusive;

            // Only a bound that is set is copied; an open bound is left empty in the clone, so
            // SelectFromStart stays true there as well.
            if( !selectionRange.SelectFromStart ) {
                StartRangeDictionary startRange = selectionRange.StartRangeInfos;

                // When the source bound has a target, only the target is copied and not its key
                // values; those are rebuilt from the target when the clone is frozen.
                this.StartRangeInfos.SetTargetPath( startRange.TargetPath );
                this.StartRangeInfos.SetTargetItem( startRange.TargetItem );

                if( ( startRange.TargetPath == null ) && ( startRange.TargetItem == null ) ) {
                    //no targetpath and no targetitem means that the this range uses an IDictionary to set its
                    //start infos, so just copy the key/values explicitly.
                    foreach( KeyValuePair<string, object> pair in startRange )
                        this.StartRangeInfos.Add( pair );
                }
            }

            // Mirrors the start-bound copy above for the end bound.
            if( !selectionRange.SelectToEnd ) {
                EndRangeDictionary endRange = selectionRange.EndRangeInfos;

                this.EndRangeInfos.SetTargetPath( endRange.TargetPath );
                this.EndRangeInfos.SetTargetItem( endRange.TargetItem );

                if( ( endRange.TargetPath == null ) && ( endRange.TargetItem == null ) ) {
                    //no targetpath and no targetitem means that the this range uses an IDictionary to set its
                    //end infos, so just copy the key/values explicitly. 
                    foreach( KeyValuePair<string, object> pair in endRange )
                        this.EndRangeInfos.Add( pair );
                }
            }
        }

        /// <summary>
        /// Each read returns a new, unfrozen range with both bounds open and no filters, so callers
        /// can modify it without affecting other callers.
        /// </summary>
        public static SelectionRange All {
            get {
                return new SelectionRange();
            }
        }

        public IList<SortDescription> SortDescriptions { get; private set; }

        public SelectionType SelectionType {
            get {
                return m_selectionType;
            }
            set {
                this.CheckFrozen();

                m_selectionType = value;
            }
        }

        public FilterExpressionBase FilterExpression {
            get {
                return m_filterExpression;
            }
        }

        public Predicate<object> Filter {
            get {
                return m_filter;
            }
        }

        public StartRangeDictionary StartRangeInfos {
            get {
                return m_startRange;
            }
        }

        public EndRangeDictionary EndRangeInfos {
            get {
                return m_endRange;
            }
        }

        /// <summary>
        /// Hard-coded to false for every range.
        /// </summary>
        public bool IsEmpty {
            get {
                return false;
            }
        }

        /// <summary>
        /// True only when a single-item constructor set the flag, no Clear has reset it since, and
        /// both bounds still hold the same target item and path references. For example, after
        /// StartRangeInfos.FromItem(x) the flag is reset by Clear, so this is false even if the end
        /// bound also targets x.
        /// </summary>
        internal bool IsSingleItem {
            get {
                return ( m_isSingleItem && ( this.StartRangeInfos.TargetItem == this.EndRangeInfos.TargetItem ) && ( ( object )this.StartRangeInfos.TargetPath == ( object )this.EndRangeInfos.TargetPath ) );
            }
        }

        internal bool UseDefaultDataRangeContext {
            get {
                return m_useDefaultDataRangeContext;
            }
        }

        /// <summary>
        /// A start bound with no target and no keys is open, meaning the range begins at the first
        /// item.
        /// </summary>
        internal bool SelectFromStart {
            get {
                return m_startRange.SelectFromStart;
            }
        }

        internal bool SelectToEnd {
            get {
                return m_endRange.SelectToEnd;
            }
        }

        internal DataRangeContext DataRangeContext {
            get {
                return m_dataRangeContext;
            }
        }

        /// <summary>
        /// Computed once and cached. Open bounds and single-item ranges count as ordered; otherwise
        /// start and end are compared through DataRange.CompareHelper in sort order, and a result
        /// at or below zero means start is the lower bound. A false result makes GetBounds swap the
        /// roles, so a range picked from a later item back to an earlier one still covers the span
        /// between them.
        /// </summary>
        private bool IsStartRangeBeforeEndRange {
            get {
                if( m_isStartRangeBeforeEndRange == null ) {
                    if( this.StartRangeInfos.SelectFromStart || this.EndRangeInfos.SelectToEnd || this.IsSingleItem ) {
                        m_isStartRangeBeforeEndRange = true;
                    } else {
                        m_isStartRangeBeforeEndRange = ( DataRange.CompareHelper( this.StartRangeInfos, 
                            this.StartRangeInfos.IsInclusive, this.EndRangeInfos, this.EndRangeInfos.IsInclusive, 
                            this.SortDescriptions ) <= 0 );
                    }
                }

                return (bool)m_isStartRangeBeforeEndRange;
            }
        }

        /// <summary>
        /// Filled, together with IsUpperBoundChildOfLowerBound, by SetBoundsRelation on the first
        /// read of either one.
        /// </summary>
        private bool IsLowerBoundChildOfUpperBound {
            get {
                if( !m_isLowerBoundChildOfUpperBound.HasValue )
                    this.SetBoundsRelation();

                return m_isLowerBoundChildOfUpperBound.Value;
            }
        }

        private bool IsUpperBoundChildOfLowerBound {
            get {
                if( m_isUpperBoundChildOfLowerBound == null )
                    this.SetBoundsRelation();

                return (bool)m_isUpperBoundChildOfLowerBound;
            }
        }

        private bool IsFrozen {
            get {
                return m_frozen;
            }
        }

        /// <summary>
        /// Delegates to the typed overload; anything that is not a SelectionRange becomes null
        /// there and yields false.
        /// </summary>
        public override bool Equals( object obj ) {
            return this.Equals( obj as SelectionRange );
        }

        public bool Equals( SelectionRange obj ) {
            if( obj == null )
                return false;

            if( ( object )obj == ( object )this )
                return true;

            // Targets are compared by reference, filters with object.Equals, and the bound
            // dictionaries key by key with their values.
            if( ( this.SelectionType != obj.SelectionType ) ||
                ( !object.Equals( this.Filter, obj.Filter ) ) ||
                ( !object.Equals( this.FilterExpression, obj.FilterExpression ) ) ||
                ( this.SelectFromStart != obj.SelectFromStart ) ||
                ( this.SelectToEnd != obj.SelectToEnd ) ||
                ( this.StartRangeInfos.IsInclusive != obj.StartRangeInfos.IsInclusive ) ||
                ( this.EndRangeInfos.IsInclusive != obj.EndRangeInfos.IsInclusive ) ||
                ( ( object )this.StartRangeInfos.TargetPath != ( object )obj.StartRangeInfos.TargetPath ) ||
                ( ( object )this.EndRangeInfos.TargetPath != ( object )obj.EndRangeInfos.TargetPath ) ||
                ( this.StartRangeInfos.TargetItem != obj.StartRangeInfos.TargetItem ) ||
                ( this.EndRangeInfos.TargetItem != obj.EndRangeInfos.TargetItem ) ||
                ( !SelectionRange.Equals( this.StartRangeInfos, obj.StartRangeInfos ) ) ||
                ( !SelectionRange.Equals( this.EndRangeInfos, obj.EndRangeInfos ) ) )
                return false;

            // With both bounds open, sort order cannot affect membership, so differing sort
            // descriptions are ignored; single-item ranges below are treated the same way.
            if( this.SelectFromStart && this.SelectToEnd )
                return true;

            if( this.IsSingleItem )
                return true;

            // Otherwise the sort descriptions must match in the same order, because the bound keys
            // are compared in that order.
            return SortDescriptions.SequenceEqual( obj.SortDescriptions );
        }

        public override int GetHashCode() {
            // A bound that lacks a key for a sort description, or holds a null key value, adds
            // nothing to the hash. A range with no sort descriptions hashes to 17.
            int hash = 17;

            // XOR combining ignores order, and equal value hashes in both bounds cancel. With one
            // sort on Age and Age 30 in both start and end, the result is 17 XOR the sort
            // description's hash.
            foreach( SortDescription sortDescription in SortDescriptions ) {
                hash ^= sortDescription.GetHashCode();

                object value;
                if( this.StartRangeInfos.TryGetValue( sortDescription.PropertyName, out value ) && ( value != null ) )
                    hash ^= value.GetHashCode();

                if( this.EndRangeInfos.TryGetValue( sortDescription.PropertyName, out value ) && ( value != null ) )
                    hash ^= value.GetHashCode();
            }

            return hash;
        }

        internal void Freeze( DataRangeContext context, IDataSourceWrapperHelper dataHelper, bool isDataSourcePrimaryKeyVolatile ) {
            if( context == null )
                throw new ArgumentNullException( "context" );

            if( dataHelper == null )
                throw new ArgumentNullException( "dataHelper" );

            // A second Freeze throws here, before the context or the helper are replaced.
            this.CheckFrozen();

            m_dataRangeContext = context;
            m_dataHelper = dataHelper;

            // make a copy since the DataRangeContext can change
            m_filter = m_dataRangeContext.Filter;
            m_filterExpression = m_dataRangeContext.FilterExpression;

            // Clearing before adding makes the range's sort order exactly the context's and
            // discards descriptions given to the constructor; key values are gathered below for
            // these descriptions.
            m_sortDescriptions.Clear();
            m_sortDescriptions.AddRange( m_dataRangeContext.SortDescriptions );

            // Runs while still unfrozen, because filling the bound dictionaries goes through their
            // Add, which throws once the owner is frozen.
            this.FillKeyValuesFromItems( dataHelper, isDataSourcePrimaryKeyVolatile );

            // set this at the very end in case there are errors in the previous methods calls
            m_frozen = true;
        }

        /// <summary>
        /// Null paths are never contained. The checks short-circuit with bounds before filters, so
        /// IsFilteredOut and its ConvertBack run only for paths inside both bounds.
        /// </summary>
        internal bool Contains( DataPath dataPath ) {
            return ( ( dataPath != null ) && this.IsAfterLowerBound( dataPath ) && this.IsBeforeUpperBound( dataPath ) && !this.IsFilteredOut( dataPath ) );
        }

        /// <summary>
        /// Runs GetBounds and keeps only the lower half, so the cached start/end ordering decides
        /// whether the start or the end dictionary is returned.
        /// </summary>
        internal IDictionary<string, object> GetLowerBound( out bool isInclusive ) {
            IDictionary<string, object> lowerBound;

            bool isLowerBoundInclusive;
            IDictionary<string, object> upperBound;
            bool isUpperBoundInclusive;
            this.GetBounds( out lowerBound, out isLowerBoundInclusive, out upperBound, out isUpperBoundInclusive );

            isInclusive = isLowerBoundInclusive;
            return lowerBound;
        }

        /// <summary>
        /// Counterpart of GetLowerBound that keeps the upper half of GetBounds.
        /// </summary>
        internal IDictionary<string, object> GetUpperBound( out bool isInclusive ) {
            IDictionary<string, object> lowerBound;

            bool isLowerBoundInclusive;
            IDictionary<string, object> upperBound;
            bool isUpperBoundInclusive;
            this.GetBounds( out lowerBound, out isLowerBoundInclusive, out upperBound, out isUpperBoundInclusive );

            isInclusive = isUpperBoundInclusive;
            return upperBound;
        }

        private static bool Equals( IDictionary<string, object> x, IDictionary<string, object> y ) {
            // count should always be the same because
            // the dictionary are built from SortDescriptions
            // and this list is readonly
            if( x.Count != y.Count )
                return false;

            // Each key of x must exist in y with a value equal under object.Equals; with equal
            // counts and unique keys, this makes the two key sets identical.
            foreach( KeyValuePair<string, object> pair in x ) {
                object obj;
                if( !y.TryGetValue( pair.Key, out obj ) )
                    return false;

                if( !object.Equals( pair.Value, obj ) )
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Orders two values of one sort property. The same reference, including both null, gives
        /// 0; null sorts before any value; otherwise a's CompareTo decides, and descending flips
        /// the sign. For example, Compare(40, 30, Descending) gets a positive CompareTo and returns
        /// it negated, so 40 sorts before 30.
        /// </summary>
        private static int Compare( object a, object b, ListSortDirection direction ) {
            int value;

            if( a == b )
                value = 0;
            else if( a == null )
                value = -1;
            else if( b == null )
                value = 1;
            else {
                IComparable comparableObj = ( a as IComparable );
                // Only a must implement IComparable; b is passed as is, so it must be of a type
                // that a's CompareTo accepts.
                if( comparableObj == null )
                    throw new InvalidOperationException( "An attempt was made to compare objects that do not implement IComparable." );

                value = comparableObj.CompareTo( b );
            }

            if( direction == ListSortDirection.Ascending )
                return value;
            else
                return ( -value );
        }

        /// <summary>
        /// Reads each sort property's value from the item at dataPath and adds it under the
        /// property name; the dictionary's Add throws if storage already holds that name.
        /// </summary>
        private static void FillKeyValuesFromItem( IDataSourceWrapperHelper dataHelper, DataPath dataPath, IEnumerable<SortDescription> sortOrder, IDictionary<string, object> storage ) {
            foreach( SortDescription sortDescription in sortOrder ) {
                string propertyName = sortDescription.PropertyName;

                object value = dataHelper.GetMemberValue( propertyName, dataPath );

                storage.Add( propertyName, value );
            }
        }

        /// <summary>
        /// Runs during Freeze before the frozen flag is set. A bound given only as an item gets a
        /// DataPath, and one given only as a path gets its item, so both are known afterwards; the
        /// key values are then read through the path.
        /// </summary>
        private void FillKeyValuesFromItems( IDataSourceWrapperHelper dataHelper, bool isDataSourcePrimaryKeyVolatile ) {
            // if SelectFromStart, use any data source primary key fields.
            if( !this.SelectFromStart ) {
                DataPath path = this.StartRangeInfos.TargetPath;
                object item = this.StartRangeInfos.TargetItem;

                // An item can be resolved to a path only when primary keys are stable; if the data
                // source reports they may have changed, an item-defined bound is rejected.
                if( ( path == null ) && ( item != null ) ) {
                    if( isDataSourcePrimaryKeyVolatile )
                        throw new NotSupportedException( "An attempt was made to add a selection range that defines an item as the start or end range infos to a data source whose primary keys may have changed." );

                    path = dataHelper.Convert( item );

                    if( path == null )
                        throw new NotSupportedException( "Unusable starting item." );

                    this.StartRangeInfos.SetTargetPath( path );
                } else if( ( path != null ) && ( item == null ) ) {
                    item = dataHelper.ConvertBack( path );

                    if( item == null )
                        throw new NotSupportedException( "Unusable starting item." );

                    this.StartRangeInfos.SetTargetItem( item );
                }

                // A bound with neither target keeps whatever keys the caller added directly.
                if( path != null ) {
                    SelectionRange.FillKeyValuesFromItem( dataHelper, path, this.SortDescriptions, this.StartRangeInfos );
                }//else the StartRangeInfos dictionary contains the 'custom' keys
            }//else use any data source primary key field.

            // if SelectToEnd, use any data source primary key fields.
            if( !this.SelectToEnd ) {
                // Same resolution as for the start bound, applied to the end bound.
                DataPath path = this.EndRangeInfos.TargetPath;
                object item = this.EndRangeInfos.TargetItem;

                if( ( path == null ) && ( item != null ) ) {
                    if( isDataSourcePrimaryKeyVolatile )
                        throw new InvalidOperationException( "An attempt was made to add a selection range that defines an item as the start or end range infos to a data source whose primary keys may have changed." );

                    path = dataHelper.Convert( item );

                    if( path == null )
                        throw new NotSupportedException( "Unusable ending item." );

                    this.EndRangeInfos.SetTargetPath( path );
                } else if( ( path != null ) && ( item == null ) ) {
                    item = dataHelper.ConvertBack( path );

                    if( item == null )
                        throw new NotSupportedException( "Unusable ending item." );

                    this.EndRangeInfos.SetTargetItem( item );
                }

                if( path != null ) {
                    SelectionRange.FillKeyValuesFromItem( dataHelper, path, this.SortDescriptions, this.EndRangeInfos );
                }//else the EndRangeInfos dictionary contains the 'custom' keys
            }//else use any data source primary key field.
        }

        /// <summary>
        /// Maps start and end onto lower and upper using IsStartRangeBeforeEndRange, carrying each
        /// dictionary's own IsInclusive along with it.
        /// </summary>
        private void GetBounds( out IDictionary<string, object> lowerBound, out bool isLowerBoundInclusive, out IDictionary<string, object> upperBound, out bool isUpperBoundInclusive ) {
            if( this.IsStartRangeBeforeEndRange ) {
                lowerBound = this.StartRangeInfos;
                isLowerBoundInclusive = this.StartRangeInfos.IsInclusive;

                upperBound = this.EndRangeInfos;
                isUpperBoundInclusive = this.EndRangeInfos.IsInclusive;
            } else {
                lowerBound = this.EndRangeInfos;
                isLowerBoundInclusive = this.EndRangeInfos.IsInclusive;

                upperBound = this.StartRangeInfos;
                isUpperBoundInclusive = this.StartRangeInfos.IsInclusive;
            }
        }

        private void GetBounds( out IDictionary<string, object> lowerBound, out IDictionary<string, object> upperBound ) {
            bool isLowerBoundInclusive;
            bool isUpperBoundInclusive;

            this.GetBounds( out lowerBound, out isLowerBoundInclusive, out upperBound, out isUpperBoundInclusive );
        }

        /// <summary>
        /// Walks the sort descriptions in order. While both bounds hold equal values, both flags
        /// are true and the walk continues; the first differing pair sets both false and stops. At
        /// the first property held by only one bound, that bound is marked the child of the other.
        /// Example: lower {Country: CA, City: X} and upper {Country: CA} make the lower bound the
        /// child of the upper one.
        /// </summary>
        private void SetBoundsRelation() {
            // Both start false, so with no sort descriptions, or when neither bound has the first
            // property, the relation is false both ways.
            m_isLowerBoundChildOfUpperBound = false;
            m_isUpperBoundChildOfLowerBound = false;

            IDictionary<string, object> lowerBound;
            IDictionary<string, object> upperBound;
            this.GetBounds( out lowerBound, out upperBound );

            foreach( SortDescription sortDescription in SortDescriptions ) {
                string propetyName = sortDescription.PropertyName;
                object lowerBVal;
                bool foundLowerB = lowerBound.TryGetValue( propetyName, out lowerBVal );
                object upperBVal;
                bool foundUpperB = upperBound.TryGetValue( propetyName, out upperBVal );

                if( foundLowerB && foundUpperB ) {
                    bool equals = object.Equals( lowerBVal, upperBVal );
                    m_isLowerBoundChildOfUpperBound = equals;
                    m_isUpperBoundChildOfLowerBound = equals;

                    // test for more SortDescription
                    if( equals )
                        continue;

                    return;
                }

                // if they are the same, still need to test for inclusive/exclusive or +oo/-oo
                m_isLowerBoundChildOfUpperBound = ( foundLowerB && !foundUpperB );
                m_isUpperBoundChildOfLowerBound = ( !foundLowerB && foundUpperB );
                return;
            }
        }

        /// <summary>
        /// Tests the item against the lower bound property by property in sort order: the first
        /// differing value decides, and a full tie falls back to inclusiveness. With ascending
        /// LastName then FirstName and lower bound {LastName: B, FirstName: C}, item (B, D) ties
        /// then wins, so it is after; item (A, Z) loses on LastName, so it is not.
        /// </summary>
        private bool IsAfterLowerBound( DataPath dataPath ) {
            if( this.SelectFromStart )
                return true;

            bool isLowerBoundInclusive;
            IDictionary<string, object> lowerBound = this.GetLowerBound( out isLowerBoundInclusive );
            bool isUpperBoundChildOfLowerBound = this.IsUpperBoundChildOfLowerBound;

            foreach( SortDescription sortDescription in SortDescriptions ) {
                string propertyName = sortDescription.PropertyName;
                object lowerBVal;
                // When the bound stops short of a sort property, every item tying on the earlier
                // keys counts as after it, if the bound is inclusive or the upper bound shares
                // those keys and carries more.
                if( !lowerBound.TryGetValue( propertyName, out lowerBVal ) )
                    return ( isUpperBoundChildOfLowerBound || isLowerBoundInclusive );

                // The item's value is read through the helper set by Freeze; descending properties
                // invert the sign, so "after" follows display order.
                int cmp = SelectionRange.Compare( m_dataHelper.GetMemberValue( propertyName, dataPath ), lowerBVal, sortDescription.Direction );
                if( cmp != 0 ) {

                    // Because cmp == 0 should fall in the last "if"
                    return ( cmp > 0 );
                }
            }

            // false if item is lowerBound and not inclusive
            // true if item is lowerbound and inclusive
            return isLowerBoundInclusive;
        }

        /// <summary>
        /// Mirror of IsAfterLowerBound against the upper bound: the first differing property must
        /// place the item before the bound, and a full tie falls back to the upper bound's
        /// inclusiveness.
        /// </summary>
        private bool IsBeforeUpperBound( DataPath dataPath ) {
            if( this.SelectToEnd )
                return true;

            bool isUpperBoundInclusive;
            IDictionary<string, object> upperBound = this.GetUpperBound( out isUpperBoundInclusive );
            bool isLowerBoundChildOfUpperBound = this.IsLowerBoundChildOfUpperBound;

            foreach( SortDescription sortDescription in SortDescriptions ) {
                string propertyName = sortDescription.PropertyName;
                object upperBVal;
                // A bound lacking this property admits every item tying on the earlier keys, when
                // it is inclusive or the lower bound shares those keys and carries more.
                if( !upperBound.TryGetValue( propertyName, out upperBVal ) )
                    return ( isLowerBoundChildOfUpperBound || isUpperBoundInclusive );

                int cmp = SelectionRange.Compare( m_dataHelper.GetMemberValue( propertyName, dataPath ), upperBVal, sortDescription.Direction );
                if( cmp != 0 ) {

                    // Because cmp == 0 should fall in the last "if"
                    return ( cmp < 0 );
                }
            }

            // false if item is upperBound and not inclusive
            // true if item is upperbound and inclusive
            return isUpperBoundInclusive;
        }

        /// <summary>
        /// Resolves the item from the path. A path with no item is treated as filtered out, and so
        /// is an item rejected by either filter; both filters must accept it.
        /// </summary>
        private bool IsFilteredOut( DataPath dataPath ) {
            if( dataPath == null )
                return true;

            object item = m_dataHelper.ConvertBack( dataPath );
            if( item == null )
                return true;

            if( ( this.Filter != null ) && !this.Filter( item ) )
                return true;

            if( ( this.FilterExpression != null ) ) {
                // Built for the runtime type of the first item tested and reused afterwards, so
                // later items go to a predicate made for that type.
                if( m_filterExpressionPredicate == null ) {
                    PredicateBuilder predicateBuilder = new PredicateBuilder( this.FilterExpression );
                    m_filterExpressionPredicate = predicateBuilder.ToPredicate( item.GetType() );
                }

                if( !m_filterExpressionPredicate( item ) )
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Guards the SelectionType setter and Freeze, so a range can be frozen only once.
        /// </summary>
        private void CheckFrozen() {
            if( this.IsFrozen ) {
                throw new InvalidOperationException( "The Selection is read only." );
            }
        }

        /// <summary>
        /// Start bound: key values by sort property name, or a target item or path whose values
        /// Freeze fills in. Inclusive by default.
        /// </summary>
        public sealed class StartRangeDictionary : NotificationDictionary<string, object> {  
            private bool m_isInclusive = true;

            internal StartRangeDictionary( SelectionRange selectionRange )
                : base( selectionRange ) {
            }

            public bool IsInclusive {
                get {
                    return m_isInclusive;
                }
                set {
                    this.CheckReadOnly();

                    m_isInclusive = value;
                }
            }

            /// <summary>
            /// Open when no target and no keys are set; Clear, and so FromStart, returns the bound
            /// to this state.
            /// </summary>
            internal bool SelectFromStart {
                get {
                    return ( ( this.TargetPath == null ) && ( this.TargetItem == null ) && ( this.Count == 0 ) );
                }
            }

            public void FromStart() {
                this.Clear();
            }

            /// <summary>
            /// Clearing first drops any keys, the old path and the owner's single-item flag, so
            /// only the new item defines the bound until Freeze.
            /// </summary>
            public void FromItem( object item ) {
                this.Clear();

                this.SetTargetItem( item );
            }

            internal void FromPath( DataPath path ) {
                this.Clear();

                this.SetTargetPath( path );
            }
        }

        /// <summary>
        /// End-bound counterpart of StartRangeDictionary, with the same inclusive default and the
        /// same rule for being open.
        /// </summary>
        public sealed class EndRangeDictionary : NotificationDictionary<string, object> {
            private bool m_isInclusive = true;

            internal EndRangeDictionary( SelectionRange selectionRange ) : base( selectionRange ) {
            }

            public bool IsInclusive {
                get {
                    return m_isInclusive;
                }
                set {
                    this.CheckReadOnly();

                    m_isInclusive = value;
                }
            }

            internal bool SelectToEnd {
                get {
                    return ( ( this.TargetPath == null ) && ( this.TargetItem == null ) && ( this.Count == 0 ) );
                }
            }

            /// <summary>
            /// Opens the end bound so the range runs to the last item; also clears the owner's
            /// single-item flag.
            /// </summary>
            public void ToEnd() {
                this.Clear();
            }

            public void ToItem( object item ) {
                this.Clear();

                this.SetTargetItem( item );
            }

            internal void ToPath( DataPath path ) {
                this.Clear();

                this.SetTargetPath( path );
            }
        }

        // This collection implements IDictionary<TKey, TValue> and offers
        // the notification which ObservableCollection would have provided.
        public abstract class NotificationDictionary<TKey, TValue> : IDictionary<TKey, TValue> {
            /// <summary>
            /// Owning range; read for its frozen flag, and written by Clear to reset its
            /// single-item flag.
            /// </summary>
            SelectionRange m_selectionRange;
            DataPath m_targetPath;
            object m_targetItem;
            /// <summary>
            /// Holds only the key values; the target item and path are kept apart, so Count and
            /// enumeration ignore them.
            /// </summary>
            Dictionary<TKey, TValue> m_wrappedDictionary = new Dictionary<TKey, TValue>();

            internal NotificationDictionary( SelectionRange selectionRange ) {
                m_selectionRange = selectionRange;
            }

            internal object TargetItem {
                get {
                    return m_targetItem;
                }
            }

            internal DataPath TargetPath {
                get {
                    return m_targetPath;
                }
            }

            #region INotifyCollectionChanged-like events

            /// <summary>
            /// Raised before and after each edit made through Add, Remove, the indexer or Clear;
            /// SetTargetItem and SetTargetPath raise neither.
            /// </summary>
            public event EventHandler DictionaryChanging;
            public event EventHandler DictionaryChanged;

            #endregion

            #region IDictionary<TKey, TValue> Members

            /// <summary>
            /// The read-only check comes before DictionaryChanging, so a frozen range throws
            /// without notifying; a duplicate key makes the wrapped Add throw.
            /// </summary>
            public void Add( TKey key, TValue value ) {
                this.CheckReadOnly();

                this.OnDictionaryChanging();
                m_wrappedDictionary.Add( key, value );
                this.OnDictionaryChanged();
            }

            public bool ContainsKey( TKey key ) {
                return m_wrappedDictionary.ContainsKey( key );
            }

            public ICollection<TKey> Keys {
                get {
                    return m_wrappedDictionary.Keys;
                }
            }

            public bool Remove( TKey key ) {
                this.CheckReadOnly();

                this.OnDictionaryChanging();
                bool value = m_wrappedDictionary.Remove( key );
                this.OnDictionaryChanged();

                return value;
            }

            public bool TryGetValue( TKey key, out TValue value ) {
                return m_wrappedDictionary.TryGetValue( key, out value );
            }

            public ICollection<TValue> Values {
                get {
                    return m_wrappedDictionary.Values;
                }
            }

            public TValue this[ TKey key ] {
                get {
                    return m_wrappedDictionary[ key ];
                }
                set {
                    this.CheckReadOnly();

                    this.OnDictionaryChanging();
                    m_wrappedDictionary[ key ] = value;
                    this.OnDictionaryChanged();
                }
            }

            #endregion //IDictionary<TKey,TValue> Members

            #region ICollection<KeyValuePair<TKey, TValue>> Members

            public void Add( KeyValuePair<TKey, TValue> item ) {
                this.CheckReadOnly();

                this.OnDictionaryChanging();
                ( ( ICollection<KeyValuePair<TKey, TValue>> )m_wrappedDictionary ).Add( item );
                this.OnDictionaryChanged();
            }

            /// <summary>
            /// Besides the keys, drops the target item and path and resets the owner's
            /// m_isSingleItem, so FromStart, ToEnd and the From and To methods all turn a
            /// single-item range into a general one.
            /// </summary>
            public void Clear() {
                this.CheckReadOnly();

                this.OnDictionaryChanging();

                m_wrappedDictionary.Clear();
                this.m_targetItem = null;
                this.m_targetPath = null;
                m_selectionRange.m_isSingleItem = false;

                this.OnDictionaryChanged();
            }

            public bool Contains( KeyValuePair<TKey, TValue> item ) {
                return ( ( ICollection<KeyValuePair<TKey, TValue>> )m_wrappedDictionary ).Contains( item );
            }

            public void CopyTo( KeyValuePair<TKey, TValue>[] array, int arrayIndex ) {
                ( ( ICollection<KeyValuePair<TKey, TValue>> )m_wrappedDictionary ).CopyTo( array, arrayIndex );
            }

            public int Count {
                get {
                    return m_wrappedDictionary.Count;
                }
            }

            /// <summary>
            /// Becomes true as soon as the owning range is frozen; a Dictionary's own ICollection
            /// view is not read-only.
            /// </summary>
            public bool IsReadOnly {
                get {
                    return ( m_selectionRange.IsFrozen || ( ( ICollection<KeyValuePair<TKey, TValue>> )m_wrappedDictionary ).IsReadOnly );
                }
            }

            public bool Remove( KeyValuePair<TKey, TValue> item ) {
                this.CheckReadOnly();

                this.OnDictionaryChanging();
                bool value = ( ( ICollection<KeyValuePair<TKey, TValue>> )m_wrappedDictionary ).Remove( item );
                this.OnDictionaryChanged();

                return value;
            }

            #endregion //ICollection<KeyValuePair<TKey, TValue>>

            #region IEnumerable<KeyValuePair<TKey, TValue>> Members

            public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
                return m_wrappedDictionary.GetEnumerator();
            }

            #endregion //IEnumerable<KeyValuePair<TKey, TValue>>

            #region IEnumerable Members

            IEnumerator IEnumerable.GetEnumerator() {
                return ( ( IEnumerable )m_wrappedDictionary ).GetEnumerator();
            }

            #endregion //IEnumerable

            protected void OnDictionaryChanging() {
                if( DictionaryChanging != null )
                    DictionaryChanging( this, EventArgs.Empty );
            }

            protected void OnDictionaryChanged() {
                if( DictionaryChanged != null )
                    DictionaryChanged( this, EventArgs.Empty );
            }

            /// <summary>
            /// Called by every mutator here and by the IsInclusive setters; SetTargetItem and
            /// SetTargetPath do not call it.
            /// </summary>
            protected void CheckReadOnly() {
                if( this.IsReadOnly ) {
                    throw new InvalidOperationException( "The collection is read only." );
                }
            }

            /// <summary>
            /// Sets the target without a read-only check, without change events, and without
            /// clearing existing keys.
            /// </summary>
            internal void SetTargetItem( object item ) {
                m_targetItem = item;
            }

            internal void SetTargetPath( DataPath path ) {
                m_targetPath = path;
            }
        }
    }
}

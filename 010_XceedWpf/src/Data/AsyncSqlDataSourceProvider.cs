/*
 * Adapts SQL-backed asynchronous providers to the generic asynchronous provider query pipeline,
 * and supplies the change-event arguments and collection wrapper used with data sources. The
 * abstract provider converts each count, data or stat request's filter expression into a
 * SqlFilterExpressionResult through the subclass's formatter, then hands off to the matching
 * subclass Begin/End pair; group counts are refused. A count stat function is routed through
 * BeginCount inside an AsyncResult tagged with a static call id, which lets EndExecuteStatQuery
 * tell it apart from other stat results. DataSourceChangedEventArgs checks which item lists each
 * action needs and keeps read-only copies of them. DataSourceCollection wraps any enumerable,
 * works out its element type and relays its change notifications through a weak event manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xceed.Wpf.Data
{
    /// <summary>
    /// Subclasses provide the SQL formatter and three Begin/End pairs (count, data, stat); the
    /// sealed capability flags keep filtering on and jumping and group operations off, while
    /// CanCount stays false until a subclass overrides it, which also keeps the count stat path and
    /// CanCalculateStats off.
    /// </summary>
    public abstract class AsyncSqlDataSourceProvider : AsyncDataSourceProvider
    {
        /// <summary>
        /// Called only for a non-null filter expression; the formatter's GetResult becomes the
        /// filter argument handed to every Begin method below.
        /// </summary>
        protected abstract SqlFilterExpressionFormatter GetSqlQueryBuilder( FilterExpressionBase expression );
        protected abstract IAsyncResult BeginCount( SqlFilterExpressionResult filter, AsyncCallback callback, object state );
        protected abstract CountQueryResult EndCount( IAsyncResult asyncResult );
        protected abstract IAsyncResult BeginGetData( int take, long skip, IEnumerable<System.ComponentModel.SortDescription> sortOrder, SqlFilterExpressionResult filter, AsyncCallback callback, object state );
        protected abstract DataQueryResult EndGetData( IAsyncResult asyncResult );
        protected abstract IAsyncResult BeginGetStatResult( Xceed.Wpf.Data.Stats.StatFunction statFunction, SqlFilterExpressionResult filter, AsyncCallback callback, object state );
        protected abstract StatQueryResult EndGetStatResult( IAsyncResult asyncResult );

        protected AsyncSqlDataSourceProvider()
        {
        }

        public override bool CanSkip
        {
            get
            {
                return true;
            }
        }

        public sealed override bool CanFilter
        {
            get
            {
                return true;
            }
        }

        public sealed override bool CanFilterGroup
        {
            get
            {
                return false;
            }
        }

        public sealed override bool CanJump
        {
            get
            {
                return false;
            }
        }

        public sealed override bool CanJumpToItem
        {
            get
            {
                return false;
            }
        }

        public override bool CanCount
        {
            get
            {
                return false;
            }
        }

        public sealed override bool CanGroupCount
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Follows CanCount, so a subclass that turns counting on also enables stats unless it
        /// overrides this as well.
        /// </summary>
        public override bool CanCalculateStats
        {
            get
            {
                return this.CanCount;
            }
        }

        internal override bool CanFilterPredicate
        {
            get
            {
                return false;
            }
        }

        protected sealed override IAsyncResult BeginExecuteCountQuery( CountQueryParameters queryParameters, AsyncCallback callback, object state )
        {
            // With no filter request this yields null, so BeginCount receives null when every row
            // is to be counted.
            SqlFilterExpressionResult filter = this.GetSqlFilterExpression( queryParameters.Filter );
            return this.BeginCount( filter, callback, state );
        }

        protected sealed override CountQueryResult EndExecuteCountQuery( IAsyncResult asyncResult )
        {
            return this.EndCount( asyncResult );
        }

        protected sealed override IAsyncResult BeginExecuteDataQuery( DataQueryParameters queryParameters, AsyncCallback callback, object state )
        {
            // A missing sort becomes an empty sequence, never null, and a missing Skip or Take
            // becomes 0, so a Take of zero and an absent Take both reach BeginGetData as 0.
            IEnumerable<System.ComponentModel.SortDescription> sortOrder = ( queryParameters.Sort == null ) ? Enumerable.Empty<System.ComponentModel.SortDescription>() : queryParameters.Sort.SortDescriptions;
            long skip = ( queryParameters.Skip != null ) ? queryParameters.Skip.Count : 0;
            int take = ( queryParameters.Take != null ) ? queryParameters.Take.Count : 0;
            SqlFilterExpressionResult filter = this.GetSqlFilterExpression( queryParameters.Filter );

            return this.BeginGetData( take, skip, sortOrder, filter, callback, state );
        }

        protected sealed override DataQueryResult EndExecuteDataQuery( IAsyncResult asyncResult )
        {
            return this.EndGetData( asyncResult );
        }

        protected sealed override IAsyncResult BeginExecuteGroupCountQuery( GroupCountQueryParameters queryParameters, AsyncCallback callback, object state )
        {
            // Group counts are never supported here, matching CanGroupCount, which is sealed to
            // false.
            throw new NotSupportedException();
        }

        protected sealed override GroupCountQueryResult EndExecuteGroupCountQuery( IAsyncResult asyncResult )
        {
            throw new NotSupportedException();
        }

        protected sealed override IAsyncResult BeginExecuteStatQuery( StatQueryParameters queryParameters, AsyncCallback callback, object state )
        {
            SqlFilterExpressionResult filter;
            Stats.StatFunction statFunction = queryParameters.Function.StatFunction;

            Stats.CountFunction countFunction = statFunction as Stats.CountFunction;
            FilterRequest filterRequest = queryParameters.Filter;

            // Only a CountFunction on a provider that can count takes this path; any other
            // function, or CanCount false, goes to BeginGetStatResult with the request filter
            // unchanged.
            if( countFunction != null && this.CanCount )
            {
                FilterExpressionBase expression = ( filterRequest != null ) ? filterRequest.Expression : null;
                // Single throws when the count function reports no source property or more than
                // one.
                string propertyName = countFunction.GetSourcePropertyNames().Single();
                Type propertyType = this.GetElementMemberType( propertyName );

                // A nullable member needs an explicit null test: counting with nulls and no request
                // filter uses "member equals null", counting without them ANDs in "member not
                // equal null". A non-nullable member counts every row that matches the request
                // filter.
                if( DataUtils.IsNullableType( propertyType ) )
                {
                    if( countFunction.IncludeNullValues )
                    {
                        var equalsNullExpression = new FilterExpression( propertyName, FilterOperator.Equal, null );

                        // A request filter is kept as is, so the count covers only the filtered
                        // rows, whether or not their member is null.
                        if( expression == null )
                        {
                            expression = equalsNullExpression;
                        }
                    }
                    else
                    {
                        // Example: request filter Age > 30 on a nullable Age with
                        // IncludeNullValues false becomes (Age != null) AND (Age > 30), so null
                        // rows are excluded from the count.
                        var notEqualsNullExpression = new FilterExpression( propertyName, FilterOperator.NotEqual, null );

                        if( expression != null )
                        {
                            expression = new AndFilterExpression( notEqualsNullExpression, expression );
                        }
                        else
                        {
                            expression = notEqualsNullExpression;
                        }
                    }
                }

                // For a nullable member the expression is never null at this point; for a
                // non-nullable member with no request filter it is null and every row is counted.
                filter = this.GetSqlFilterExpression( expression );

                // The caller gets this wrapper rather than BeginCount's own result; the inner
                // result is read back in EndExecuteStatQuery through GetLastAsyncResult.
                var result = new AsyncResult( ExecuteStatQueryCallId, callback, state );
                result.Start( ( cb, st ) => this.BeginCount( filter, cb, st ), null );
                return result;
            }

            filter = this.GetSqlFilterExpression( filterRequest );

            return this.BeginGetStatResult( statFunction, filter, callback, state );
        }

        protected sealed override StatQueryResult EndExecuteStatQuery( IAsyncResult asyncResult )
        {
            // The tag has to be tested first, because a wrapper from the count path has to be
            // unwrapped before EndCount sees it, whereas any other result belongs to
            // BeginGetStatResult.
            if( asyncResult.UseCallId( ExecuteStatQueryCallId ) )
            {
                CountQueryResult countResult = this.EndCount( asyncResult.GetLastAsyncResult<IAsyncResult>() );
                // The row count becomes the stat value, e.g. 42 matching rows give a StatResult of
                // 42.
                var statResult = new Stats.StatResult( countResult.Count );
                return new StatQueryResult( statResult );
            }

            return this.EndGetStatResult( asyncResult );
        }

        /// <summary>
        /// Count is offered only when the provider can count: always for non-nullable types, and
        /// for nullable types only if the filter operators include both Equal and NotEqual, since
        /// the count path builds its null tests with them. Example: an int? column supporting only
        /// Equal gets no count function.
        /// </summary>
        protected override IEnumerable<Type> GetSupportedStatFunctions( Type dataType )
        {
            if( this.CanCount )
            {
                bool addType = !DataUtils.IsNullableType( dataType );

                if( !addType && this.CanFilter )
                {
                    List<FilterOperator> operators = this.GetSupportedFilterOperators( dataType ).ToList();
                    addType = operators.Contains( FilterOperator.Equal )
                        && operators.Contains( FilterOperator.NotEqual );
                }

                if( addType )
                {
                    yield return typeof( Stats.CountFunction );
                }
            }
        }

        /// <summary>
        /// A null request means no SQL filter; otherwise the request's expression is formatted.
        /// </summary>
        private SqlFilterExpressionResult GetSqlFilterExpression( FilterRequest request )
        {
            if( request == null )
                return null;

            return this.GetSqlFilterExpression( request.Expression );
        }

        private SqlFilterExpressionResult GetSqlFilterExpression( FilterExpressionBase expression )
        {
            // The formatter is requested only for a non-null expression, so GetSqlQueryBuilder
            // never receives null from here.
            if( expression == null )
                return null;

            SqlFilterExpressionFormatter sqlQueryBuilder = this.GetSqlQueryBuilder( expression );
            return sqlQueryBuilder.GetResult();
        }

        /// <summary>
        /// Static, so every provider instance shares one id for tagging its count-path wrappers.
        /// </summary>
        private static readonly Guid ExecuteStatQueryCallId = DataUtils.CreateCallId();
    }

    /// <summary>
    /// Each constructor fixes the action and its lists; after construction NewItems, OldItems and
    /// ItemsChanged are never null, holding empty read-only lists when nothing was supplied.
    /// </summary>
    public class DataSourceChangedEventArgs : System.EventArgs
    {
        private System.Collections.ObjectModel.ReadOnlyCollection<object> m_newItems;
        private System.Collections.ObjectModel.ReadOnlyCollection<object> m_oldItems;
        private System.Collections.ObjectModel.ReadOnlyCollection<ItemChangedDescription> m_itemsChanged;

        /// <summary>
        /// Only Reset may be built without item lists; any other action passed here throws.
        /// </summary>
        public DataSourceChangedEventArgs( DataSourceChangedAction action )
        {
            if( action != DataSourceChangedAction.Reset )
            {
                throw new ArgumentException( "Only the Reset action is supported by this constructor.", "action" );
            }

            Initialize( action, null, null, null );
        }

        /// <summary>
        /// Add needs newItems, Remove needs oldItems and Replace needs both; any other action value
        /// is accepted with whatever lists are given, null lists becoming empty.
        /// </summary>
        public DataSourceChangedEventArgs( DataSourceChangedAction action, IEnumerable<object> newItems, IEnumerable<object> oldItems )
        {
            if( action == DataSourceChangedAction.Add
                && newItems == null )
            {
                throw new ArgumentException( "newItems must be specified when the Add action is specified.", "newItems" );
            }

            if( action == DataSourceChangedAction.Remove
                && oldItems == null )
            {
                throw new ArgumentException( "oldItems must be specified when the Remove action is specified.", "oldItems" );
            }

            if( action == DataSourceChangedAction.Replace )
            {
                if( newItems == null )
                {
                    throw new ArgumentException( "newItems must be specified when the Replace action is specified.", "newItems" );
                }

                if( oldItems == null )
                {
                    throw new ArgumentException( "oldItems must be specified when the Replace action is specified.", "oldItems" );
                }
            }

            Initialize( action, newItems, oldItems, null );
        }

        /// <summary>
        /// Builds an ItemChanged event; the descriptions are required and the new and old lists are
        /// left empty.
        /// </summary>
        public DataSourceChangedEventArgs( IEnumerable<ItemChangedDescription> itemsChanged )
        {
            if( itemsChanged == null )
            {
                throw new ArgumentNullException( "itemsChanged" );
            }

            Initialize( DataSourceChangedAction.ItemChanged, null, null, itemsChanged );
        }

        public DataSourceChangedAction Action { get; private set; }

        public System.Collections.Generic.IList<object> NewItems
        {
            get
            {
                return m_newItems;
            }
        }

        private void SetNewItems( IEnumerable<object> items )
        {
            // The input is enumerated once into a new list, so later changes to the caller's
            // sequence do not show through the read-only wrapper; null gives an empty list.
            List<object> list = ( items != null ) ? new List<object>( items ) : new List<object>( 0 );
            m_newItems = new System.Collections.ObjectModel.ReadOnlyCollection<object>( list );
        }

        public System.Collections.Generic.IList<object> OldItems
        {
            get
            {
                return m_oldItems;
            }
        }

        private void SetOldItems( IEnumerable<object> items )
        {
            List<object> list = ( items != null ) ? new List<object>( items ) : new List<object>( 0 );
            m_oldItems = new System.Collections.ObjectModel.ReadOnlyCollection<object>( list );
        }

        public System.Collections.Generic.IList<ItemChangedDescription> ItemsChanged
        {
            get
            {
                return m_itemsChanged;
            }
        }

        private void SetItemsChanged( IEnumerable<ItemChangedDescription> items )
        {
            List<ItemChangedDescription> list = ( items != null ) ? new List<ItemChangedDescription>( items ) : new List<ItemChangedDescription>( 0 );
            m_itemsChanged = new System.Collections.ObjectModel.ReadOnlyCollection<ItemChangedDescription>( list );
        }

        /// <summary>
        /// Sets the action first, then the three lists, each of which becomes an empty read-only
        /// list when its argument is null.
        /// </summary>
        private void Initialize( DataSourceChangedAction action, IEnumerable<object> newItems, IEnumerable<object> oldItems, IEnumerable<ItemChangedDescription> itemsChanged )
        {
            this.Action = action;
            this.SetNewItems( newItems );
            this.SetOldItems( oldItems );
            this.SetItemsChanged( itemsChanged );
        }
    }

    /// <summary>
    /// Wraps an enumerable, possibly an ICollectionView whose SourceCollection is read through,
    /// exposing it as a non-generic ICollection with a known element type and relayed change
    /// notifications.
    /// </summary>
    internal class DataSourceCollection : System.Collections.ICollection, System.Collections.Specialized.INotifyCollectionChanged, Utils.ISLWeakEventListener
    {
        internal DataSourceCollection( System.Collections.IEnumerable dataSource )
        {
            if( dataSource == null )
                throw new ArgumentNullException( "dataSource" );

            m_dataSource = dataSource;

            // Subscribes through the weak event manager instead of the event itself; notifications
            // come back through ReceiveWeakEvent.
            System.Collections.Specialized.INotifyCollectionChanged sourceNotifier = dataSource as System.Collections.Specialized.INotifyCollectionChanged;
            if( sourceNotifier != null )
            {
                Utils.SLCollectionChangedEventManager.AddListener( sourceNotifier, this );
            }

            // Element type order: the source's own type, then a view's SourceCollection, then
            // object. Example: List<Customer> gives Customer, while a non-generic ArrayList
            // implements no IEnumerable<T> and falls back to object.
            m_elementType = GetElementType( dataSource.GetType() );
            if( m_elementType == null )
            {
                System.ComponentModel.ICollectionView view = dataSource as System.ComponentModel.ICollectionView;
                System.Collections.IEnumerable sourceCollection = ( view != null ) ? view.SourceCollection : null;

                if( sourceCollection != null )
                {
                    m_elementType = GetElementType( sourceCollection.GetType() );
                }
            }

            if( m_elementType == null )
            {
                m_elementType = typeof( object );
            }
        }

        /// <summary>
        /// Takes the lock on SyncRoot and uses ICollection.Count when the source, or a view's
        /// SourceCollection, is a collection; otherwise it enumerates every item to count them.
        /// </summary>
        public int Count
        {
            get
            {
                lock( ( ( System.Collections.ICollection )this ).SyncRoot )
                {
                    System.Collections.ICollection col = this.GetSourceCollection();
                    int count = 0;

                    if( col != null )
                    {
                        count = col.Count;
                    }
                    else
                    {
                        foreach( object item in this.GetSourceEnumerable() )
                        {
                            count++;
                        }
                    }

                    return count;
                }
            }
        }

        internal Type ElementType
        {
            get
            {
                return m_elementType;
            }
        }

        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Items come from a view's SourceCollection rather than through the view, so they follow
        /// the source collection's order.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return this.GetSourceEnumerable().GetEnumerator();
        }

        private System.Collections.ICollection GetSourceCollection()
        {
            System.Collections.ICollection col = m_dataSource as System.Collections.ICollection;
            if( col == null )
            {
                System.ComponentModel.ICollectionView view = m_dataSource as System.ComponentModel.ICollectionView;
                if( view != null )
                {
                    col = view.SourceCollection as System.Collections.ICollection;
                }
            }

            return col;
        }

        private System.Collections.IEnumerable GetSourceEnumerable()
        {
            System.Collections.IEnumerable items = m_dataSource;
            System.ComponentModel.ICollectionView view = items as System.ComponentModel.ICollectionView;
            if( view != null )
            {
                items = view.SourceCollection;
            }

            return items;
        }

        private static Type GetElementType( Type dataSourceType )
        {
            if( dataSourceType != null )
            {
                if( dataSourceType.IsArray )
                {
                    return dataSourceType.GetElementType();
                }

                // Returns the first IEnumerable<T> found; Type.GetInterfaces has no guaranteed
                // order, so a type with several such interfaces may resolve to any of them.
                foreach( Type i in dataSourceType.GetInterfaces() )
                {
                    if( i.IsGenericType && ( i.GetGenericTypeDefinition() == typeof( System.Collections.Generic.IEnumerable<> ) ) )
                    {
                        return i.GetGenericArguments()[ 0 ];
                    }
                }
            }

            return null;
        }

        #region System.Collections.ICollection Members

        bool System.Collections.ICollection.IsSynchronized
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Locks on the source's own SyncRoot when it is an ICollection, otherwise on the source
        /// object itself; a view is not unwrapped here, and an exception from the source's SyncRoot
        /// also falls back to the source object.
        /// </summary>
        object System.Collections.ICollection.SyncRoot
        {
            get
            {
                try
                {
                    System.Collections.ICollection items = this.m_dataSource as System.Collections.ICollection;

                    if( items != null )
                        return items.SyncRoot;

                    // just to be sure to get back an object to lock on...
                    return m_dataSource;

                }
                catch( Exception )
                {
                    return m_dataSource;
                }
            }
        }

        /// <summary>
        /// Copies items in enumeration order starting at index; Array.SetValue throws when the
        /// array is too short, after the earlier items have already been written.
        /// </summary>
        void System.Collections.ICollection.CopyTo( Array array, int index )
        {
            if( array == null )
                throw new ArgumentNullException( "array" );

            System.Collections.ICollection thisCollection = this;
            lock( thisCollection.SyncRoot )
            {
                foreach( object item in thisCollection )
                {
                    array.SetValue( item, index );
                    index++;
                }
            }
        }

        #endregion

        #region ISLWeakEventListener Members

        /// <summary>
        /// Only notifications from SLCollectionChangedEventManager are handled: they are re-raised
        /// with this wrapper as sender and reported as handled even with no subscribers, while any
        /// other manager type returns false.
        /// </summary>
        bool Utils.ISLWeakEventListener.ReceiveWeakEvent( Type managerType, object sender, EventArgs e )
        {
            if( managerType == typeof( Utils.SLCollectionChangedEventManager ) )
            {
                if( this.CollectionChanged != null )
                {
                    this.CollectionChanged( this, ( System.Collections.Specialized.NotifyCollectionChangedEventArgs )e );
                }

                return true;
            }

            return false;
        }

        #endregion

        // Fields
        private Type m_elementType;
        /// <summary>
        /// Set once in the constructor and never null, since a null source is rejected there.
        /// </summary>
        private System.Collections.IEnumerable m_dataSource;
        private object m_syncRoot = new object();
    }
}

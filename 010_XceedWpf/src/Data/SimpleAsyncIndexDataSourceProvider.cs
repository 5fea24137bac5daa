/*
 * Turns the framework's structured queries (count, data, group count, statistics, find) into a
 * small set of Begin/End methods that a derived class implements. A derived class must supply
 * counting, unsorted ranges and sorted ranges. It may override optional virtuals for single-group
 * counts, group counts, statistics and find. Each sealed Begin override picks a derived Begin
 * method from the query parameters and wraps that call in an AsyncResult tagged with a call id.
 * The matching End override reads the tag back and calls the matching derived End method. When an
 * instance is built, reflection detects which optional Begin methods the concrete type overrides,
 * and the capability flags are set from that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.ComponentModel;
using System.Linq.Expressions;
using Xceed.Wpf.Data.Stats;
using Xceed.Wpf.Data.Utils;

namespace Xceed.Wpf.Data
{
    /// <summary>
    /// Derived classes implement only the abstract Begin/End pairs; every optional virtual pair
    /// throws NotSupportedException unless overridden.
    /// </summary>
    public abstract class SimpleAsyncIndexDataSourceProvider : AsyncIndexDataSourceProvider
    {
        /// <summary>
        /// The four flags are computed once in the constructor from which virtual methods the
        /// runtime type overrides, and are read-only afterwards.
        /// </summary>
        private bool m_canFilterGroup;
        private bool m_canFind;
        private bool m_canGroupCount;
        private bool m_canCalculateStats;

        /// <summary>
        /// Each query branch has its own id, created once per type, so an End method can tell which
        /// Begin branch produced a result and reject a result from a different kind of query.
        /// </summary>
        private static readonly Guid ExecuteDataQueryCallId = DataUtils.CreateCallId();
        private static readonly Guid ExecuteCountQueryCallId = DataUtils.CreateCallId();
        private static readonly Guid ExecuteCountSingleGroupQueryCallId = DataUtils.CreateCallId();
        private static readonly Guid ExecuteFindQueryCallId = DataUtils.CreateCallId();
        private static readonly Guid ExecuteGroupCountQueryCallId = DataUtils.CreateCallId();

        private static readonly Guid ExecuteSingleGroupCountQueryCallId = DataUtils.CreateCallId();
        private static readonly Guid ExecuteStatQueryCallId = DataUtils.CreateCallId();
        private static readonly Guid ExecuteSingleGroupStatQueryCallId = DataUtils.CreateCallId();
        #region Protected Abstract Methods

        protected abstract IAsyncResult BeginCount( AsyncCallback callback, object state );

        protected abstract long EndCount( IAsyncResult asyncResult );

        /// <summary>
        /// index is the number of items to skip and count the number to return. count is
        /// int.MaxValue when the query has no Take.
        /// </summary>
        protected abstract IAsyncResult BeginGetRange( long index, int count, AsyncCallback callback, object state );

        protected abstract IEnumerable EndGetRange( IAsyncResult asyncResult );

        protected abstract IAsyncResult BeginGetSortedRange( IEnumerable<SortDescription> sortOrder, long index, int count, AsyncCallback callback, object state );

        protected abstract IEnumerable EndGetSortedRange( IAsyncResult asyncResult );
        #endregion

        #region Constructors

        /// <summary>
        /// InitializeFeatures uses GetType, which gives the concrete derived type even inside this
        /// base constructor, so overrides are detected before the derived constructor body runs.
        /// </summary>
        protected SimpleAsyncIndexDataSourceProvider()
        {
            this.InitializeFeatures();
        }

        #endregion

        #region Public Properties

        public override bool CanFilterGroup
        {
            get
            {
                return m_canFilterGroup;
            }
        }

        public override bool CanFind
        {
            get
            {
                return m_canFind;
            }
        }

        public override bool CanGroupCount
        {
            get
            {
                return m_canGroupCount;
            }
        }

        public override bool CanCalculateStats
        {
            get
            {
                return m_canCalculateStats;
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// When overridden in derived class, begins an asynchronous operation to count number of items in the single grouping by given field values.
        /// </summary>
        /// <param name="callback">The method to call when the asynchronous operation is complete.</param>
        /// <param name="state">User-provided data that will be passed to <paramref name="callback"/>.</param>
        protected virtual IAsyncResult BeginCountSingleGroup( IEnumerable<FieldValue> fieldValues, AsyncCallback callback, object state )
        {
            // Default for an optional feature. InitializeFeatures detects whether this Begin
            // method is overridden, and the matching capability flag stays false unless it is.
            throw new NotSupportedException();
        }

        protected virtual long EndCountSingleGroup( IAsyncResult asyncResult )
        {
            throw new NotSupportedException();
        }

        protected virtual IAsyncResult BeginGetGroupCount( IEnumerable<SortDescription> sortOrder, long index, int count, AsyncCallback callback, object state )
        {
            throw new NotSupportedException();
        }

        protected virtual IEnumerable<long> EndGetGroupCount( IAsyncResult asyncResult )
        {
            throw new NotSupportedException();
        }

        protected virtual IAsyncResult BeginGetSingleGroupCount( IEnumerable<SortDescription> sortOrder, IEnumerable<FieldValue> fieldValues, long index, int count, AsyncCallback callback, object state )
        {
            throw new NotSupportedException();
        }

        protected virtual IEnumerable<long> EndGetSingleGroupCount( IAsyncResult asyncResult )
        {
            throw new NotSupportedException();
        }

        protected virtual IAsyncResult BeginGetStatResult( StatFunction statFunction, AsyncCallback callback, object state )
        {
            throw new NotSupportedException();
        }

        protected virtual StatResult EndGetStatResult( IAsyncResult asyncResult )
        {
            throw new NotSupportedException();
        }

        protected virtual IAsyncResult BeginGetSingleGroupStatResult( StatFunction statFunction, IEnumerable<FieldValue> fieldValues, AsyncCallback callback, object state )
        {
            throw new NotSupportedException();
        }

        protected virtual StatResult EndGetSingleGroupStatResult( IAsyncResult asyncResult )
        {
            throw new NotSupportedException();
        }

        protected virtual IAsyncResult BeginFind( IEnumerable<SortDescription> sortOrder, IEnumerable<FindValue> fieldValues, FindPosition position, AsyncCallback callback, object state )
        {
            throw new NotSupportedException();
        }

        protected virtual FindResult EndFind( IAsyncResult asyncResult )
        {
            throw new NotSupportedException();
        }

        #endregion

        #region AsyncIndexDataSourceProvider Overrides

        /// <summary>
        /// A filter group means a count within one group. Its field values come from pairing the
        /// sort descriptions with the group values, so Sort must be set whenever FilterGroup is.
        /// </summary>
        protected sealed override IAsyncResult BeginExecuteCountQuery( CountQueryParameters queryParameters, AsyncCallback callback, object state )
        {
            AsyncResult asyncResult;

            if( queryParameters.FilterGroup != null )
            {
                // ToList evaluates the pairing once, here, so the lambda below captures a fixed
                // list rather than a deferred Zip over the query parameters.
                var fieldValues = this.GetFieldValues( queryParameters.Sort.SortDescriptions, queryParameters.FilterGroup.Values ).ToList();

                asyncResult = new AsyncResult( ExecuteCountSingleGroupQueryCallId, callback, state );
                asyncResult.Start( ( cb, st ) => this.BeginCountSingleGroup( fieldValues, cb, st ), null );
            }
            else
            {
                asyncResult = new AsyncResult( ExecuteCountQueryCallId, callback, state );
                asyncResult.Start( ( cb, st ) => this.BeginCount( cb, st ), null );
            }

            return asyncResult;
        }

        protected sealed override CountQueryResult EndExecuteCountQuery( IAsyncResult asyncResult )
        {
            long count;
            // The inner IAsyncResult returned by the derived Begin method is taken out of the
            // wrapper, because the derived End method expects that object rather than the wrapper.
            var lastAsyncResult = asyncResult.GetLastAsyncResult<IAsyncResult>();

            // A result tagged with the single-group id goes to EndCountSingleGroup. Anything else
            // must carry the plain count id, otherwise ValidateCallEnd rejects it.
            if( asyncResult.UseCallId( ExecuteCountSingleGroupQueryCallId ) )
            {
                count = this.EndCountSingleGroup( lastAsyncResult );
            }
            else
            {
                asyncResult.ValidateCallEnd( ExecuteCountQueryCallId );

                count = this.EndCount( lastAsyncResult );
            }

            return new CountQueryResult( count );
        }

        /// <summary>
        /// Missing Skip means start at 0 and missing Take means int.MaxValue. For example, Skip 20
        /// and Take 50 with no Sort call BeginGetRange(20, 50). A Sort with no Skip or Take calls
        /// BeginGetSortedRange(sort, 0, int.MaxValue).
        /// </summary>
        protected sealed override IAsyncResult BeginExecuteDataQuery( DataQueryParameters queryParameters, AsyncCallback callback, object state )
        {
            var sortOrder = ( queryParameters.Sort != null ) ? queryParameters.Sort.SortDescriptions : null;
            var index = ( queryParameters.Skip != null ) ? queryParameters.Skip.Count : 0;
            var count = ( queryParameters.Take != null ) ? queryParameters.Take.Count : int.MaxValue;
            var callRangeMethod = sortOrder == null;

            Func<AsyncCallback, object, IAsyncResult> beginMethod;

            if( callRangeMethod )
            {
                beginMethod = ( cb, st ) => this.BeginGetRange( index, count, cb, st );
            }
            else
            {
                beginMethod = ( cb, st ) => this.BeginGetSortedRange( sortOrder, index, count, cb, st );
            }

            // The branch choice is stored as a bool in CallContext, because both branches share
            // one call id and End needs it to pick EndGetRange or EndGetSortedRange.
            var asyncResult = new ContextAsyncResult( ExecuteDataQueryCallId, callback, state )
            {
                CallContext = callRangeMethod
            };

            asyncResult.Start( beginMethod, null );

            return asyncResult;
        }

        protected sealed override DataQueryResult EndExecuteDataQuery( IAsyncResult asyncResult )
        {
            asyncResult.ValidateCallEnd( ExecuteDataQueryCallId );

            // The cast assumes the result came from BeginExecuteDataQuery, which ValidateCallEnd
            // has just checked through the call id.
            var result = ( ContextAsyncResult )asyncResult;
            var lastAsyncResult = result.LastIAsyncResult;

            IEnumerable data;

            if( ( bool )result.CallContext )
            {
                data = this.EndGetRange( lastAsyncResult );
            }
            else
            {
                data = this.EndGetSortedRange( lastAsyncResult );
            }

            return new DataQueryResult( data );
        }

        /// <summary>
        /// Sort and Take are required here and are read without null checks; Skip defaults to 0.
        /// </summary>
        protected sealed override IAsyncResult BeginExecuteGroupCountQuery( GroupCountQueryParameters queryParameters, AsyncCallback callback, object state )
        {
            var sortOrder = queryParameters.Sort.SortDescriptions;
            var index = ( queryParameters.Skip != null ) ? queryParameters.Skip.Count : 0;
            var length = queryParameters.Take.Count;
            AsyncResult asyncResult;

            if( queryParameters.FilterGroup != null )
            {
                // For a filter group, the group's values are paired with the sort descriptions,
                // and the same sort order is passed along with them.
                var fieldValues = this.GetFieldValues( queryParameters.Sort.SortDescriptions, queryParameters.FilterGroup.Values )
                                      .ToList();

                asyncResult = new AsyncResult( ExecuteSingleGroupCountQueryCallId, callback, state );
                asyncResult.Start( ( cb, st ) => this.BeginGetSingleGroupCount( sortOrder, fieldValues, index, length, cb, st ), null );
            }
            else
            {
                asyncResult = new AsyncResult( ExecuteGroupCountQueryCallId, callback, state );
                asyncResult.Start( ( cb, st ) => this.BeginGetGroupCount( sortOrder, index, length, cb, st ), null );
            }

            return asyncResult;
        }

        protected sealed override GroupCountQueryResult EndExecuteGroupCountQuery( IAsyncResult asyncResult )
        {
            IEnumerable<long> count;
            var lastAsyncResult = asyncResult.GetLastAsyncResult<IAsyncResult>();

            if( asyncResult.UseCallId( ExecuteSingleGroupCountQueryCallId ) )
            {
                count = this.EndGetSingleGroupCount( lastAsyncResult );
            }
            else
            {
                asyncResult.ValidateCallEnd( ExecuteGroupCountQueryCallId );

                count = this.EndGetGroupCount( lastAsyncResult );
            }


            return new GroupCountQueryResult( count );
        }

        /// <summary>
        /// Chooses between a statistic over all data and one restricted to a filter group. As with
        /// the other queries, the single-group branch reads Sort without a null check.
        /// </summary>
        protected sealed override IAsyncResult BeginExecuteStatQuery( StatQueryParameters queryParameters, AsyncCallback callback, object state )
        {
            var statFunction = queryParameters.Function.StatFunction;
            AsyncResult asyncResult;

            if( queryParameters.FilterGroup != null )
            {
                var fieldValues = this.GetFieldValues( queryParameters.Sort.SortDescriptions, queryParameters.FilterGroup.Values )
                                      .ToList();

                asyncResult = new AsyncResult( ExecuteSingleGroupStatQueryCallId, callback, state );
                asyncResult.Start( ( cb, st ) => this.BeginGetSingleGroupStatResult( statFunction, fieldValues, cb, st ), null );
            }
            else
            {
                asyncResult = new AsyncResult( ExecuteStatQueryCallId, callback, state );
                asyncResult.Start( ( cb, st ) => this.BeginGetStatResult( statFunction, cb, st ), null );
            }

            return asyncResult;
        }

        protected sealed override StatQueryResult EndExecuteStatQuery( IAsyncResult asyncResult )
        {
            StatResult statResult;
            var lastAsyncResult = asyncResult.GetLastAsyncResult<IAsyncResult>();

            if( asyncResult.UseCallId( ExecuteSingleGroupStatQueryCallId ) )
            {
                statResult = this.EndGetSingleGroupStatResult( lastAsyncResult );
            }
            else
            {
                asyncResult.ValidateCallEnd( ExecuteStatQueryCallId );

                statResult = this.EndGetStatResult( lastAsyncResult );
            }

            return new StatQueryResult( statResult );
        }

        /// <summary>
        /// Find has a single branch, so it needs neither a context flag nor a second id. Sort and
        /// Find must both be set.
        /// </summary>
        protected sealed override IAsyncResult BeginExecuteFindQuery( FindQueryParameters queryParameters, AsyncCallback callback, object state )
        {
            var sortOrder = queryParameters.Sort.SortDescriptions;
            var fieldValues = queryParameters.Find.Values;
            var position = queryParameters.Find.Position;

            var asyncResult = new AsyncResult( ExecuteFindQueryCallId, callback, state );
            asyncResult.Start( ( cb, st ) => this.BeginFind( sortOrder, fieldValues, position, cb, st ), null );

            return asyncResult;
        }

        protected sealed override FindQueryResult EndExecuteFindQuery( IAsyncResult asyncResult )
        {
            asyncResult.ValidateCallEnd( ExecuteFindQueryCallId );

            var lastAsyncResult = asyncResult.GetLastAsyncResult<IAsyncResult>();

            return new FindQueryResult( this.EndFind( lastAsyncResult ) );
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Pairs sort descriptions with group values by position, and stops at the shorter
        /// sequence. Sort [A, B] with values [x, y] gives FieldValue(A, x), FieldValue(B, y). With
        /// only [x], it gives just FieldValue(A, x).
        /// </summary>
        private IEnumerable<FieldValue> GetFieldValues( IEnumerable<SortDescription> sortOrder, IEnumerable<FilterGroupValue> values )
        {
            return sortOrder.Zip( values, ( sort, value ) => new FieldValue( sort.PropertyName, value.Value ) );
        }

        /// <summary>
        /// Only the Begin method of each optional pair is checked. A derived class that overrides
        /// one must also override its End counterpart, or the End call throws
        /// NotSupportedException.
        /// </summary>
        private void InitializeFeatures()
        {
            var type = this.GetType();

            bool canCountSingleGroup = DataUtils.IsMethodImplemented( DataUtils.GetMethodDefinition( ( IEnumerable<FieldValue> fieldValues, AsyncCallback callback, object state ) => this.BeginCountSingleGroup( fieldValues, callback, state ) ), type );
            bool canGetGroupCount = DataUtils.IsMethodImplemented( DataUtils.GetMethodDefinition( ( IEnumerable<SortDescription> sortOrder, long index, int count, AsyncCallback callback, object state ) => this.BeginGetGroupCount( sortOrder, index, count, callback, state ) ), type );
            bool canGetSingleGroupCount = DataUtils.IsMethodImplemented( DataUtils.GetMethodDefinition( ( IEnumerable<SortDescription> sortOrder, IEnumerable<FieldValue> fieldValues, long index, int count, AsyncCallback callback, object state ) => this.BeginGetSingleGroupCount( sortOrder, fieldValues, index, count, callback, state ) ), type );
            bool canGetStatResult = DataUtils.IsMethodImplemented( DataUtils.GetMethodDefinition( ( StatFunction statFunction, AsyncCallback callback, object state ) => this.BeginGetStatResult( statFunction, callback, state ) ), type );
            bool canGetSingleGroupStatResult = DataUtils.IsMethodImplemented( DataUtils.GetMethodDefinition( ( StatFunction statFunction, IEnumerable<FieldValue> fieldValues, AsyncCallback callback, object state ) => this.BeginGetSingleGroupStatResult( statFunction, fieldValues, callback, state ) ), type );
            bool canFind = DataUtils.IsMethodImplemented( DataUtils.GetMethodDefinition( ( IEnumerable<SortDescription> sortOrder, IEnumerable<FindValue> findValues, FindPosition position, AsyncCallback callback, object state ) => this.BeginFind( sortOrder, findValues, position, callback, state ) ), type );

            // Group count needs both find and group count. Stats need only BeginGetStatResult.
            m_canFind = canFind;
            m_canGroupCount = m_canFind && canGetGroupCount;
            m_canCalculateStats = canGetStatResult;
            // Filtering by group needs the single-group count, plus the single-group variant of
            // every other feature that is enabled. For example, overriding BeginCountSingleGroup
            // and BeginGetStatResult but not BeginGetSingleGroupStatResult enables stats and
            // disables group filtering.
            m_canFilterGroup = canCountSingleGroup && ( !m_canGroupCount || canGetSingleGroupCount ) && ( !m_canCalculateStats || canGetSingleGroupStatResult );
        }
        #endregion
    }
}

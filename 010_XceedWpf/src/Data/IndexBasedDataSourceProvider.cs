/*
 * Wraps a child provider that can count and skip so that every item it returns carries an IndexKey
 * recording its position in the query, which lets callers jump to items and sort by that position.
 * Data and stat queries go through a private IndexHelper, which calls the child's internal query
 * methods. The data results come back as IndexDataObject values, which EndExecuteDataQueryCore
 * turns into IndexDataItem wrappers. Initialize creates the helper that those Core overrides use.
 * The wrap and unwrap overrides add or strip the IndexDataItem layer around the child's
 * RawDataItem.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace Xceed.Wpf.Data
{
  public sealed class IndexBasedDataSourceProvider : ParentDataSourceProvider
  {
    private IndexHelper m_indexHelper;

    public IndexBasedDataSourceProvider( DataSourceProvider dataSourceProvider )
      : base( dataSourceProvider )
    {
      // Rejects stacking two index layers: neither a provider of this same type nor any
      // IndexDataSourceProvider may be the child.
      if( dataSourceProvider.GetType() == this.GetType() )
        throw new ArgumentException( "Cannot reference a DataSourceProvider of the same type.", "dataSourceProvider" );
      
      if( typeof( IndexDataSourceProvider ).IsAssignableFrom( dataSourceProvider.GetType() ) )
        throw new ArgumentException( "The DataSourceProvider must not be of type IndexDataSourceProvider.", "dataSourceProvider" );

      // Both capabilities are checked at construction, so a child lacking either fails here rather
      // than during a query.
      if( !dataSourceProvider.CanCount )
        throw new ArgumentException( "The DataSourceProvider requires count capabilities.", "dataSourceProvider" );

      if( !dataSourceProvider.CanSkip )
        throw new ArgumentException( "The DataSourceProvider requires skip capabilities.", "dataSourceProvider" );
    }

		public sealed override bool CanCount
    {
			get
			{
        return true;
      }
    }

		public sealed override bool CanGroupCount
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
				return true;
      }
    }

		public sealed override bool CanSkip
    {
			get
			{
        return true;
      }
    }

    internal sealed override bool CanSort
    {
      get
      {
        return true;
      }
    }

    internal sealed override bool CanJumpToDeletedItem
    {
      get
      {
        return true;
      }
    }

    internal sealed override bool IsPrimaryKeyVolatile
    {
      get
      {
        return true;
      }
    }

    protected override void Initialize()
    {
      // When the base reports sort support, PrimaryKeyInfo becomes the helper's default sort
      // order; otherwise the helper gets no default order. The helper is assigned before
      // base.Initialize, and the Core query overrides dereference it.
      if( base.CanSort )
        m_indexHelper = new IndexHelper( this.ChildDataSourceProvider, this.PrimaryKeyInfo );
      else
        m_indexHelper = new IndexHelper( this.ChildDataSourceProvider, Enumerable.Empty<SortDescription>() );

      base.Initialize();
    }

    protected override IEnumerable<SortDescription> GetPrimaryKeyInfo()
    {
      // The only primary key is the synthetic index key, ascending.
      yield return new SortDescription( IndexDataItem.IndexKeyName, ListSortDirection.Ascending );
    }

    internal override IEnumerable<FilterOperator> SupportedFilterOperators( System.Type dataType )
    {
      // IndexKey values cannot be filtered on, so the synthetic member offers no operators.
      if( dataType == typeof( IndexKey ) )
        return Enumerable.Empty<FilterOperator>();

      return base.SupportedFilterOperators( dataType );
    }

    internal override bool IsSortOrderSupported( IEnumerable<SortDescription> sortOrder )
    {
      // Index-key entries are removed before asking the base; for example, [index key asc, Name
      // desc] is checked as [Name desc], and a list holding only the index key is accepted without
      // asking.
      var supportedSortOrder = sortOrder.Where( ( sd ) => ( sd.PropertyName != IndexDataItem.IndexKeyName ) ).ToList();
      
      if( supportedSortOrder.Count == 0 )
        return true;

      return base.IsSortOrderSupported( supportedSortOrder );
    }

    internal sealed override bool CanJumpTo( IEnumerable<SortDescription> properties )
    {
      // Jumping is allowed only when the requested properties include the index key; null or a
      // list without it returns false.
      if( !this.CanJump )
        return false;

      if( properties != null )
        return properties.Any( ( item ) => ( item.PropertyName == IndexDataItem.IndexKeyName ) );

      return false;
    }

    internal override bool FindElementMemberType( string memberName, out System.Type type )
    {
      if( memberName == IndexDataItem.IndexKeyName )
      {
        type = typeof( IndexKey );
        return true;
      }

      return base.FindElementMemberType( memberName, out type );
    }

    internal override IAsyncResult BeginExecuteDataQueryCore( DataQueryParameters queryParameters,
      AsyncCallback callback, object state )
    {
			return m_indexHelper.BeginGetItems( queryParameters, callback, state );
    }

		internal override DataQueryResult EndExecuteDataQueryCore( IAsyncResult asyncResult )
    {
      // Each entry is an IndexDataObject whose DataObject must already be a RawDataItem from the
      // child, or the cast throws. The key records this provider, the query context and the
      // position, and the inline and total counts pass through unchanged.
      DataQueryResult queryResult = m_indexHelper.EndGetItems( asyncResult );

      List<IndexDataItem> indexDataItems = new List<IndexDataItem>();
      
      foreach( IndexDataObject dataObject in queryResult.Data.Cast<IndexDataObject>() )
      {
        RawDataItem dataItem = ( RawDataItem )( dataObject.DataObject );
        IndexKey indexKey = new IndexKey( this, dataObject.Context, dataObject.Index );
        IndexDataItem indexDataItem = new IndexDataItem( dataItem, indexKey );

        indexDataItems.Add( indexDataItem );
      }
      
      return new DataQueryResult( indexDataItems, queryResult.InlineCount, queryResult.TotalCount );
    }

    internal override IAsyncResult BeginExecuteStatQueryCore( StatQueryParameters queryParameters,
      AsyncCallback callback, object state )
    {
			return m_indexHelper.BeginGetStatValue( queryParameters, callback, state );
    }

		internal override StatQueryResult EndExecuteStatQueryCore( IAsyncResult asyncResult )
    {
      return m_indexHelper.EndGetStatValue( asyncResult );
    }

		internal override bool TryWrapDataObject(
      object item, out RawDataItem dataItem )
		{
			// An incoming IndexDataItem is unwrapped so the base wraps its child instead.
			IndexDataItem indexDataItem = item as IndexDataItem;
			object value = ( indexDataItem != null ) ? indexDataItem.ChildDataItem : item;

			if( !base.TryWrapDataObject( value, out dataItem ) )
				return false;

			// The existing wrapper, with its positioned key, is reused only when the base returned
			// the same child item. Otherwise a new wrapper gets a key built with
			// DataQueryContext.None, which carries no position.
			if( ( indexDataItem == null ) || !Object.Equals( value, dataItem ) )
			{
				IndexKey indexKey = new IndexKey( this, DataQueryContext.None );
				indexDataItem = new IndexDataItem( dataItem, indexKey );
			}

			dataItem = indexDataItem;
			return true;
		}

		internal override bool TryUnwrapDataObject( RawDataItem dataItem, out object item )
		{
			IndexDataItem indexDataItem = dataItem as IndexDataItem;

			if( indexDataItem != null )
				return base.TryUnwrapDataObject( indexDataItem.ChildDataItem, out item );

			item = null;
			return false;
		}

		internal override bool TryUnwrapLayer( RawDataItem dataItem, out object item )
		{
			IndexDataItem indexDataItem = dataItem as IndexDataItem;

			// Succeeds only when the base can unwrap the child, yet hands back the IndexDataItem
			// itself rather than the base's result.
			if( ( indexDataItem != null )
				&& base.TryUnwrapLayer( indexDataItem.ChildDataItem, out item ) )
			{
				item = indexDataItem;
				return true;
			}

			item = null;
			return false;
		}

		/// <summary>
		/// Adapts the index helper to the child provider by forwarding count, data and stat queries
		/// to the child's internal query methods.
		/// </summary>
		private class IndexHelper : IndexDataSourceProviderHelper
    {
      DataSourceProvider m_dataSourceProvider;

      internal IndexHelper( DataSourceProvider dataSourceProvider, IEnumerable<SortDescription> defaultSortOrder )
        : base( defaultSortOrder )
      {
        if( dataSourceProvider == null )
          throw new ArgumentNullException( "dataSourceProvider" );
        
        m_dataSourceProvider = dataSourceProvider;
      }

      protected override bool CanSortBy(IEnumerable<SortDescription> sortOrder)
      {
        return m_dataSourceProvider.IsSortOrderSupported(sortOrder);
      }

      protected override IAsyncResult BeginCountQuery(CountQueryParameters queryParameters,
        AsyncCallback callback, object state)
      {
        return m_dataSourceProvider.BeginExecuteCountQueryInternal(queryParameters, callback, state);
      }

      protected override CountQueryResult EndCountQuery(IAsyncResult asyncResult)
      {
        return m_dataSourceProvider.EndExecuteCountQueryInternal(asyncResult);
      }

      protected override IAsyncResult BeginDataQuery(DataQueryParameters queryParameters,
        AsyncCallback callback, object state)
      {
        return m_dataSourceProvider.BeginExecuteDataQueryInternal(queryParameters, callback, state);
      }

      protected override DataQueryResult EndDataQuery(IAsyncResult asyncResult)
      {
        return m_dataSourceProvider.EndExecuteDataQueryInternal(asyncResult);
      }

      protected override IAsyncResult BeginGroupCountQuery( GroupCountQueryParameters queryParameters,
        AsyncCallback callback, object state )
      {
        // Group counts are refused here, in line with CanGroupCount returning false; both
        // group-count methods throw NotSupportedException.
        throw new NotSupportedException();
      }

      protected override GroupCountQueryResult EndGroupCountQuery(
        IAsyncResult asyncResult )
      {
        throw new NotSupportedException();
      }

			protected override IAsyncResult BeginStatQuery(StatQueryParameters queryParameters,
				AsyncCallback callback, object state)
			{
        return m_dataSourceProvider.BeginExecuteStatQueryInternal(queryParameters, callback, state);
			}

      protected override StatQueryResult EndStatQuery(IAsyncResult asyncResult)
			{
        return m_dataSourceProvider.EndExecuteStatQueryInternal(asyncResult);
			}
		}
  }
}

/*
 * Provides the positioned-item layer for providers whose data is addressed by index. IndexDataItem
 * wraps a child RawDataItem together with an IndexKey and exposes that key under the reserved
 * member name IndexKeyName. IndexDataObject is a raw result entry that pairs an object with its
 * position and query context. IndexDataSourceProvider is the abstract base: subclasses implement
 * the Begin/End *Indexed query pairs and a private IndexHelper forwards to them. The sealed Core
 * overrides route count, data, group-count and stat queries through that helper, which Initialize
 * creates, and wrap each data result into an IndexDataItem.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Xceed.Wpf.Data
{
	#region IndexDataItem Class

	[System.Diagnostics.DebuggerDisplay( "Data = {Data}" )]
  internal class IndexDataItem : RawDataItem
  {
    /// <summary>
    /// Reserved member name under which an item's IndexKey is exposed, sorted on and resolved as a
    /// member type.
    /// </summary>
    internal const string IndexKeyName = "#@@_INDEX_KEY_@@#";

    /// <summary>
    /// The base is built over the child's Data, while the child itself is kept for Delete and for
    /// the providers' unwrap methods.
    /// </summary>
    internal IndexDataItem( RawDataItem dataItem, IndexKey index )
      : base( dataItem.Data )
    {
      if( index == null )
        throw new ArgumentNullException( "index" );
      
      this.ChildDataItem = dataItem;
      this.Index = index;
    }

    internal RawDataItem ChildDataItem
    {
      get;
      private set;
    }

    internal IndexKey Index
    {
      get;
      private set;
    }

		/// <summary>
		/// Kept as the base hash so it agrees with Equals, whose final test is the base comparison.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override bool Equals( object obj )
		{
			if( obj == null )
				return false;

			if( obj == this )
				return true;

			// A non-IndexDataItem is never equal, whatever the base comparison would say.
			if( !( obj is IndexDataItem ) )
				return false;

			return base.Equals( obj );
		}

    protected override bool FindDataMemberValue( string memberName, out object value )
    {
      // The reserved name resolves to the IndexKey; any other member falls through to the base
      // lookup.
      if( memberName == IndexKeyName )
      {
        value = this.Index;
        return true;
      }
      return base.FindDataMemberValue( memberName, out value );
    }

		internal override void Delete()
		{
			// Deletion is forwarded to the child item.
			if( this.ChildDataItem != null )
				this.ChildDataItem.Delete();
		}
  }

	#endregion

	#region IndexDataObject Struct

  /// <summary>
  /// One raw entry of an indexed query result: the object as returned, its position, and the
  /// context of the query that produced it. The EndExecuteDataQueryCore overrides turn each entry
  /// into an IndexDataItem.
  /// </summary>
  internal struct IndexDataObject
  {
    public readonly object DataObject;
    public readonly long Index;
    public readonly DataQueryContext Context;

    internal IndexDataObject( object dataObject, long index, DataQueryContext context )
    {
      // Positions must be non-negative: index 0 is accepted and -1 throws ArgumentException.
      if( index < 0 )
        throw new ArgumentException( "The index must be greater than or equal to zero.", "index" );
      
      this.DataObject = dataObject;
      this.Index = index;
      this.Context = context;
    }
	}

	#endregion

	#region IndexDataSourceProvider Class

	/// <summary>
	/// Counting, skipping, jumping to items and sorting are always on and filtering is always off.
	/// Subclasses may override only CanGroupCount, CanFilterGroup and CanFind, and CanJump follows
	/// CanFind.
	/// </summary>
	public abstract class IndexDataSourceProvider : DataSourceProvider
  {
    private IndexHelper m_indexHelper;

    /// <summary>
    /// The internal constructor limits derivation to this assembly.
    /// </summary>
    internal IndexDataSourceProvider()
    {
    }

    /// <summary>
    /// Each Begin/End pair below is the subclass's actual query implementation. Only IndexHelper
    /// calls them; the Core overrides go through the helper.
    /// </summary>
    internal abstract IAsyncResult BeginExecuteCountQueryIndexed( CountQueryParameters queryParameters,
      AsyncCallback callback, object state );
    internal abstract CountQueryResult EndExecuteCountQueryIndexed( IAsyncResult asyncResult );
    internal abstract IAsyncResult BeginExecuteDataQueryIndexed( DataQueryParameters queryParameters,
      AsyncCallback callback, object state );
    internal abstract DataQueryResult EndExecuteDataQueryIndexed( IAsyncResult asyncResult );
    internal abstract IAsyncResult BeginExecuteFindQueryIndexed( FindQueryParameters queryParameters,
      AsyncCallback callback, object state );
    internal abstract FindQueryResult EndExecuteFindQueryIndexed( IAsyncResult asyncResult );
    internal abstract IAsyncResult BeginExecuteGroupCountQueryIndexed(
      GroupCountQueryParameters queryParameters, AsyncCallback callback, object state );
    internal abstract GroupCountQueryResult EndExecuteGroupCountQueryIndexed(
      IAsyncResult asyncResult );
    internal abstract IAsyncResult BeginExecuteStatQueryIndexed( StatQueryParameters queryParameters,
      AsyncCallback callback, object state );
    internal abstract StatQueryResult EndExecuteStatQueryIndexed( IAsyncResult asyncResult );

		public sealed override bool CanCount
    {
			get
			{
        return true;
      }
    }

		public override bool CanGroupCount
		{
			get
			{
        return false;
      }
    }

		public sealed override bool CanSkip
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

		/// <summary>
		/// Jumping needs a find query, so it is available exactly when the subclass enables
		/// CanFind.
		/// </summary>
		public sealed override bool CanJump
    {
			get
			{
				return this.CanFind;
      }
    }

		public override bool CanFilterGroup
    {
			get
			{
        return false;
      }
    }

		public virtual bool CanFind
    {
			get
			{
				return false;
      }
    }

    internal sealed override bool CanSort
    {
      get
      {
        return true;
      }
    }

    internal sealed override bool CanFilterPredicate
    {
      get
      {
        return false;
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
      // A subclass that overrides CanGroupCount to true must also override CanFind to true, or
      // Initialize throws DataInternalException.
      if( this.CanGroupCount && !this.CanFind )
        throw new DataInternalException();

      // The helper starts with no default sort order, and every Core query override below
      // dereferences it.
      m_indexHelper = new IndexHelper( this, Enumerable.Empty<SortDescription>() );

      base.Initialize();
    }

    protected sealed override IEnumerable<SortDescription> GetPrimaryKeyInfo()
    {
      yield return new SortDescription( IndexDataItem.IndexKeyName, ListSortDirection.Ascending );
    }

    /// <summary>
    /// Empty for every data type, matching CanFilter being false.
    /// </summary>
    protected sealed override IEnumerable<FilterOperator> GetSupportedFilterOperators(
      Type dataType )
    {
      return Enumerable.Empty<FilterOperator>();
    }

    internal sealed override bool IsSortOrderSupported( IEnumerable<SortDescription> sortOrder )
    {
      // Sort entries on the index key are dropped before the base check, so a sort order made only
      // of index-key entries is always supported.
      var supportedSortOrder = sortOrder.Where( ( sd ) => ( sd.PropertyName != IndexDataItem.IndexKeyName ) ).ToList();

      if( supportedSortOrder.Count == 0 )
        return true;

      return base.IsSortOrderSupported( supportedSortOrder );
    }

    internal sealed override bool CanJumpTo( IEnumerable<SortDescription> properties )
    {
      // The requested properties are ignored: any jump is allowed whenever CanJump is true.
      return this.CanJump;
    }

    internal sealed override bool FindElementMemberType( string memberName, out System.Type type )
    {
      if( memberName == IndexDataItem.IndexKeyName )
      {
        type = typeof( IndexKey );
        return true;
      }

      return base.FindElementMemberType( memberName, out type );
    }

    internal sealed override IAsyncResult BeginExecuteCountQueryCore( CountQueryParameters queryParameters,
      AsyncCallback callback, object state )
    {
			return m_indexHelper.BeginGetItemsCount( queryParameters, callback, state );
    }

		internal sealed override CountQueryResult EndExecuteCountQueryCore( IAsyncResult asyncResult )
    {
      return m_indexHelper.EndGetItemsCount( asyncResult );
    }

		internal sealed override IAsyncResult BeginExecuteDataQueryCore(
      DataQueryParameters queryParameters, AsyncCallback callback, object state )
    {
			return m_indexHelper.BeginGetItems( queryParameters, callback, state );
    }

		internal sealed override DataQueryResult EndExecuteDataQueryCore( IAsyncResult asyncResult )
    {
      DataQueryResult queryResult = m_indexHelper.EndGetItems( asyncResult );

      List<IndexDataItem> indexDataItems = new List<IndexDataItem>();

      foreach( IndexDataObject dataObject in queryResult.Data.Cast<IndexDataObject>() )
      {
        // DataObject may be a RawDataItem or a plain object; a plain object is wrapped in a new
        // RawDataItem before it receives its positioned key. The inline and total counts pass
        // through unchanged.
        RawDataItem dataItem = dataObject.DataObject as RawDataItem;
        if( dataItem == null )
          dataItem = new RawDataItem( dataObject.DataObject );

        IndexKey indexKey = new IndexKey( this, dataObject.Context, dataObject.Index );
        IndexDataItem indexDataItem = new IndexDataItem( dataItem, indexKey );
        
        indexDataItems.Add( indexDataItem );
      }

      return new DataQueryResult( indexDataItems, queryResult.InlineCount, queryResult.TotalCount );
    }

		internal sealed override IAsyncResult BeginExecuteGroupCountQueryCore(
      GroupCountQueryParameters queryParameters, AsyncCallback callback, object state )
    {
			return m_indexHelper.BeginGetGroupCount( queryParameters, callback, state );
    }

		internal sealed override GroupCountQueryResult EndExecuteGroupCountQueryCore(
      IAsyncResult asyncResult )
    {
      return m_indexHelper.EndGetGroupCount( asyncResult );
    }

		internal sealed override IAsyncResult BeginExecuteStatQueryCore(
      StatQueryParameters queryParameters, AsyncCallback callback, object state )
    {
			return m_indexHelper.BeginGetStatValue( queryParameters, callback, state );
    }

		internal sealed override StatQueryResult EndExecuteStatQueryCore( IAsyncResult asyncResult )
    {
      return m_indexHelper.EndGetStatValue( asyncResult );
    }

		internal sealed override bool TryWrapDataObject(
      object item, out RawDataItem dataItem )
		{
			// An incoming IndexDataItem is unwrapped so the base wraps its child. The wrapper is
			// reused with its positioned key only when the base returns that same child; otherwise
			// it gets a new key built with DataQueryContext.None.
			IndexDataItem indexDataItem = item as IndexDataItem;
			object value = ( indexDataItem != null ) ? indexDataItem.ChildDataItem : item;

			if( !base.TryWrapDataObject( value, out dataItem ) )
				return false;

			if( ( indexDataItem == null ) || !Object.Equals( value, dataItem ) )
			{
				IndexKey indexKey = new IndexKey( this, DataQueryContext.None );
				indexDataItem = new IndexDataItem( dataItem, indexKey );
			}

			dataItem = indexDataItem;
			return true;
		}

		internal sealed override bool TryUnwrapDataObject( RawDataItem dataItem, out object item )
		{
			IndexDataItem indexDataItem = dataItem as IndexDataItem;

			// Only IndexDataItem instances are unwrapped, by handing their child to the base; any
			// other RawDataItem yields null and false.
			if( indexDataItem != null )
				return base.TryUnwrapDataObject( indexDataItem.ChildDataItem, out item );

			item = null;
			return false;
		}

		internal sealed override bool TryUnwrapLayer( RawDataItem dataItem, out object item )
		{
			// This layer is returned as is: the item is the given RawDataItem itself, and only
			// null fails.
			item = dataItem;
			return ( dataItem != null );
		}

		/// <summary>
		/// Forwards each helper query to the matching *Indexed method of the owning provider and
		/// mirrors the provider's CanFind.
		/// </summary>
		private class IndexHelper : IndexDataSourceProviderHelper
    {
      IndexDataSourceProvider m_dataSourceProvider;

      internal IndexHelper( IndexDataSourceProvider dataSourceProvider, IEnumerable<SortDescription> defaultSortOrder )
        : base( defaultSortOrder )
      {
        if( dataSourceProvider == null )
          throw new ArgumentNullException( "dataSourceProvider" );

        m_dataSourceProvider = dataSourceProvider;
      }

      protected override bool CanFind
      {
        get
        {
          return m_dataSourceProvider.CanFind;
        }
      }

			/// <summary>
			/// Sort support is checked through the provider's IsSortOrderSupported, which discards
			/// index-key entries first.
			/// </summary>
			protected override bool CanSortBy( IEnumerable<SortDescription> sortOrder )
			{
				return m_dataSourceProvider.IsSortOrderSupported( sortOrder );
			}

      protected override IAsyncResult BeginCountQuery( CountQueryParameters queryParameters,
				AsyncCallback callback, object state )
			{
        return m_dataSourceProvider.BeginExecuteCountQueryIndexed(queryParameters, callback, state);
      }

      protected override CountQueryResult EndCountQuery( IAsyncResult asyncResult )
			{
        return m_dataSourceProvider.EndExecuteCountQueryIndexed(asyncResult);
			}

			protected override IAsyncResult BeginDataQuery( DataQueryParameters queryParameters,
				AsyncCallback callback, object state )
			{
        return m_dataSourceProvider.BeginExecuteDataQueryIndexed(queryParameters, callback, state);
			}

			protected override DataQueryResult EndDataQuery( IAsyncResult asyncResult )
			{
        return m_dataSourceProvider.EndExecuteDataQueryIndexed( asyncResult );
			}

      protected override IAsyncResult BeginFindQuery( FindQueryParameters queryParameters,
				AsyncCallback callback, object state )
			{
        return m_dataSourceProvider.BeginExecuteFindQueryIndexed( queryParameters, callback, state );
			}

      protected override FindQueryResult EndFindQuery( IAsyncResult asyncResult )
			{
        return m_dataSourceProvider.EndExecuteFindQueryIndexed( asyncResult );
			}

			protected override IAsyncResult BeginGroupCountQuery( GroupCountQueryParameters queryParameters,
				AsyncCallback callback, object state )
			{
        return m_dataSourceProvider.BeginExecuteGroupCountQueryIndexed(queryParameters, callback, state);
			}

      protected override GroupCountQueryResult EndGroupCountQuery( IAsyncResult asyncResult )
			{
        return m_dataSourceProvider.EndExecuteGroupCountQueryIndexed(asyncResult);
			}

			protected override IAsyncResult BeginStatQuery(StatQueryParameters queryParameters,
				AsyncCallback callback, object state)
			{
        return m_dataSourceProvider.BeginExecuteStatQueryIndexed(queryParameters, callback, state);
			}

      protected override StatQueryResult EndStatQuery(IAsyncResult asyncResult)
			{
        return m_dataSourceProvider.EndExecuteStatQueryIndexed(asyncResult);
			}
		}
	}

	#endregion
}

/*
 * Presents a DataSourceCollection as a read-only list of ListDataItem wrappers, one per source
 * object in source order, each holding a FakePrimaryKey with a position (Index) and a sort
 * identity (UniqueValue). The constructor subscribes to the source's CollectionChanged and wraps
 * every object. From then on, OnSourceCollectionChanged turns each source change into edits of
 * m_dataSource made under m_syncRoot, and raises matching CollectionChanged events after the lock
 * is released. Property changes of wrapped objects that implement INotifyPropertyChanged come back
 * as ItemChanged on their wrapper. Keys of dropped items stay weakly tracked so UpdatePrimaryKeys
 * keeps their unique values apart from live keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Read-only to callers: every IList and ICollection mutator throws, so content changes only
  /// through the source collection's events.
  /// </summary>
  [DebuggerDisplay( "Count = {Count}" )]
  internal sealed class ListDataItemCollection : IList<RawDataItem>, System.Collections.ICollection, INotifyCollectionChanged
  {
    private Nullable<ListDataItemPrimaryKeyDescription> m_primaryKeyInfo;
    readonly private DataSourceCollection m_sourceCollection;
    /// <summary>
    /// Wrappers in source order; a slot is null only between the insertion of a placeholder and the
    /// WrapNewUserObject call that fills it.
    /// </summary>
    readonly private List<ListDataItem> m_dataSource;
    /// <summary>
    /// Given to every key and wrapper as their Source; IsCreator and FakePrimaryKey.CompareTo match
    /// this instance by reference to tell this collection's items from others.
    /// </summary>
    readonly private ReadOnlyCollection<ListDataItem> m_readOnlyDataSource;
    readonly private object m_syncRoot = new object();
    /// <summary>
    /// Keys of deleted wrappers, held weakly: while a key is still referenced elsewhere,
    /// UpdatePrimaryKeys keeps giving it a value apart from the live keys; once it is collected, it
    /// is dropped.
    /// </summary>
    IList<WeakReference> m_removedPrimaryKeys = new List<WeakReference>();

    internal ListDataItemCollection( DataSourceCollection dataSource )
    {
      if( dataSource == null )
        throw new ArgumentNullException( "dataSource" );

      m_sourceCollection = dataSource;
      m_sourceCollection.CollectionChanged += new NotifyCollectionChangedEventHandler( this.OnSourceCollectionChanged );

      m_dataSource = new List<ListDataItem>( m_sourceCollection.Count );
      m_readOnlyDataSource = new ReadOnlyCollection<ListDataItem>( (IList<ListDataItem>)m_dataSource );
      // m_dataSource is empty here, so every source object is wrapped, and with no removed keys
      // yet UpdatePrimaryKeys numbers the keys 0, 1, 2 and so on in list order.
      this.WrapNewUserObject();
      this.UpdatePrimaryKeys();
    }

    #region Public Properties

    public int Count
    {
      get
      {
        lock( m_syncRoot )
        {
          return m_dataSource.Count;
        }
      }
    }

    public RawDataItem this[ int index ]
    {
      get
      {
        lock( m_syncRoot )
        {
          if( ( index < 0 ) || ( index >= m_dataSource.Count ) )
            throw new ArgumentOutOfRangeException( "index", "index must be greater than or equal to zero and less than the count of items in the data source." );

          return m_dataSource[ index ];
        }
      }
      set
      {
        // The setter always throws InvalidOperationException, while the explicit mutators below
        // throw NotSupportedException.
        throw new InvalidOperationException( "An attempt was made to add/insert an element into a read-only collection." );
      }
    }

    #endregion

    #region Internal Properties

    internal Type ElementType
    {
      get
      {
        return m_sourceCollection.ElementType;
      }
    }

    /// <summary>
    /// Describes the implicit key as an ascending sort on ListDataItem.PrimaryKeyName;
    /// FindDataMemberValue answers that name with the FakePrimaryKey itself, which compares by
    /// UniqueValue.
    /// </summary>
    internal ListDataItemPrimaryKeyDescription PrimaryKeyInfo
    {
      get
      {
        lock( m_syncRoot )
        {
          if( !m_primaryKeyInfo.HasValue )
          {
            m_primaryKeyInfo = new ListDataItemPrimaryKeyDescription(
              new SortDescription( ListDataItem.PrimaryKeyName, ListSortDirection.Ascending ), typeof( FakePrimaryKey ) );
          }

          return m_primaryKeyInfo.Value;
        }
      }
    }

    #endregion
    #region NotifyCollectionChanged Members

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    private void OnCollectionChanged( NotifyCollectionChangedEventArgs e )
    {
      NotifyCollectionChangedEventHandler handler = this.CollectionChanged;
      if( handler != null )
        handler( (object)this, e );
    }

    #endregion

    #region ItemChanged Members

    public event EventHandler<ItemChangedEventArgs> ItemChanged;

    private void OnItemChanged( ItemChangedEventArgs e )
    {
      EventHandler<ItemChangedEventArgs> handler = this.ItemChanged;
      if( handler != null )
        handler( (object)this, e );
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Reads the position stored in the key instead of searching; null, other types and wrappers
    /// from another instance give -1.
    /// </summary>
    public int IndexOf( RawDataItem dataItem )
    {
      var item = dataItem as ListDataItem;
      if( !IsCreator( item ) )
        return -1;

      lock( m_syncRoot )
      {
        return item.PrimaryKey.Index;
      }
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// Rebuilds the wrappers against the source's current content and raises a single Reset instead
    /// of per-item events.
    /// </summary>
    internal void Reset()
    {
      IEnumerable<KeyValuePair<int, ListDataItem>> itemsAdded;
      IEnumerable<KeyValuePair<int, ListDataItem>> itemsRemoved;

      lock( m_syncRoot )
      {
        this.SynchronizeWithDataSource( out itemsAdded, out itemsRemoved );
      }

      NotifyCollectionChangedEventArgs resetEvent =
        new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset );
      this.OnCollectionChanged( resetEvent );
    }

    /// <summary>
    /// Removals are raised in descending index order, so each index is still valid when a listener
    /// applies them one by one; additions follow in ascending order as WrapNewUserObject found
    /// them.
    /// </summary>
    internal void Synchronize()
    {
      IEnumerable<KeyValuePair<int, ListDataItem>> itemsAdded;
      IEnumerable<KeyValuePair<int, ListDataItem>> itemsRemoved;

      lock( m_syncRoot )
      {
        this.SynchronizeWithDataSource( out itemsAdded, out itemsRemoved );
      }

      foreach( var item in itemsRemoved.OrderByDescending( p => p.Key ) )
      {
        NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(
          NotifyCollectionChangedAction.Remove, item.Value, item.Key );
        this.OnCollectionChanged( e );
      }

      foreach( var item in itemsAdded )
      {
        NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(
          NotifyCollectionChangedAction.Add, item.Value, item.Key );
        this.OnCollectionChanged( e );
      }
    }

    #endregion

    #region Private Methods

    private bool IsCreator( ListDataItem dataItem )
    {
      return ( ( dataItem != null ) && ( (object)dataItem.Source == (object)m_readOnlyDataSource ) );
    }

    /// <summary>
    /// Fills each null slot of m_dataSource with a new wrapper around the source object at that
    /// position and rewrites Index on the wrappers it keeps. Callers must already have sized
    /// m_dataSource to the source, with null where a wrapper is needed. Returns the created (index,
    /// wrapper) pairs in ascending index order.
    /// </summary>
    private IList<KeyValuePair<int, ListDataItem>> WrapNewUserObject()
    {
      ICollection sourceCol = m_sourceCollection;

      lock( sourceCol.SyncRoot )
      {
        // Copy all null values to ensure index are correct.
        // The actual corresponding values will be updated below...
        if( m_dataSource.Count <= 0 )
        {
          for( int i = sourceCol.Count; i > 0; i-- )
          {
            m_dataSource.Add( null );
          }
        }

        var itemsAdded = new List<KeyValuePair<int, ListDataItem>>();

        int index = 0;
        foreach( object dataObject in sourceCol )
        {
          // A filled slot is kept and only its Index refreshed, since inserts, removals or moves
          // before it may have shifted it.
          ListDataItem dataItem = m_dataSource[ index ];
          if( dataItem == null )
          {
            // Create a new FakePrimaryKey, and set its source and index.
            FakePrimaryKey key = new FakePrimaryKey( m_readOnlyDataSource );
            // UniqueValue stays NewKey, so the key reports IsNew until UpdatePrimaryKeys numbers
            // it.
            key.Index = index;

            // We don't set pk's UniqueValue since it'll also be handle in 'UpdatePrimaryKeys'.
            // Create a new DataItem.
            dataItem = new ListDataItem( m_readOnlyDataSource, key, dataObject );

            // Set the new item and its index.
            m_dataSource[ index ] = dataItem;

            // Add to list.
            itemsAdded.Add( new KeyValuePair<int, ListDataItem>( index, dataItem ) );

            // Register data object.
            this.RegisterItem( dataObject );
          }
          else
          {
            // Update index.
            dataItem.PrimaryKey.Index = index;
          }

          index++;

          // If we reach the end of our data source copy list there is no need to go
          // any further.
          if( index >= m_dataSource.Count )
            break;
        }

        return itemsAdded;
      }
    }

    /// <summary>
    /// Hands out UniqueValue 0, 1, 2 and so on across the current keys in list order, placing the
    /// removed keys that are still alive among them so that no two keys share a value. A removed
    /// key is taken once the running value reaches its old value plus the count of new keys met so
    /// far; removed keys left over go after the last live key. Example: removed R had 1 and the
    /// list is [A had 0, N new, C had 2]. A gets 0, then 1 ≥ 1 + 0 picks R for 1, N gets 2 and C
    /// gets 3.
    /// </summary>
    private void UpdatePrimaryKeys()
    {
      // With no wrappers, nothing is renumbered and removed keys keep their values.
      if( m_dataSource.Count <= 0 )
        return;

      // A collected reference yields null, which FakePrimaryKeyComparer sorts after every key.
      // Dead entries therefore gather at the end for the trim loop, and live keys come in
      // old-value order for the merge.
      Func<WeakReference, FakePrimaryKey> selectPrimaryKeyItem
        = item => item.Target as FakePrimaryKey;

      // Sort old primary keys first to avoid identity clash at a later point.
      m_removedPrimaryKeys = m_removedPrimaryKeys.OrderBy(
        selectPrimaryKeyItem, new FakePrimaryKeyComparer() ).ToList();

      // Update primary-key list.
      for( int i = m_removedPrimaryKeys.Count - 1; i >= 0; i-- )
      {
        // Trimming stops at the first live entry from the end; any dead entry still before it is
        // skipped by the null check in the merge loop.
        WeakReference weakKeyRef = m_removedPrimaryKeys[ i ];
        if( weakKeyRef.IsAlive )
          break;

        m_removedPrimaryKeys.RemoveAt( i );
      }

      // dataIndex walks m_dataSource, uniqueValue is the next value to give out, and newValues
      // counts new keys numbered while a removed key was waiting.
      int dataIndex = 0;
      int uniqueValue = 0;
      int newValues = 0;

      IEnumerator<WeakReference> removedKeys = m_removedPrimaryKeys.GetEnumerator();
      FakePrimaryKey oldKey = null;

      while( true )
      {
        FakePrimaryKey key = null;

        // Retrieve next old primary key, if available.
        while( ( removedKeys != null ) && ( oldKey == null ) )
        {
          if( removedKeys.MoveNext() )
            oldKey = removedKeys.Current.Target as FakePrimaryKey;
          else
            removedKeys = null;
        }

        if( ( oldKey == null ) && ( dataIndex >= m_dataSource.Count ) )
          break;

        // Figure out which key to use.
        if( oldKey == null )
        {
          key = m_dataSource[ dataIndex ].PrimaryKey;
          dataIndex++;
        }
        else
        {
          // Without any primary keys left to handle data; use dropped pks.
          if( dataIndex >= m_dataSource.Count )
          {
            key = oldKey;
            oldKey = null;
          }
          else
          {
            // Special case: Old primary key OR the sum of its id and count of
            // new keys (consumed along the way to avoid identity clash) smaller
            // than current id.
            if( uniqueValue >= ( oldKey.UniqueValue + newValues ) )
            {
              key = oldKey;
              oldKey = null;
            }
            else
            {
              key = m_dataSource[ dataIndex ].PrimaryKey;
              dataIndex++;
            }

            // Example: removed R had 1 and the list is [N new, A had 0]. At 0, the test 0 ≥ 1 + 0
            // fails, so N takes 0 and newValues becomes 1. At 1, the test 1 ≥ 1 + 1 fails, so A
            // takes 1. R takes 2 once the list is used up.
            if( key.IsNew )
              newValues++;
          }
        }

        key.UniqueValue = uniqueValue++;
      }
    }

    /// <summary>
    /// Rebuilds m_dataSource in the source's current order. A wrapper whose Data matches a source
    /// object with == is reused at the new position, an object without one gets a null slot for
    /// WrapNewUserObject, and wrappers left unmatched are reported as removed and deleted. Each
    /// match takes the wrapper out of the search, so an object present twice in the source keeps
    /// its old wrapper once and gets a new one for the other occurrence.
    /// </summary>
    private void SynchronizeWithDataSource( out IEnumerable<KeyValuePair<int, ListDataItem>> itemsAdded, out IEnumerable<KeyValuePair<int, ListDataItem>> itemsRemoved )
    {
      ICollection sourceCol = m_sourceCollection;

      lock( sourceCol.SyncRoot )
      {
        // Make a copy of current items.
        List<ListDataItem> oldDataItems = new List<ListDataItem>( m_dataSource.Count );
        foreach( object dataObject in sourceCol )
        {
          // Lookup index.
          ListDataItem dataItem = null;
          for( int i = m_dataSource.Count, j = 0; j < i; j++ )
          {
            if( m_dataSource[ j ].Data == dataObject )
            {
              dataItem = m_dataSource[ j ];
              oldDataItems.Add( dataItem );
              m_dataSource.RemoveAt( j );
              break;
            }
          }

          // Add child if not part of the old collection.
          if( dataItem == null )
            oldDataItems.Add( null );
        }

        // Build old-items collection if any.
        itemsRemoved = m_dataSource.Select( dataItem => new KeyValuePair<int, ListDataItem>( dataItem.PrimaryKey.Index, dataItem ) ).ToList();
        // itemsRemoved was already materialised with ToList, so it holds each leftover wrapper's
        // old Index before Delete below sets it to -1.
        m_dataSource.Clear();
        m_dataSource.AddRange( oldDataItems );
        oldDataItems.Clear();

        // Delete all reference pk.
        foreach( var item in itemsRemoved )
        {
          ListDataItem dataItem = item.Value;

          m_removedPrimaryKeys.Add( new WeakReference( dataItem.PrimaryKey ) );
          dataItem.Delete();
          this.UnregisterItem( dataItem.Data );
        }

        // m_dataSource already has the new order here, so this fills the null slots and corrects
        // Index on reused wrappers before the keys are renumbered.
        itemsAdded = this.WrapNewUserObject();
        this.UpdatePrimaryKeys();
      }
    }

    /// <summary>
    /// Sets each key's Index to its list position; UniqueValue is left unchanged.
    /// </summary>
    private void UpdateIndexes()
    {
      if( m_dataSource.Count <= 0 )
        return;

      for( int i = 0; i < m_dataSource.Count; i++ )
      {
        m_dataSource[ i ].PrimaryKey.Index = i;
      }
    }

    /// <summary>
    /// Linear search with == on Data, where the first matching wrapper wins; callers hold
    /// m_syncRoot.
    /// </summary>
    private bool TryGetItem( Object dataObject, out ListDataItem dataItem )
    {
      dataItem = ( from item in m_dataSource where ( item.Data == dataObject ) select item ).FirstOrDefault();
      return ( dataItem != null );
    }

    private void RegisterItem( object item )
    {
      INotifyPropertyChanged notify = item as INotifyPropertyChanged;
      if( notify == null )
        return;

      notify.PropertyChanged += new PropertyChangedEventHandler( this.OnDataObjectPropertyChanged );
    }

    private void UnregisterItem( object item )
    {
      INotifyPropertyChanged notify = item as INotifyPropertyChanged;
      if( notify == null )
        return;

      notify.PropertyChanged -= new PropertyChangedEventHandler( this.OnDataObjectPropertyChanged );
    }

    /// <summary>
    /// Inserts e.NewItems.Count null placeholders at NewStartingIndex, then WrapNewUserObject wraps
    /// them and reindexes the wrappers after them. One Add event is raised for all new wrappers,
    /// starting at the lowest index. Example: three items at index 2 of a five-item list give nulls
    /// at 2 to 4, the old items at 2 to 4 move to 5 to 7, and the event carries three wrappers from
    /// index 2.
    /// </summary>
    private void ManageItemsAdded( NotifyCollectionChangedEventArgs e )
    {
      // This filters out case with NewItems null.
      if( ( e.Action != NotifyCollectionChangedAction.Add ) || ( e.NewItems.Count <= 0 ) )
        return;

      // Expand the list to have room for the new items.
      int startingIndex = e.NewStartingIndex;
      int count = e.NewItems.Count;

      IList<KeyValuePair<int, ListDataItem>> itemsAdded;
      bool added;

      lock( m_syncRoot )
      {
        for( ; count > 0; count-- )
        {
          // This just expands the list, the values will be updated in WrapNewUserObject.
          m_dataSource.Insert( startingIndex, null );
        }

        itemsAdded = this.WrapNewUserObject();
        added = itemsAdded.Any();
        // If nothing was wrapped, keys are not renumbered and no event is raised.
        if( added )
        {
          this.UpdatePrimaryKeys();
        }
      }

      // Raise a CollectionChanged event if we've actually added something manually wrapped.
      if( added )
      {
        NotifyCollectionChangedEventArgs eToRaise = new NotifyCollectionChangedEventArgs(
          NotifyCollectionChangedAction.Add,
          itemsAdded.Select( p => p.Value ).ToList(), // items
          itemsAdded.Min( p => p.Key ) );             // the starting index

        this.OnCollectionChanged( eToRaise );
      }
    }

    /// <summary>
    /// Removes e.OldItems.Count wrappers by taking each from OldStartingIndex, since every RemoveAt
    /// shifts the next one down. Every raised event therefore carries OldStartingIndex, which fits
    /// a listener applying them in order. Keys are deleted and weakly tracked, but UniqueValue is
    /// not recomputed here; UpdateIndexes only fixes positions.
    /// </summary>
    private void ManageItemsRemoved( NotifyCollectionChangedEventArgs e )
    {
      if( ( e.Action != NotifyCollectionChangedAction.Remove ) || ( e.OldItems.Count <= 0 ) )
        return;

      int startingIndex = e.OldStartingIndex;
      int count = e.OldItems.Count;

      IList<KeyValuePair<int, ListDataItem>> itemsRemoved = new List<KeyValuePair<int, ListDataItem>>();

      lock( m_syncRoot )
      {
        for( ; count > 0; count-- )
        {
          // The event index is recorded as startingIndex rather than read from the key, because
          // Delete sets the key's Index to -1.
          ListDataItem dataItem = m_dataSource[ startingIndex ];

          // Mark the key as removed, and store it in a list for later use.
          m_removedPrimaryKeys.Add( new WeakReference( dataItem.PrimaryKey ) );

          // Delete the item.
          dataItem.Delete();

          // Stop listening to changes on the item...
          this.UnregisterItem( dataItem.Data );

          // Store the information about the item that will be removed.
          // NOTE: We don't need to process the rest of the items after
          //   startingIndex since we will proceed to UpdateIndexes.
          itemsRemoved.Add( new KeyValuePair<int, ListDataItem>( startingIndex, dataItem ) );

          // Remove item from the list.
          m_dataSource.RemoveAt( startingIndex );
        }

        bool removed = itemsRemoved.Any();
        if( removed )
        {
          // Update index.
          this.UpdateIndexes();
        }
      }

      // Raise a CollectionChanged event.
      foreach( var itemRemoved in itemsRemoved )
      {
        NotifyCollectionChangedEventArgs justRemovedEventArgs = new NotifyCollectionChangedEventArgs(
          NotifyCollectionChangedAction.Remove, itemRemoved.Value, itemRemoved.Key );

        this.OnCollectionChanged( justRemovedEventArgs );
      }
    }

    /// <summary>
    /// Each wrapper in the range is deleted and its slot set to null, so WrapNewUserObject builds
    /// fresh wrappers with new keys. Zip pairs each new wrapper with the old one by position, one
    /// Replace event per slot. The dispatcher only calls this when NewItems and OldItems have the
    /// same nonzero count.
    /// </summary>
    private void ManageItemsReplaced( NotifyCollectionChangedEventArgs e )
    {
      if( e.Action != NotifyCollectionChangedAction.Replace )
        return;

      IList<ListDataItem> oldItems = new List<ListDataItem>( e.OldItems.Count );
      IList<KeyValuePair<int, ListDataItem>> itemsAdded;

      int startIndex = e.NewStartingIndex;
      int endIndex = startIndex + e.NewItems.Count;

      lock( m_syncRoot )
      {
        // We need to replace the wrapped object in the wrapper.
        for( int currour = startIndex; currour < endIndex; currour++ )
        {
          ListDataItem dataItem = m_dataSource[ currour ];

          oldItems.Add( dataItem );

          // Stop listening to changes on the old user object.
          this.UnregisterItem( dataItem.Data );

          // This will force the replaced item to be refreshed
          // ONLY if it is in EDIT mode!
          dataItem.Delete();

          // Indicate that the associated primary key is removed.
          m_removedPrimaryKeys.Add( new WeakReference( dataItem.PrimaryKey ) );

          // Reset to null, to create a new item.
          m_dataSource[ currour ] = null;
        }

        // Create new user objects.
        itemsAdded = this.WrapNewUserObject();

        // Handle primary key changes if any.
        if( itemsAdded.Any() )
        {
          this.UpdatePrimaryKeys();
        }
      }

      // Raise event.
      foreach( var result in itemsAdded.Zip( oldItems, ( x, y ) => Tuple.Create( x.Key, x.Value, y ) ) )
      {
        NotifyCollectionChangedEventArgs eToRaise = new NotifyCollectionChangedEventArgs(
          NotifyCollectionChangedAction.Replace, result.Item2, result.Item3, result.Item1 );

        this.OnCollectionChanged( eToRaise );
      }
    }

    /// <summary>
    /// Property changes from objects that have no wrapper here are ignored; the lock covers only
    /// the lookup, and the event is raised outside it.
    /// </summary>
    private void ManageItemChanged( ItemChangedDescription itemChanged )
    {
      if( itemChanged == null )
        return;

      ListDataItem changedWrapper;
      lock( m_syncRoot )
      {
        // Get the matching data item.
        if( !this.TryGetItem( itemChanged.Item, out changedWrapper ) )
          return;
      }

      if( changedWrapper == null )
        return;

      ItemChangedDescription newChanged = itemChanged.CreateWithNewItem( changedWrapper );
      ItemChangedEventArgs e = new ItemChangedEventArgs( new[] { newChanged } );

      this.OnItemChanged( e );
    }

    /// <summary>
    /// Moves the single wrapper at OldStartingIndex. The list holds no null slot here, so
    /// WrapNewUserObject only rewrites Index, and UpdatePrimaryKeys renumbers UniqueValue in the
    /// new order.
    /// </summary>
    private void ManageItemsMove( NotifyCollectionChangedEventArgs e )
    {
      if( e.Action != NotifyCollectionChangedAction.Move )
        return;

      // Invalid index specified.
      if( e.NewStartingIndex < 0 )
        throw new InvalidOperationException( "The received collection-changed action has no new index specified." );

      // Invalid index specified.
      if( e.OldStartingIndex < 0 )
        throw new InvalidOperationException( "The received collection-changed action has no old index specified." );

      // We're just a wrapper - forward action.
      int oldIndex = e.OldStartingIndex;
      int newIndex = e.NewStartingIndex;

      ListDataItem dataItem;

      lock( m_syncRoot )
      {
        // Move item in wrapped collection.
        dataItem = m_dataSource[ oldIndex ];
        // The insert index applies after the removal: moving 0 to 2 in [A, B, C] gives [B, C] and
        // then [B, C, A].
        m_dataSource.RemoveAt( oldIndex );
        m_dataSource.Insert( newIndex, dataItem );

        // Update internal collection.
        this.WrapNewUserObject();

        // Handle primary key changes if any.
        // When moving an item, only the primary key values will change
        // since the elements are already expanded.
        this.UpdatePrimaryKeys();
      }

      // Raise a CollectionChanged event.
      NotifyCollectionChangedEventArgs eToRaise = new NotifyCollectionChangedEventArgs(
        NotifyCollectionChangedAction.Move, dataItem, newIndex, oldIndex );

      this.OnCollectionChanged( eToRaise );
    }

    private void ManageItemsReset( NotifyCollectionChangedEventArgs e )
    {
      if( e.Action != NotifyCollectionChangedAction.Reset )
        return;

      this.Reset();
    }

    #endregion

    #region Private Listeners

    /// <summary>
    /// An Add or Remove with no items, a Replace whose counts are zero or differ, and a Move to the
    /// same index all pass through without a change or an event. Only an action outside the five
    /// handled ones throws.
    /// </summary>
    private void OnSourceCollectionChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e )
    {
      // Items added...
      if( e.Action == NotifyCollectionChangedAction.Add )
      {
        if( e.NewItems.Count > 0 )
        {
          this.ManageItemsAdded( e );
          return;
        }
      }
      // Items deleted...
      else if( e.Action == NotifyCollectionChangedAction.Remove )
      {
        if( e.OldItems.Count > 0 )
        {
          this.ManageItemsRemoved( e );
          return;
        }
      }
      // Items Replaced...
      else if( e.Action == NotifyCollectionChangedAction.Replace )
      {
        if( ( e.NewItems.Count > 0 ) && ( e.NewItems.Count == e.OldItems.Count ) )
        {
          this.ManageItemsReplaced( e );
          return;
        }
      }
      // Items moved...
      else if( e.Action == NotifyCollectionChangedAction.Move )
      {
        if( e.NewStartingIndex != e.OldStartingIndex )
        {
          this.ManageItemsMove( e );
          return;
        }
      }
      // Collection cleared...
      else if( e.Action == NotifyCollectionChangedAction.Reset )
      {
        this.ManageItemsReset( e );
        return;
      }
      else
      {
        throw new InvalidOperationException( "The received collection-changed action is not supported." );
      }
    }

    private void OnDataObjectPropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      this.ManageItemChanged( new ItemChangedDescription( sender, e.PropertyName ) );
    }

    #endregion

    #region IList<RawDataItem> Members

    void IList<RawDataItem>.Insert( int index, RawDataItem item )
    {
      throw new NotSupportedException( "Cannot insert an element into a read-only collection." );
    }

    void IList<RawDataItem>.RemoveAt( int index )
    {
      throw new NotSupportedException( "Cannot remove an element from a read-only collection." );
    }

    #endregion

    #region ICollection<RawDataItem> Members

    bool ICollection<RawDataItem>.IsReadOnly
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// List.Contains uses ListDataItem.Equals, so an item matches only when it shares the same key
    /// instance.
    /// </summary>
    bool ICollection<RawDataItem>.Contains( RawDataItem item )
    {
      var listDataItem = item as ListDataItem;
      if( listDataItem == null )
        return false;

      lock( m_syncRoot )
        return m_dataSource.Contains( listDataItem );
    }

    /// <summary>
    /// Takes a snapshot under the lock and copies from it outside the lock.
    /// </summary>
    void ICollection<RawDataItem>.CopyTo( RawDataItem[] array, int arrayIndex )
    {
      RawDataItem[] copy;

      lock( m_syncRoot )
      {
        copy = m_dataSource.ToArray();
      }

      Array.Copy( copy, 0, array, arrayIndex, copy.Length );
    }

    void ICollection<RawDataItem>.Clear()
    {
      throw new NotSupportedException( "Cannot clear a read-only collection." );
    }

    void ICollection<RawDataItem>.Add( RawDataItem item )
    {
      throw new NotSupportedException( "Cannot add an element to a read-only collection." );
    }

    bool ICollection<RawDataItem>.Remove( RawDataItem item )
    {
      throw new NotSupportedException( "Cannot remove an element from a read-only collection." );
    }

    #endregion

    #region ICollection Members

    /// <summary>
    /// Exposes the internal lock itself, so a caller holding it blocks the collection's own
    /// updates.
    /// </summary>
    public object SyncRoot
    {
      get
      {
        return m_syncRoot;
      }
    }

    bool System.Collections.ICollection.IsSynchronized
    {
      get
      {
        return true;
      }
    }

    void System.Collections.ICollection.CopyTo( Array array, int index )
    {
      RawDataItem[] copy;

      lock( m_syncRoot )
      {
        copy = m_dataSource.ToArray();
      }

      Array.Copy( copy, 0, array, index, copy.Length );
    }

    #endregion

    #region IEnumerable<RawDataItem> Members

    /// <summary>
    /// The lock covers only the creation of the enumerator; items are read from the live list as
    /// the caller iterates.
    /// </summary>
    public IEnumerator<RawDataItem> GetEnumerator()
    {
      lock( m_syncRoot )
      {
        return ( from item in m_dataSource select (RawDataItem)item ).GetEnumerator();
      }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      lock( m_syncRoot )
      {
        return m_dataSource.GetEnumerator();
      }
    }

    #endregion

    #region Inner Classes

    /// <summary>
    /// Orders keys by UniqueValue and puts null after every key, which lets weak references whose
    /// target is gone sort last.
    /// </summary>
    class FakePrimaryKeyComparer : IComparer<FakePrimaryKey>
    {
      int IComparer<FakePrimaryKey>.Compare( FakePrimaryKey x, FakePrimaryKey y )
      {
        if( x == null && y == null )
          return 0;

        if( x == null )
          return 1;

        if( y == null )
          return -1;

        return x.CompareTo( y );
      }
    }

    [DebuggerDisplay( "UniqueValue = {UniqueValue}, Index = {Index}" )]
    class FakePrimaryKey : IComparable<FakePrimaryKey>, IComparable
    {
      /// <summary>
      /// Marks a key that has not been numbered yet; IsNew compares against it.
      /// </summary>
      internal const int NewKey = int.MinValue;
      const int InvalidIndex = -1;

      internal FakePrimaryKey( ReadOnlyCollection<ListDataItem> dataList )
      {
        if( dataList == null )
          throw new ArgumentNullException( "dataList" );

        UniqueValue = FakePrimaryKey.NewKey;
        Index = InvalidIndex;
        Source = dataList;
      }

      internal int UniqueValue { get; set; }
      internal int Index { get; set; }
      internal IList<ListDataItem> Source { get; private set; }
      internal bool IsNew { get { return ( UniqueValue == FakePrimaryKey.NewKey ); } }
      internal bool IsDeleted { get; private set; }

      #region IComparable<FakePrimaryKey>

      /// <summary>
      /// Throws DataInternalException for null or for a key from another collection instance, so
      /// keys compare only within one collection; the object overload sends non-keys here as null.
      /// </summary>
      public int CompareTo( FakePrimaryKey key )
      {
        if( key == null ||
          ( (object)key.Source != (object)this.Source ) )
          throw new DataInternalException( "Cannot compare keys from different sources." );

        return this.UniqueValue.CompareTo( key.UniqueValue );
      }

      #endregion
      #region IComparable

      public int CompareTo( Object key )
      {
        FakePrimaryKey realKey = key as FakePrimaryKey;
        return this.CompareTo( realKey );
      }

      #endregion

      /// <summary>
      /// Only flags the key and clears its position; UniqueValue is kept, so removed keys still
      /// sort by their old value.
      /// </summary>
      internal void Delete()
      {
        this.IsDeleted = true;
        this.Index = InvalidIndex;
      }
    }

    [DebuggerDisplay( "Data = {Data}" )]
    class ListDataItem : RawDataItem
    {
      /// <summary>
      /// FindDataMemberValue returns the key under this name, and PrimaryKeyInfo sorts on it.
      /// </summary>
      internal const string PrimaryKeyName = "#@@_PRIMARY_KEY_@@#";

      internal ListDataItem( ReadOnlyCollection<ListDataItem> dataList, FakePrimaryKey key, object dataObject )
        : base( dataObject )
      {
        if( dataList == null )
          throw new ArgumentNullException( "dataList" );

        if( key == null )
          throw new ArgumentNullException( "key" );

        this.PrimaryKey = key;
        this.Source = dataList;
      }

      internal FakePrimaryKey PrimaryKey { get; private set; }
      internal IList<ListDataItem> Source { get; private set; }

      /// <summary>
      /// Hash and equality both go through the key; FakePrimaryKey does not override Equals, so two
      /// wrappers are equal only when they share the same key instance.
      /// </summary>
      public override int GetHashCode()
      {
        return this.PrimaryKey.GetHashCode();
      }

      public override bool Equals( object obj )
      {
        if( obj == null )
          return false;

        if( (object)obj == (object)this )
          return true;

        ListDataItem item = obj as ListDataItem;
        if( item == null )
          return false;

        return object.Equals( item.PrimaryKey, this.PrimaryKey );
      }

      protected override bool FindDataMemberValue( string propertyName, out Object value )
      {
        if( propertyName == ListDataItem.PrimaryKeyName )
        {
          value = this.PrimaryKey;
          return true;
        }

        return base.FindDataMemberValue( propertyName, out value );
      }

      internal override void Delete()
      {
        base.Delete();

        // Mark as deleted / dropped.
        this.PrimaryKey.Delete();
      }
    }

    #endregion
  }
}

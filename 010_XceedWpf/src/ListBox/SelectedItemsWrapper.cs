/*
 * Presents a list box's selection as an observable IList of items, built from the list box's
 * selection ranges. UpdateSelectedItems rebuilds the items from those ranges, either directly or
 * through a SelectedItemsAsyncResult whose callback fills the list. Insert and RemoveAt work the
 * other way: they write single-item selection or unselection ranges back to the list box, then
 * update the local copy. A List keeps the order and a HashSet gives fast membership checks, and
 * both must always hold the same items. Each change raises Count and Item[] property notifications
 * and a collection notification, then refreshes the selection state on the panel's containers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Xceed.Wpf.Data;
using System.Collections;
using Xceed.Wpf.Utils;


namespace Xceed.Wpf.ListBox
{
  public sealed class SelectedItemsWrapper : IList, INotifyCollectionChanged, INotifyPropertyChanged
  {
    #region Private Members

    /// <summary>
    /// Set of the same items as m_selectedItems, so Contains and the duplicate checks avoid a
    /// linear scan.
    /// </summary>
    private HashSet<object> m_selectedItemsLookup;
    /// <summary>
    /// Ordered selected items; indexes into this list are the wrapper's IList indexes.
    /// </summary>
    private List<object> m_selectedItems;
    private ListBox m_listBox;

    #endregion

    #region Constructors

    public SelectedItemsWrapper( ListBox listBox )
    {
      if( listBox == null )
        throw new NullReferenceException( "ListBox should not be null." );

      m_listBox = listBox;

      // 128 represents a considerably large, but reasonable, number of elements that most implementors will select in lists
      // before the list expands and affects performance.
      m_selectedItems = new List<object>( 128 );
      m_selectedItemsLookup = new HashSet<object>();
    }

    #endregion

    #region Private Events

    internal event EventHandler Completed;
    #endregion

    #region Internal Methods

    internal bool UpdateSelectedItems()
    {
      // The old count is kept so that clearing an already empty selection raises no Reset.
      int oldCount = m_selectedItems.Count;
      m_selectedItems.Clear();
      m_selectedItemsLookup.Clear();

      IList<SelectionRange> selectedRanges = m_listBox.SelectedRanges;
      int selectedRangesCount = selectedRanges.Count;

      if(selectedRangesCount == 0)
      {
        {
          if(oldCount > 0)
            RaiseChangedEventsAndUpdateSelectionProperties( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
        }
        return true;
      }

      // For an asynchronous source the list is left empty and the method returns true.
      if( m_listBox.IsAsyncDataSource )
        return true; // We don't support SelectedItems with async mode yet.

      var dsw = m_listBox.DataSourceWrapper;

      // Optimized for the "all selected" (ALL:ALL range) case
      {
        dsw.GetCurrentDataRangeContext();// Get fresh info. This is to cover volatile cases (buffer grows/shrink, new data appears, still have some headers loading)
        bool hasAllRange = false;

        for(int i = 0; i < selectedRangesCount; ++i)
        {
          SelectionRange range = selectedRanges[i];

          // Only a range that is a Selection and is open at both start and end counts as
          // select-all.
          if((range.SelectFromStart == true) && (range.SelectToEnd == true) && (range.SelectionType == SelectionType.Selection))
          {
            hasAllRange = true;
            break;
          }
        }

        if(hasAllRange == true)
        {

          // An unbound list box already holds every item, so they are copied in directly and no
          // query is launched.
          if( m_listBox.IsUnbound )
          {
            m_selectedItems.AddRange( m_listBox.Items.Cast<object>() );
            // The lookup is rebuilt from the list rather than cleared and refilled, which keeps
            // both in step.
            m_selectedItemsLookup = new HashSet<object>( m_selectedItems );
            RaiseChangedEventsAndUpdateSelectionProperties( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
            return true;
          }
          else
          {
            // Bound data has to be enumerated through the data source wrapper, and the callback
            // fills the lists later.
            SelectedItemsAsyncResult asyncResult = new SelectedItemsAsyncResult( selectedRanges, OnSelectedItemsAsyncResultCompleted, null, dsw );
            asyncResult.Launch();
            return true;
          }
        }
      }

      // General case: the ranges are resolved by the same async result type, but unlike every
      // other path the method reports false.
      SelectedItemsAsyncResult syncResult = new SelectedItemsAsyncResult( selectedRanges, OnSelectedItemsAsyncResultCompleted, null, dsw );
      syncResult.Launch();

      return false;
    }

    private void OnSelectedItemsAsyncResultCompleted( IAsyncResult asyncResult )
    {
      if( asyncResult == null )
        throw new ArgumentNullException( "asyncResult" );

      SelectedItemsAsyncResult selectedItemsAsyncResult = asyncResult as SelectedItemsAsyncResult;

      if( selectedItemsAsyncResult == null )
        throw new ArgumentException( "The specified asyncResult must be a SelectedItemAsyncResult.", "asyncResult" );

      // The lists were emptied before the query was launched, so appending here yields exactly the
      // resolved items.
      m_selectedItems.AddRange( selectedItemsAsyncResult.SelectedItems );
      m_selectedItemsLookup = new HashSet<object>( m_selectedItems );

      // Before updating the collection signal the end of the query. This is to prevent cases where
      // the listbox might try to update the selection while the work is still being processed.
      RaiseCompleted();

      // Update the collection
      RaiseChangedEventsAndUpdateSelectionProperties( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
    }

    private void RaiseCompleted()
    {
      if( Completed == null )
        return;

      this.Completed( this, EventArgs.Empty );
    }

    /// <summary>
    /// Property notifications come first, then the collection notification, and the containers are
    /// updated last so they see the final contents.
    /// </summary>
    private void RaiseChangedEventsAndUpdateSelectionProperties( NotifyCollectionChangedEventArgs args )
    {
      this.RaisePropertyChanged( "Count" );
      // Item[] is the name WPF bindings use to refresh indexer bindings.
      this.RaisePropertyChanged( "Item[]" );

      this.RaiseCollectionChanged( args );

      UpdateSelectionPropertiesOnContainers();
    }

    private void UpdateSelectionPropertiesOnContainers()
    {
      if( m_listBox == null )
        return;

      var panelManager = m_listBox.Panel;

      if( panelManager == null )
        return;

      panelManager.UpdateSelectionPropertiesOnContainers();
    }

    #endregion

    #region INotifyCollectionChanged Members

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    private void RaiseCollectionChanged( NotifyCollectionChangedEventArgs args )
    {
      if( this.CollectionChanged == null )
        return;

      this.CollectionChanged( this, args );
    }

    #endregion

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    private void RaisePropertyChanged( string propertyName )
    {
      if( this.PropertyChanged == null )
        return;

      if( propertyName == null )
        propertyName = string.Empty;

      this.PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
    }

    #endregion

    #region IList Members

    /// <summary>
    /// Returns the item's position. If the item is already selected, its existing index is returned
    /// and nothing is added.
    /// </summary>
    public int Add( object value )
    {
      if(m_listBox.IsAsyncDataSource)
        throw new NotSupportedException("SelectedItems is read-only for asynchronous data sources.");

      if(m_listBox.SelectionMode == SelectionMode.Single)
        throw new InvalidOperationException("Can only change SelectedItems collection in multiple selection modes. Use SelectedItem in single selection modes.");

      if(value == null)
        throw new ArgumentNullException("value cannot be null.");

      if(m_selectedItemsLookup.Contains(value))
        return m_selectedItems.IndexOf(value);

      // New items are appended; with three items selected, the new one lands at index 3.
      int result = m_selectedItems.Count;

      // The Insert method of SelectedItems will automatically add it to the DataSourceWrapper.SelectAdd range
      // and call the necessary update functions.
      this.Insert(result, value);

      return result;
    }

    public void Clear()
    {
      int oldCount = m_selectedItems.Count;
      m_selectedItems.Clear();
      m_selectedItemsLookup.Clear();

      // Clearing the list box's ranges is what actually deselects the items; the local lists only
      // mirror them.
      if( m_listBox.SelectedRanges.Count > 0 )
        m_listBox.SelectedRanges.Clear();

      if(oldCount > 0)
        this.RaiseChangedEventsAndUpdateSelectionProperties(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    /// <summary>
    /// Answers from the hash set alone, so it does not depend on order.
    /// </summary>
    public bool Contains( object value )
    {
      if( value == null )
        throw new ArgumentNullException( "value" );

      return m_selectedItemsLookup.Contains( value );
    }

    public int IndexOf( object value )
    {
      if( m_listBox.IsAsyncDataSource )
        throw new NotImplementedException( "SelectedItems is read-only for asynchronous data sources." );

      if( value == null )
        throw new ArgumentNullException( "value" );

      return m_selectedItems.IndexOf( value );
    }

    public void Insert( int index, object value )
    {
      if( m_listBox.IsAsyncDataSource )
        throw new NotImplementedException( "SelectedItems is read-only for asynchronous data sources." );

      if( ( index < 0 ) || ( index > m_selectedItems.Count ) )
        throw new ArgumentOutOfRangeException( "index is out of range." );

      if( value == null )
        throw new ArgumentNullException( "value cannot be null." );

      if( m_selectedItemsLookup.Contains( value ) )
        throw new InvalidOperationException( "Item is already in SelectedItems." );

      // Deferring keeps the list box from re-evaluating the selection until the range and the
      // local lists have both been updated.
      using( m_listBox.DeferUpdateSelection() )
      {
          DataSourceWrapper dsw = m_listBox.DataSourceWrapper;

        // Items cannot be turned into stable data paths when the primary key is volatile, so the
        // method stops before anything is changed.
        if(dsw.IsPrimaryKeyVolatile)
          throw new NotSupportedException("SelectedItems is read-only for the current data source.");

        // The new range starts and ends at the item's own path, so it selects exactly that one
        // item.
        DataPath path = dsw.CreateDataPathForObject(value);
        SelectionRange range = SelectionManager.SelectionRangeHelper(dsw.DataHelper,
          path, true, // right away
          path, true, // to match right away since we know the path
          SelectionType.Selection);

        m_listBox.SelectedRanges.Add(range);

        // The local lists are updated only after the range has been added, so a failure in range
        // creation leaves them untouched.
        m_selectedItems.Insert(index, value);
        m_selectedItemsLookup.Add(value);

        RaiseChangedEventsAndUpdateSelectionProperties(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, value, index));
      }
    }

    /// <summary>
    /// Both size and writability are tied to the data source mode: asynchronous sources make the
    /// collection fixed and read-only.
    /// </summary>
    public bool IsFixedSize
    {
      get
      {
        return m_listBox.IsAsyncDataSource;
      }
    }

    public bool IsReadOnly
    {
      get
      {
        return m_listBox.IsAsyncDataSource;
      }
    }

    public void Remove( object value )
    {
      if( m_listBox.IsAsyncDataSource )
        throw new NotImplementedException( "SelectedItems is read-only for asynchronous data sources." );

      if( value == null )
        throw new ArgumentNullException( "value cannot be null" );

      int index = m_selectedItems.IndexOf( value );

      if( index >= 0 )
        RemoveAt( index );
    }

    /// <summary>
    /// Removes by index from the local lists and records an unselection range, so the item stays
    /// deselected in the list box's ranges.
    /// </summary>
    public void RemoveAt( int index )
    {
      if( m_listBox.IsAsyncDataSource )
        throw new NotImplementedException( "SelectedItems is read-only for asynchronous datas sources." );

      if( ( index < 0 ) || ( index >= m_selectedItems.Count ) )
        throw new ArgumentOutOfRangeException( "index" );

      using( m_listBox.DeferUpdateSelection() )
      {
        object removed = m_selectedItems[index];

        //If the listbox is using unresolved filters, it might not be able to
        //unselect correctly, since it cannot unselect an item that does not exist
        //in the bound data.
        //Adding a SelectionRange with type extraction will ensure that the item
        //will not be selected.

        DataSourceWrapper dsw = m_listBox.DataSourceWrapper;

        // This check comes before RemoveAt, so a volatile key leaves the local lists unchanged.
        if(dsw.IsPrimaryKeyVolatile)
          throw new NotSupportedException("SelectedItems is read-only for the current data source.");

        m_selectedItems.RemoveAt( index );
        m_selectedItemsLookup.Remove( removed );

        IList<SelectionRange> ranges = m_listBox.SelectedRanges;

        DataPath path = dsw.CreateDataPathForObject(removed);
        // Looks up which existing range governs this item's path.
        SelectionRange range = SelectionHelper.FindSelectionRangeForPath( dsw.DataHelper, path, ranges );

        // An unselection range is added only when the item is currently covered by a Selection
        // range; otherwise removing it locally is enough.
        if( ( range != null ) && ( range.SelectionType == SelectionType.Selection ) )
        {
          SelectionRange removeRange = SelectionManager.SelectionRangeHelper(dsw.DataHelper,
            path, true, // right away
            path, true, // to match right away since we know the path
            SelectionType.Unselection);

          ranges.Add( removeRange );
        }

        RaiseChangedEventsAndUpdateSelectionProperties(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed, index));
      }
    }

    public object this[ int index ]
    {
      get
      {
        // Out-of-range reads return null instead of throwing.
        if( ( index < 0 ) || ( index >= m_selectedItems.Count ) )
          return null;

        return m_selectedItems[ index ];
      }

      set
      {
        if( m_listBox.IsAsyncDataSource )
          throw new NotImplementedException( "SelectedItems is read-only for asynchronous data sources." );

        if( ( index < 0 ) || ( index >= m_selectedItems.Count ) )
          throw new ArgumentOutOfRangeException( "index" );

        object oldValue = m_selectedItems[ index ];

        // Replacing an item removes the old one and then inserts the new one at the same index, so
        // each step writes its own range. Assigning null only removes.
        if( oldValue != value )
        {
          if( oldValue != null )
            this.Remove( oldValue );

          if( value != null )
            this.Insert( index, value );
        }
      }
    }

    #endregion

    #region ICollection Members

    public void CopyTo( Array array, int index )
    {
      (( ICollection )m_selectedItems).CopyTo( array, index );
    }

    public int Count
    {
      get
      {
        return m_selectedItems.Count;
      }
    }

    public bool IsSynchronized
    {
      get
      {
        return (( ICollection )m_selectedItems).IsSynchronized;
      }
    }

    public object SyncRoot
    {
      get
      {
        return (( ICollection )m_selectedItems).SyncRoot;
      }
    }

    #endregion

    #region IEnumerable Members

    /// <summary>
    /// Enumeration is refused for asynchronous sources and otherwise walks the local list.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
      if( m_listBox.IsAsyncDataSource )
        throw new NotSupportedException( "Use ListBox.[Begin|End]GetSelectedItems." );

      var enumerator = m_selectedItems.GetEnumerator();
      return ( IEnumerator )enumerator;
    }

    #endregion
  }
}

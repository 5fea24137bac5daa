/*
 * Presents ListBox items as a non-generic IList in two modes. In unbound mode it is backed by a
 * lazily created ObservableCollection. Bound mode applies while a DataSourceEnumeratorWrapper is
 * assigned: mutators, Contains, IndexOf and CopyTo then throw, IsFixedSize and IsReadOnly are
 * true, Count comes from the wrapper's ItemCount, and indexing and enumeration read through the
 * wrapper. An asynchronous data source blocks indexing and enumeration entirely. Count
 * notifications come from the wrapper's ItemCountChanged, from unbound list changes once the
 * ListBox is initialized, and from explicit UpdateCount and UpdateItemsSource calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Xceed.Wpf.Data;

namespace Xceed.Wpf.ListBox
{
  internal class ItemsWrapper : IList, INotifyPropertyChanged, INotifyCollectionChanged
  {
    public ItemsWrapper( ListBox listBox )
    {
      if( listBox == null )
        throw new ArgumentNullException( "listBox" );

      m_listBox = listBox;
    }

    internal DataSourceEnumeratorWrapper DataSourceEnumeratorWrapper
    {
      get
      {
        return m_dataSourceEnumeratorWrapper;
      }
      // Detaches from the old wrapper before attaching to the new one, so only the current wrapper
      // raises Count notifications. Setting null returns to unbound mode with any unbound items
      // kept. Assigning raises no notification itself.
      set
      {
        if( m_dataSourceEnumeratorWrapper != null )
          m_dataSourceEnumeratorWrapper.ItemCountChanged -= this.DataSourceEnumeratorWrapper_ItemCountChanged;

        m_dataSourceEnumeratorWrapper = value;

        if( m_dataSourceEnumeratorWrapper != null )
          m_dataSourceEnumeratorWrapper.ItemCountChanged += this.DataSourceEnumeratorWrapper_ItemCountChanged;
      }
    }

    /// <summary>
    /// Only Count is announced here; no CollectionChanged is raised for data source count changes.
    /// </summary>
    private void DataSourceEnumeratorWrapper_ItemCountChanged( object sender, EventArgs e )
    {
      this.RaiseNotifyPropertyChanged( "Count" );
    }

    public ObservableCollection<object> UnboundItems
    {
      get
      {
        // Created on first access, so even reading Count in unbound mode creates the collection
        // and hooks its handler.
        if( m_unboundList == null )
        {
          m_unboundList = new ObservableCollection<object>();
          m_unboundList.CollectionChanged += this.OnUnboundList_CollectionChanged;
        }

        return m_unboundList;
      }
    }

    private void OnUnboundList_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      // We don't want to handle the case of changes (such as initializational changes) before this collection is ready to use.
      if( !m_listBox.IsInitialized )
        return;

      // Count is announced first, then the collection's own args are forwarded unchanged with this
      // wrapper as sender.
      this.RaiseNotifyPropertyChanged( "Count" );
      this.RaiseNotifyCollectionChanged( e );
    }


    internal void UpdateCount()
    {
      this.RaiseNotifyPropertyChanged( "Count" );
    }

    /// <summary>
    /// Reset tells listeners to re-read the whole list rather than apply an incremental change.
    /// </summary>
    internal void UpdateItemsSource()
    {
      this.RaiseNotifyPropertyChanged( "Count" );
      this.RaiseNotifyCollectionChanged( new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
    }


    #region IList Members

    public int Add( object value )
    {
      if( this.DataSourceEnumeratorWrapper != null )
        throw new InvalidOperationException( "Operation is not valid while ItemsSource is in use. Access and modify elements with ItemsControl.ItemsSource instead." );

      // Cast to IList to reach the int-returning Add, which gives the index of the new item.
      return ( ( IList )this.UnboundItems ).Add( value );
    }

    public void Clear()
    {
      if( this.DataSourceEnumeratorWrapper != null )
        throw new InvalidOperationException( "Operation is not valid while ItemsSource is in use. Access and modify elements with ItemsControl.ItemsSource instead." );

      this.UnboundItems.Clear();
    }

    public bool Contains( object value )
    {
      if( this.DataSourceEnumeratorWrapper != null )
        throw new InvalidOperationException( "Operation is not valid while ItemsSource is in use. Access and modify elements with ItemsControl.ItemsSource instead." );

      return this.UnboundItems.Contains( value );
    }

    public int IndexOf( object value )
    {
      if( this.DataSourceEnumeratorWrapper != null )
        throw new InvalidOperationException( "Operation is not valid while ItemsSource is in use. Access and modify elements with ItemsControl.ItemsSource instead." );

      return this.UnboundItems.IndexOf( value );
    }

    public void Insert( int index, object value )
    {
      if( this.DataSourceEnumeratorWrapper != null )
        throw new InvalidOperationException( "Operation is not valid while ItemsSource is in use. Access and modify elements with ItemsControl.ItemsSource instead." );

      this.UnboundItems.Insert( index, value );
    }

    /// <summary>
    /// True exactly in bound mode, matching the mutators that throw there.
    /// </summary>
    public bool IsFixedSize
    {
      get
      {
        return ( this.DataSourceEnumeratorWrapper != null );
      }
    }

    public bool IsReadOnly
    {
      get
      {
        return ( this.DataSourceEnumeratorWrapper != null );
      }
    }

    public void Remove( object value )
    {
      if( this.DataSourceEnumeratorWrapper != null )
        throw new InvalidOperationException( "Operation is not valid while ItemsSource is in use. Access and modify elements with ItemsControl.ItemsSource instead." );

      this.UnboundItems.Remove( value );
    }

    public void RemoveAt( int index )
    {
      if( this.DataSourceEnumeratorWrapper != null )
        throw new InvalidOperationException( "Operation is not valid while ItemsSource is in use. Access and modify elements with ItemsControl.ItemsSource instead." );

      this.UnboundItems.RemoveAt( index );
    }

    /// <summary>
    /// Fetching by index moves the wrapper's shared cursor, so the current position is saved first
    /// and restored afterwards.
    /// </summary>
    public object this[ int index ]
    {
      get
      {
        if( m_listBox.IsAsyncDataSource )
          throw new InvalidOperationException( "Operation is not valid while ItemsSource is in use and it is an asynchronous DataSource. Access and modify elements with ItemsControl.ItemsSource instead." );

        if( this.DataSourceEnumeratorWrapper == null )
          return this.UnboundItems[ index ];

        DataPath result = null;
        ICollection<DataPath> newItems;

        DataSourceEnumeratorWrapper wrapper = this.DataSourceEnumeratorWrapper;
        DataPath currentDataPath = wrapper.Current;

        // Indexing is relative to home. For index 3, the wrapper is moved home and then asked to
        // move 3 and fetch one item.
        wrapper.MoveToHome();

        if( wrapper.MoveAndFetch( index, 1, out newItems ) == true )
        {
          result = newItems.First();

          // The cursor is restored to the saved path only when the fetch succeeded.
          wrapper.JumpMoveAndFetch( currentDataPath, 0, 1, out newItems );
        }

        if( result == null )
          return null;

        // Only the data of the path's LastChild is returned, not the DataPath itself.
        return result.LastChild.Data;
      }
      set
      {
        // The setter checks only bound mode, not IsAsyncDataSource as the getter does.
        if( this.DataSourceEnumeratorWrapper != null )
          throw new InvalidOperationException( "Operation is not valid while ItemsSource is in use. Access and modify elements with ItemsControl.ItemsSource instead." );

        this.UnboundItems[ index ] = value;
      }
    }

    #endregion


    #region ICollection Members

    public void CopyTo( Array array, int index )
    {
      if( this.DataSourceEnumeratorWrapper != null )
        throw new InvalidOperationException( "Operation is not valid while ItemsSource is in use. Access and modify elements with ItemsControl.ItemsSource instead." );

      ( ( ICollection )UnboundItems ).CopyTo( array, index );
    }

    /// <summary>
    /// Unlike Contains and IndexOf, Count works in both modes.
    /// </summary>
    public int Count
    {
      get
      {
        if( this.DataSourceEnumeratorWrapper != null )
          return ( int )this.DataSourceEnumeratorWrapper.ItemCount;

        return this.UnboundItems.Count;
      }
    }

    /// <summary>
    /// No internal locking; SyncRoot is the wrapper itself.
    /// </summary>
    public bool IsSynchronized
    {
      get 
      {
        return false;
      }
    }

    public object SyncRoot
    {
      get 
      {
        return this; 
      }
    }

    #endregion

    #region IEnumerable Members

    /// <summary>
    /// In bound mode the enumerator drives the same wrapper the indexer uses and resets it on
    /// creation, so every enumerator shares one cursor.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
      if( m_listBox.IsAsyncDataSource )
        throw new InvalidOperationException( "Operation is not valid while ItemsSource is in use and it is an asynchronous DataSource. Access and modify elements with ItemsControl.ItemsSource instead." );

      if( this.DataSourceEnumeratorWrapper == null )
        return this.UnboundItems.GetEnumerator();

      return new ItemsWrapperEnumerator( this.DataSourceEnumeratorWrapper );
    }

    #endregion IEnumerable Members

    #region INotifyCollectionChanged Members

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    /// <summary>
    /// A null args is rejected even when nobody listens; with no subscribers nothing else happens.
    /// </summary>
    private void RaiseNotifyCollectionChanged( NotifyCollectionChangedEventArgs args )
    {
      if( args == null )
        throw new ArgumentNullException( "args" );

      if( this.CollectionChanged == null )
        return;

      this.CollectionChanged( this, args );
    }
    #endregion

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    private void RaiseNotifyPropertyChanged( string propertyName )
    {
      if( this.PropertyChanged == null )
        return;

      // An empty property name tells WPF listeners that all properties may have changed.
      if( propertyName == null )
        propertyName = string.Empty;

      this.PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
    }
    #endregion


    #region Private Classes

    private class ItemsWrapperEnumerator : IEnumerator
    {
      internal ItemsWrapperEnumerator( DataSourceEnumeratorWrapper dataSourceEnumeratorWrapper )
      {
        if( dataSourceEnumeratorWrapper == null )
          throw new ArgumentNullException( "dataSourceEnumeratorWrapper" );

        m_dataSourceEnumeratorWrapper = dataSourceEnumeratorWrapper;
        this.Reset();
      }

      #region IEnumerator Members
      /// <summary>
      /// Yields whatever the wrapper's Current is, which the indexer treats as a DataPath.
      /// Enumeration therefore returns paths, not the LastChild data the indexer returns.
      /// </summary>
      public object Current
      {
        get { return m_dataSourceEnumeratorWrapper.Current; }
      }

      public bool MoveNext()
      {
        return m_dataSourceEnumeratorWrapper.MoveNext();
      }

      public void Reset()
      {
        m_dataSourceEnumeratorWrapper.Reset();
      }
      #endregion


      DataSourceEnumeratorWrapper m_dataSourceEnumeratorWrapper;
    }
    #endregion Private Classes


    ObservableCollection<object> m_unboundList;
    ListBox m_listBox;
    DataSourceEnumeratorWrapper m_dataSourceEnumeratorWrapper;
  }
}

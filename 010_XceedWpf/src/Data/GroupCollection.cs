/*
 * Records which groups are expanded or collapsed as a default state plus a list of group paths
 * that are exceptions to it. When m_isCollapsedByDefault is true the listed paths are expanded;
 * otherwise they are collapsed. CollapseAll and ExpandAll reset the default and empty the list,
 * while Expand and Collapse add or remove one path. The ICollection Add, Remove and Clear members
 * route into the same two private methods. Each change raises CollectionChanging before the state
 * is touched and CollectionChanged after it, and both events fire outside the lock that guards the
 * fields and each enumeration step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Xceed.Wpf.Data
{
  internal sealed class GroupCollection : Xceed.Wpf.Data.IGroupCollection, ICollection<DataPath>, IEnumerable<DataPath>, IEnumerable, ICollection
  {
    /// <summary>
    /// Wraps the list enumerator so that each MoveNext, Current and Reset call runs under the
    /// collection's lock. The lock is not held between calls, and a List&lt;T&gt; enumerator throws
    /// InvalidOperationException on MoveNext once the list has been changed.
    /// </summary>
    private class SafeEnumerator : IEnumerator<DataPath>, IEnumerator, IDisposable
    {
      private IEnumerator<DataPath> m_enumerator;

      private object m_syncRoot;

      internal SafeEnumerator( IEnumerator<DataPath> enumerator, object syncRoot )
      {
        if( enumerator == null )
          throw new ArgumentNullException( "enumerator" );

        if( syncRoot == null )
          throw new ArgumentNullException( "syncRoot" );

        m_enumerator = enumerator;
        m_syncRoot = syncRoot;
      }

      public DataPath Current
      {
        get
        {
          lock( m_syncRoot )
          {
            return m_enumerator.Current;
          }
        }
      }

      object System.Collections.IEnumerator.Current
      {
        get
        {
          return ( ( IEnumerator<DataPath> )this ).Current;
        }
      }

      public void Reset()
      {
        lock( m_syncRoot )
        {
          m_enumerator.Reset();
        }
      }

      public bool MoveNext()
      {
        lock( m_syncRoot )
        {
          return m_enumerator.MoveNext();
        }
      }

      void IDisposable.Dispose()
      {
        m_enumerator.Dispose();
      }
    }

    public event EventHandler<GroupCollectionChangedEventArgs> CollectionChanging;

    public event EventHandler<GroupCollectionChangedEventArgs> CollectionChanged;

    /// <summary>
    /// Paths whose state differs from the default; ExpandOrCollapse checks Contains before adding,
    /// so it does not add a path twice.
    /// </summary>
    private readonly List<DataPath> m_items = new List<DataPath>();

    private bool m_isCollapsedByDefault;

    private object m_syncRoot = new object();

    internal GroupCollection()
    {
    }

    /// <summary>
    /// Clone calls this under the source's lock; the copy gets its own lock object and no event
    /// subscribers.
    /// </summary>
    private GroupCollection( GroupCollection copy )
    {
      m_isCollapsedByDefault = copy.m_isCollapsedByDefault;

      m_items.AddRange( copy.m_items );
    }

    public GroupCollection Clone()
    {
      lock( m_syncRoot )
      {
        return new GroupCollection( this );
      }
    }

    public IGroupCollection AsReadOnly()
    {
      return new ReadOnlyGroupCollection( this );
    }

    public bool IsCollapsedByDefault
    {
      get
      {
        lock( m_syncRoot )
        {
          return m_isCollapsedByDefault;
        }
      }
    }

    /// <summary>
    /// Returns true when the default is expanded and at least one path is listed as collapsed, and
    /// null otherwise; it never returns false.
    /// </summary>
    public bool? AnyCollapsedGroup
    {
      get
      {
        lock( m_syncRoot )
        {
          if( !m_isCollapsedByDefault && ( m_items.Count > 0 ) )
            return true;

          return null;
        }
      }
    }

    public bool? AnyExpandedGroup
    {
      get
      {
        lock( m_syncRoot )
        {
          if( m_isCollapsedByDefault && ( m_items.Count > 0 ) )
            return true;

          return null;
        }
      }
    }

    public override int GetHashCode()
    {
      lock( m_syncRoot )
      {
        // A bool hashes to 1 or 0, so three listed paths that are collapsed by default give 11 +
        // 51 + 17 = 79. The value depends only on the count and the flag, which matches what
        // Equals compares first.
        return ( 11 + ( 17 * m_items.Count ) + ( 17 * m_isCollapsedByDefault.GetHashCode() ) );
      }
    }

    public override bool Equals( object obj )
    {
      if( obj == this )
        return true;

      var ritems = obj as GroupCollection;
      if( ritems == null )
        return false;

      int otherHashCode;
      bool otherIsCollapsedByDefault;
      DataPath[] otherItems;

      // The other collection is read under its own lock only, so both locks are never held
      // together.
      lock( ritems.m_syncRoot )
      {
        otherHashCode = ritems.GetHashCode();
        otherIsCollapsedByDefault = ritems.m_isCollapsedByDefault;
        otherItems = ritems.m_items.ToArray();
      }

      lock( m_syncRoot )
      {
        if( otherHashCode != this.GetHashCode() )
          return false;

        if( otherIsCollapsedByDefault != this.m_isCollapsedByDefault ||
            otherItems.Length != this.m_items.Count )
        {
          return false;
        }

        // Membership is checked with Contains, so the two lists match regardless of order.
        foreach( DataPath item in otherItems )
        {
          if( !this.m_items.Contains( item ) )
            return false;
        }
      }

      return true;
    }

    private void ValidateItem( DataPath item )
    {
      if( item == null )
        throw new ArgumentNullException( "item" );

      // Only paths that end in a GroupDataItem can be expanded or collapsed.
      var groupDataItem = item.LastChild as GroupDataItem;
      if( groupDataItem == null )
        throw new InvalidOperationException( "The path does not refer to a valid GroupDataItem." );
    }

    private void Clear( bool expandAll )
    {
      bool wasCollapsedByDefault;

      lock( m_syncRoot )
      {
        wasCollapsedByDefault = m_isCollapsedByDefault;

        // Nothing changes when the default already matches the request and no exceptions are
        // listed. For example, ExpandAll on an empty collection that is expanded by default
        // returns without raising any event.
        if( ( wasCollapsedByDefault != expandAll ) && ( m_items.Count == 0 ) )
          return;
      }

      GroupCollectionChangedEventArgs expansionChangedEventArgs;

      if( expandAll )
        expansionChangedEventArgs = new GroupCollectionChangedEventArgs( GroupCollectionChangedAction.ExpandAll );
      else
        expansionChangedEventArgs = new GroupCollectionChangedEventArgs( GroupCollectionChangedAction.CollapseAll );

      // This is raised with no lock held. If a handler changes the default, the check below throws
      // InvalidOperationException and CollectionChanged is not raised.
      this.OnCollectionChanging( expansionChangedEventArgs );

      lock( m_syncRoot )
      {
        if( m_isCollapsedByDefault != wasCollapsedByDefault )
          throw new InvalidOperationException();

        m_isCollapsedByDefault = !expandAll;
        m_items.Clear();
      }

      this.OnCollectionChanged( expansionChangedEventArgs );
    }

    private bool ExpandOrCollapse( DataPath item, bool expand )
    {
      this.ValidateItem( item );
      bool wasCollapsedByDefault;

      lock( m_syncRoot )
      {
        // A path is expanded when m_isCollapsedByDefault equals whether the path is listed. This
        // returns false when the path is already in the requested state, for example Expand on a
        // listed path while the collection is collapsed by default.
        if( expand == ( m_isCollapsedByDefault == m_items.Contains( item ) ) )
        {
          return false;
        }

        wasCollapsedByDefault = m_isCollapsedByDefault;
      }

      GroupCollectionChangedEventArgs expansionChangedEventArgs;

      if( expand )
        expansionChangedEventArgs = new GroupCollectionChangedEventArgs( GroupCollectionChangedAction.Expand, item );
      else
        expansionChangedEventArgs = new GroupCollectionChangedEventArgs( GroupCollectionChangedAction.Collapse, item );

      this.OnCollectionChanging( expansionChangedEventArgs );

      lock( m_syncRoot )
      {
        if( m_isCollapsedByDefault != wasCollapsedByDefault )
          throw new InvalidOperationException();

        // Moving away from the default lists the path, and moving back to it unlists it. A path
        // that reached the requested state in the meantime returns false after CollectionChanging
        // but without raising CollectionChanged.
        if( m_isCollapsedByDefault == expand )
        {
          if( m_items.Contains( item ) )
            return false;

          m_items.Add( item );
        }
        else if( !m_items.Remove( item ) )
          return false;
      }

      this.OnCollectionChanged( expansionChangedEventArgs );

      return true;
    }

    [SuppressMessage( "Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes" )]
    private bool IsAlreadyIn( DataPath item, bool expand )
    {
      // Uses the same test as the first check in ExpandOrCollapse: true when the path is already
      // in the requested state.
      return expand == ( m_isCollapsedByDefault == m_items.Contains( item ) );
    }

    private void OnCollectionChanging( GroupCollectionChangedEventArgs e )
    {
      EventHandler<GroupCollectionChangedEventArgs> collectionChanging;

      // The delegate is copied under the lock and invoked after the lock is released, so handlers
      // run with no lock held.
      lock( this.m_syncRoot )
      {
        collectionChanging = this.CollectionChanging;
      }

      if( collectionChanging != null )
        collectionChanging( this, e );
    }

    private void OnCollectionChanged( GroupCollectionChangedEventArgs e )
    {
      EventHandler<GroupCollectionChangedEventArgs> collectionChanged;

      lock( this.m_syncRoot )
      {
        collectionChanged = this.CollectionChanged;
      }

      if( collectionChanged != null )
        collectionChanged( this, e );
    }

    #region IGroupCollection Members

    public void CollapseAll()
    {
      this.Clear( false );
    }

    public void ExpandAll()
    {
      this.Clear( true );
    }

    public void Collapse( DataPath item )
    {
      this.ExpandOrCollapse( item, false );
    }

    public void Expand( DataPath item )
    {
      this.ExpandOrCollapse( item, true );
    }

    #endregion

    #region System.Collections.Generic.ICollection<DataPath> Members

    int System.Collections.Generic.ICollection<DataPath>.Count
    {
      get
      {
        lock( m_syncRoot )
        {
          return m_items.Count;
        }
      }
    }

    bool System.Collections.Generic.ICollection<DataPath>.IsReadOnly
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Clearing through ICollection expands every group, the same as ExpandAll.
    /// </summary>
    void System.Collections.Generic.ICollection<DataPath>.Clear()
    {
      this.Clear( true );
    }

    bool System.Collections.Generic.ICollection<DataPath>.Contains( DataPath item )
    {
      lock( m_syncRoot )
      {
        return m_items.Contains( item );
      }
    }

    [SuppressMessage( "Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes" )]
    void System.Collections.Generic.ICollection<DataPath>.Add( DataPath item )
    {
      // Adding a path makes it an exception to the default: under a collapsed default it is
      // expanded, otherwise it is collapsed.
      this.ExpandOrCollapse( item, m_isCollapsedByDefault );
    }

    [SuppressMessage( "Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes" )]
    bool System.Collections.Generic.ICollection<DataPath>.Remove( DataPath item )
    {
      // Removing a path returns it to the default state; this returns false when the path was not
      // listed.
      return this.ExpandOrCollapse( item, !m_isCollapsedByDefault );
    }

    void System.Collections.Generic.ICollection<DataPath>.CopyTo( DataPath[] array, int arrayIndex )
    {
      lock( m_syncRoot )
      {
        ( ( ICollection<DataPath> )m_items ).CopyTo( array, arrayIndex );
      }
    }

    #endregion

    #region System.Collections.ICollection Members

    /// <summary>
    /// Callers can lock this same object to keep a sequence of operations consistent with the
    /// collection's own locking.
    /// </summary>
    object System.Collections.ICollection.SyncRoot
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

    int System.Collections.ICollection.Count
    {
      get
      {
        return ( ( ICollection<DataPath> )this ).Count;
      }
    }

    [SuppressMessage( "Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes" )]
    void System.Collections.ICollection.CopyTo( Array array, int index )
    {
      lock( m_syncRoot )
      {
        ( ( ICollection )m_items ).CopyTo( array, index );
      }
    }

    #endregion

    #region System.Collections.Generic.IEnumerable<DataPath> Members

    [SuppressMessage( "Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes" )]
    IEnumerator<DataPath> System.Collections.Generic.IEnumerable<DataPath>.GetEnumerator()
    {
      lock( m_syncRoot )
      {
        return new SafeEnumerator( m_items.GetEnumerator(), m_syncRoot );
      }
    }

    #endregion

    #region System.Collections.IEnumerable Members

    [SuppressMessage( "Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes" )]
    IEnumerator IEnumerable.GetEnumerator()
    {
      return ( ( IEnumerable<DataPath> )this ).GetEnumerator();
    }

    #endregion
  }
}

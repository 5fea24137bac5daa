/*
 * Wraps another group collection and forwards every read (Count, Contains, CopyTo, enumeration and
 * the collapse state) to it, so what it shows follows the wrapped collection's current contents.
 * Event subscriptions are passed through to the wrapped collection as well. Expand, Collapse, Add,
 * Clear and Remove each throw NotSupportedException, and IsReadOnly reports true whatever the
 * wrapped collection allows.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// Read-only view of a GroupCollection: it reads and raises the collection's state and events,
  /// and refuses every change.
  /// </summary>
  internal sealed class ReadOnlyGroupCollection : IGroupCollection
  {
    /// <summary>
    /// Never null: the constructor rejects null before storing it.
    /// </summary>
    private readonly IGroupCollection m_collection;

    internal ReadOnlyGroupCollection( IGroupCollection collection )
    {
      if( collection == null )
        throw new ArgumentNullException( "collection" );

      m_collection = collection;
    }

    public bool IsCollapsedByDefault
    {
      get { return m_collection.IsCollapsedByDefault; }
    }

    public bool? AnyCollapsedGroup
    {
      get { return m_collection.AnyCollapsedGroup; }
    }

    /// <summary>
    /// A handler added here is attached to the wrapped collection itself, so removing it with the
    /// same delegate through either object detaches it.
    /// </summary>
    public event EventHandler<GroupCollectionChangedEventArgs> CollectionChanging
    {
      add { m_collection.CollectionChanging += value; }
      remove { m_collection.CollectionChanging -= value; }
    }

    public event EventHandler<GroupCollectionChangedEventArgs> CollectionChanged
    {
      add { m_collection.CollectionChanged += value; }
      remove { m_collection.CollectionChanged -= value; }
    }

    public int Count
    {
      get { return m_collection.Count; }
    }

    /// <summary>
    /// True even when the wrapped collection itself accepts changes.
    /// </summary>
    public bool IsReadOnly
    {
      get { return true; }
    }

    public bool Contains( DataPath item )
    {
      return m_collection.Contains( item );
    }

    public void CopyTo( DataPath[] array, int arrayIndex )
    {
      m_collection.CopyTo( array, arrayIndex );
    }

    public IEnumerator<DataPath> GetEnumerator()
    {
      return m_collection.GetEnumerator();
    }

    /// <summary>
    /// Non-generic enumeration goes through the generic enumerator, so both enumerations yield the
    /// same sequence.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }

    public void Expand( DataPath item )
    {
      throw new NotSupportedException( "The group collection is read-only." );
    }

    public void Collapse( DataPath item )
    {
      throw new NotSupportedException( "The group collection is read-only." );
    }

    /// <summary>
    /// Add, Clear and Remove are explicit implementations, so they can be reached only through an
    /// ICollection&lt;DataPath&gt; reference.
    /// </summary>
    void ICollection<DataPath>.Add( DataPath item )
    {
      throw new NotSupportedException( "The group collection is read-only." );
    }

    void ICollection<DataPath>.Clear()
    {
      throw new NotSupportedException( "The group collection is read-only." );
    }

    bool ICollection<DataPath>.Remove( DataPath item )
    {
      throw new NotSupportedException( "The group collection is read-only." );
    }
  }
}

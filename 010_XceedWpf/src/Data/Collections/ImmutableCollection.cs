/*
 * The items are held in an array that is filled once, in the constructor. Reads (indexer,
 * Contains, IndexOf, CopyTo, enumeration) go straight to that array. The indexer setter and every
 * mutating member of ICollection<T> and IList<T> throw NotSupportedException. The mutating members
 * are explicit implementations, so they are hidden unless the collection is used through those
 * interfaces. AsImmutable lets callers skip a second copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Xceed.Wpf.Data.Collections
{
  /// <summary>
  /// Read-only snapshot of a sequence: the items are copied once, and every change is refused.
  /// </summary>
  internal sealed class ImmutableCollection<T> : ICollection<T>, ICollection, IList<T>
  {
    private readonly T[] m_items;

    internal ImmutableCollection( IEnumerable<T> items )
    {
      if( items == null )
        throw new ArgumentNullException( "items" );

      // The source is enumerated once, so later changes to it do not show here. An empty source
      // gives an empty array and Count 0.
      m_items = new List<T>( items ).ToArray();
    }

    public int Count
    {
      get
      {
        return m_items.Length;
      }
    }

    public bool IsReadOnly
    {
      get
      {
        return true;
      }
    }

    public T this[ int index ]
    {
      get
      {
        return m_items[ index ];
      }
      set
      {
        throw new NotSupportedException( "The collection is read-only." );
      }
    }

    public bool Contains( T item )
    {
      // Array.IndexOf uses the default equality comparer and returns -1 when the item is absent,
      // so Contains is false in that case.
      return Array.IndexOf( m_items, item ) >= 0;
    }

    public int IndexOf( T item )
    {
      return Array.IndexOf( m_items, item );
    }

    /// <summary>
    /// Array.CopyTo throws when the target is null or too short from arrayIndex onward.
    /// </summary>
    public void CopyTo( T[] array, int arrayIndex )
    {
      m_items.CopyTo( array, arrayIndex );
    }

    public IEnumerator<T> GetEnumerator()
    {
      // The cast is needed because an array's own GetEnumerator is not generic.
      return ( ( IEnumerable<T> )m_items ).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return m_items.GetEnumerator();
    }

    void ICollection.CopyTo( Array array, int index )
    {
      m_items.CopyTo( array, index );
    }

    bool ICollection.IsSynchronized
    {
      get
      {
        return false;
      }
    }

    object ICollection.SyncRoot
    {
      get
      {
        // An array's SyncRoot is the array itself.
        return m_items.SyncRoot;
      }
    }

    void ICollection<T>.Add( T item )
    {
      throw new NotSupportedException( "The collection is read-only." );
    }

    void ICollection<T>.Clear()
    {
      throw new NotSupportedException( "The collection is read-only." );
    }

    bool ICollection<T>.Remove( T item )
    {
      throw new NotSupportedException( "The collection is read-only." );
    }

    void IList<T>.Insert( int index, T item )
    {
      throw new NotSupportedException( "The collection is read-only." );
    }

    void IList<T>.RemoveAt( int index )
    {
      throw new NotSupportedException( "The collection is read-only." );
    }
  }

  internal static class ImmutableCollectionExtensions
  {
    /// <summary>
    /// The items as an ImmutableCollection; one already immutable is returned as it is.
    /// </summary>
    internal static ImmutableCollection<T> AsImmutable<T>( this IEnumerable<T> items )
    {
      // The as-cast gives null both for any other collection type and for null input. Null input
      // then reaches the constructor, which throws ArgumentNullException.
      ImmutableCollection<T> immutable = items as ImmutableCollection<T>;
      if( immutable != null )
        return immutable;

      return new ImmutableCollection<T>( items );
    }
  }
}

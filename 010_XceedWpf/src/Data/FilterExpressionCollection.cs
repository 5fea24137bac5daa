/*
 * Wraps a private list of filter expressions owned by one operator node, exposing both the generic
 * and the non-generic list interfaces. Every public member that changes the list first checks the
 * owning operator's IsFrozen and throws once it is frozen. InternalAdd skips that check so the
 * operator can fill the list itself. Non-generic members cast incoming objects with "as", so an
 * object of another type arrives as null instead of failing the cast.
 */
using System.Collections;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  public sealed class FilterExpressionCollection : IList<FilterExpressionBase>, IList
  {
    #region Constructor

    /// <summary>
    /// The parent is required because every edit consults its IsFrozen; a null parent is rejected
    /// here rather than failing with a null reference on the first edit.
    /// </summary>
    internal FilterExpressionCollection( FilterExpressionOperator filterExpressionOperator )
    {
      if( filterExpressionOperator == null )
        throw new System.ArgumentNullException( "filterExpressionOperator" );

      m_parentFilterExpressionOperator = filterExpressionOperator;
    }

    #endregion

    /// <summary>
    /// Skips the frozen check and, unlike the operator's Add, accepts nulls and duplicates, so the
    /// operator constructors keep every entry they are given.
    /// </summary>
    internal void InternalAdd( FilterExpressionBase expression )
    {
      m_innerList.Add( expression );
    }

    #region Private Members

    /// <summary>
    /// Owning operator, read on each edit and by IsReadOnly to decide whether the list may still
    /// change.
    /// </summary>
    private FilterExpressionOperator m_parentFilterExpressionOperator;
    private List<FilterExpressionBase> m_innerList = new List<FilterExpressionBase>();

    #endregion

    #region IList<FilterExpressionBase> Members

    public int IndexOf( FilterExpressionBase item )
    {
      return m_innerList.IndexOf( item );
    }

    public void Insert( int index, FilterExpressionBase item )
    {
      if( m_parentFilterExpressionOperator.IsFrozen )
        throw new System.InvalidOperationException( "An attempt was made to modify the collection while the FilterExpressionOperator is frozen." );

      m_innerList.Insert( index, item );
    }

    public void RemoveAt( int index )
    {
      if( m_parentFilterExpressionOperator.IsFrozen )
        throw new System.InvalidOperationException( "An attempt was made to modify the collection while the FilterExpressionOperator is frozen." );

      m_innerList.RemoveAt( index );
    }

    public FilterExpressionBase this[ int index ]
    {
      get
      {
        return m_innerList[ index ];
      }
      set
      {
        if( m_parentFilterExpressionOperator.IsFrozen )
          throw new System.InvalidOperationException( "An attempt was made to modify the collection while the FilterExpressionOperator is frozen." );

        m_innerList[ index ] = value;
      }
    }

    #endregion

    #region ICollection<FilterExpressionBase> Members

    public void Add( FilterExpressionBase item )
    {
      if( m_parentFilterExpressionOperator.IsFrozen )
        throw new System.InvalidOperationException( "An attempt was made to modify the collection while the FilterExpressionOperator is frozen." );

      m_innerList.Add( item );
    }

    public void Clear()
    {
      if( m_parentFilterExpressionOperator.IsFrozen )
        throw new System.InvalidOperationException( "An attempt was made to modify the collection while the FilterExpressionOperator is frozen." );

      m_innerList.Clear();
    }

    /// <summary>
    /// Uses Equals, so an operator with the same type and equal children counts as contained even
    /// when it is a different instance.
    /// </summary>
    public bool Contains( FilterExpressionBase item )
    {
      return m_innerList.Contains( item );
    }

    public void CopyTo( FilterExpressionBase[] array, int arrayIndex )
    {
      m_innerList.CopyTo( array, arrayIndex );
    }

    public int Count
    {
      get
      {
        return m_innerList.Count;
      }
    }

    /// <summary>
    /// Mirrors the parent's frozen flag, so it turns true as soon as the operator is frozen.
    /// </summary>
    public bool IsReadOnly
    {
      get
      {
        if( m_parentFilterExpressionOperator.IsFrozen )
          return true;

        return false;
      }
    }

    /// <summary>
    /// Removes the first entry equal under Equals and returns false when nothing matches; on a
    /// frozen parent it throws instead of returning false.
    /// </summary>
    public bool Remove( FilterExpressionBase item )
    {
      if( m_parentFilterExpressionOperator.IsFrozen )
        throw new System.InvalidOperationException( "An attempt was made to modify the collection while the FilterExpressionOperator is frozen." );

      return m_innerList.Remove( item );
    }

    #endregion

    #region IEnumerable<FilterExpressionBase> Members

    public IEnumerator<FilterExpressionBase> GetEnumerator()
    {
      return m_innerList.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return( ( System.Collections.IEnumerable )m_innerList ).GetEnumerator();
    }

    #endregion

    #region IList Members

    /// <summary>
    /// A value that is not a FilterExpressionBase is stored as a null entry; the returned index is
    /// the new entry's position in the inner list.
    /// </summary>
    int IList.Add( object value )
    {
      if( m_parentFilterExpressionOperator.IsFrozen )
        throw new System.InvalidOperationException( "An attempt was made to modify the collection while the FilterExpressionOperator is frozen." );

      return ( ( IList )m_innerList ).Add( value as FilterExpressionBase );
    }

    bool IList.Contains( object value )
    {
      return this.Contains( value as FilterExpressionBase );
    }

    int IList.IndexOf( object value )
    {
      return this.IndexOf( value as FilterExpressionBase );
    }

    void IList.Insert( int index, object value )
    {
      this.Insert( index, value as FilterExpressionBase );
    }

    /// <summary>
    /// Forwards the inner list's answer, which does not change when the parent is frozen; only
    /// IsReadOnly reflects freezing.
    /// </summary>
    bool IList.IsFixedSize
    {
      get
      {
        return ( ( IList )m_innerList ).IsFixedSize;
      }
    }

    void IList.Remove( object value )
    {
      this.Remove( value as FilterExpressionBase );
    }

    object IList.this[ int index ]
    {
      get
      {
        return this[ index ];
      }
      set
      {
        this[ index ] = value as FilterExpressionBase;
      }
    }

    #endregion

    #region ICollection Members

    /// <summary>
    /// Always throws NotSupportedException; copying must go through the typed CopyTo overload.
    /// </summary>
    void ICollection.CopyTo( System.Array array, int index )
    {
      throw new System.NotSupportedException( "ICollection.CopyTo() is not supported, use ICollection<FilterExpressionBase>.CopyTo() instead." );
    }

    /// <summary>
    /// This and SyncRoot forward to the inner list; the wrapper adds no locking of its own.
    /// </summary>
    bool ICollection.IsSynchronized
    {
      get
      {
        return ( ( System.Collections.ICollection )m_innerList ).IsSynchronized;
      }
    }

    object ICollection.SyncRoot
    {
      get
      {
        return ( ( System.Collections.ICollection )m_innerList ).SyncRoot;
      }
    }

    #endregion
  }
}

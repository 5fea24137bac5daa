/*
 * Holds a list of distinct, non-blank field names in an ObservableCollection<string>. Add and
 * Insert reject null, empty or whitespace values and duplicates with ArgumentException, and Remove
 * rejects blank values. The untyped IList members convert with "as string", so a non-string value
 * reaches the typed members as null. CollectionChanged subscribers are attached straight to the
 * inner collection, so change notifications come from it.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Xceed.Utils.Compatibility;
using Xceed.Wpf.Compatibility;

namespace Xceed.Wpf.Controls
{
  public class FieldNameList : IList, INotifyCollectionChanged
  {
    #region Private Members

    /// <summary>
    /// Single store behind every member; the typed and the IList members all read or change this
    /// collection.
    /// </summary>
    private ObservableCollection<string> m_values = new ObservableCollection<string>();

    #endregion

    #region Constructors

    public FieldNameList()
      : base()
    {
    }

    #endregion

    public bool IsFixedSize
    {
      get
      {
        return ( m_values != null );
      }
    }

    public bool IsReadOnly
    {
      get
      {
        return ( m_values != null );
      }
    }

    public string this[ int index ]
    {
      get
      {
        return m_values[ index ];
      }
      set
      {
        // When the compatibility helper reports design mode, setting the index just past the end
        // appends through Add, for example index 2 on a list of two names; outside design mode the
        // same index reaches the inner collection, which throws ArgumentOutOfRangeException.
        if( DesignerProperties.GetIsInDesignMode() && ( index == this.Count ) )
        {
          this.Add( value );
          return;
        }
        m_values[ index ] = value;
      }
    }

    public int Count
    {
      get
      {
        return m_values.Count;
      }
    }

    /// <summary>
    /// The list itself serves as the lock object; IsSynchronized is false, so callers lock on it
    /// themselves.
    /// </summary>
    public object SyncRoot
    {
      get
      {
        return this;
      }
    }

    public bool IsSynchronized
    {
      get
      {
        return false;
      }
    }

    public int Add( string value )
    {
      // Blank names are rejected first, then duplicates; the comparison is the default
      // case-sensitive string equality, so "Name" and "name" can both be present.
      if( ( string.IsNullOrEmpty( value ) ) || ( StringHelper.IsNullOrWhiteSpace( value ) ) )
      {
        throw new ArgumentException( "Value must be a string and must not be null or empty.", "value" );
      }

      if( this.Contains( value ) )
        throw new ArgumentException( "Value is already present in the list." );

      // Goes through IList.Add to return the index of the new name, which equals the Count before
      // the call.
      return ( m_values as IList ).Add( value );
    }

    public void Clear()
    {
      m_values.Clear();
    }

    public bool Contains( string value )
    {
      return m_values.Contains( value );
    }

    public int IndexOf( string value )
    {
      return m_values.IndexOf( value );
    }

    public void Insert( int index, string value )
    {
      if( ( string.IsNullOrEmpty( value ) ) || ( StringHelper.IsNullOrWhiteSpace( value ) ) )
      {
        throw new ArgumentException( "Value must be a string and must not be null or empty.", "value" );
      }

      if( this.Contains( value ) )
        throw new ArgumentException( "Value is already present in the list." );

      // The inner collection checks the index range only after the name checks pass.
      m_values.Insert( index, value );
    }

    public void Remove( string value )
    {
      if( ( string.IsNullOrEmpty( value ) ) || ( StringHelper.IsNullOrWhiteSpace( value ) ) )
      {
        throw new ArgumentException( "Value must be a string and must not be null or empty.", "value" );
      }

      // Removing a non-blank name that is not present does nothing.
      m_values.Remove( value );
    }

    public void RemoveAt( int index )
    {
      m_values.RemoveAt( index );
    }

    public IEnumerator GetEnumerator()
    {
      return m_values.GetEnumerator();
    }

    /// <summary>
    /// Copies through ICollection, so the target can be any Array whose element type accepts
    /// strings.
    /// </summary>
    public void CopyTo( Array array, int index )
    {
      ( m_values as ICollection ).CopyTo( array, index );
    }

    /// <summary>
    /// Handlers are attached to the inner collection, so the sender they receive is that
    /// collection, not this list.
    /// </summary>
    public event NotifyCollectionChangedEventHandler CollectionChanged
    {
      add
      {
        m_values.CollectionChanged += value;
      }
      remove
      {
        m_values.CollectionChanged -= value;
      }
    }

    #region IList Members

    /// <summary>
    /// A non-string value becomes null here, and Add rejects it with ArgumentException.
    /// </summary>
    int IList.Add( object value )
    {
      return this.Add( value as string );
    }

    void IList.Clear()
    {
      this.Clear();
    }

    /// <summary>
    /// For a non-string value this searches for null.
    /// </summary>
    bool IList.Contains( object value )
    {
      return this.Contains( value as string );
    }

    int IList.IndexOf( object value )
    {
      return this.IndexOf( value as string );
    }

    void IList.Insert( int index, object value )
    {
      this.Insert( index, value as string );
    }

    bool IList.IsFixedSize
    {
      get
      {
        return this.IsFixedSize;
      }
    }

    bool IList.IsReadOnly
    {
      get
      {
        return this.IsReadOnly;
      }
    }

    void IList.Remove( object value )
    {
      this.Remove( value as string );
    }

    void IList.RemoveAt( int index )
    {
      this.RemoveAt( index );
    }

    object IList.this[ int index ]
    {
      get
      {
        return this[ index ];
      }
      set
      {
        this[ index ] = value as string;
      }
    }

    #endregion

    #region ICollection Members

    void ICollection.CopyTo( Array array, int index )
    {
      this.CopyTo( array, index );
    }

    int ICollection.Count
    {
      get
      {
        return this.Count;
      }
    }

    bool ICollection.IsSynchronized
    {
      get
      {
        return this.IsSynchronized;
      }
    }

    object ICollection.SyncRoot
    {
      get
      {
        return this.SyncRoot;
      }
    }

    #endregion

    #region IEnumerable Members

    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }

    #endregion
  }
}

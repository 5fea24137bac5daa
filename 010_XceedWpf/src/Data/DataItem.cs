using System;
using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  /// <summary>
  /// A wrapper for the items in the DataSource
  /// This class allows for "blanks" - cells with no value - without having to return null values
  /// for propeties in the objects returned from the DataSource
  /// Note: this implementation of Equals and GetHashCode supports the use
  /// of this class in a hashtable ( or dictionary ))
  /// </summary>
  public class DataItem
  {
    private readonly bool m_isLoaded;
    private readonly object m_data;
    private readonly int m_hashCode;

    public DataItem()
      : this( null, false )
    {
    }

    public DataItem( object data )
      : this( data, true )
    {
    }

    /// <summary>
    /// An unloaded item hashes by its own identity, so placeholders never collide with each other
    /// or with loaded data.
    /// </summary>
    internal DataItem( object data, bool isLoaded )
    {
      m_isLoaded = isLoaded;
      m_data = data;

      if( isLoaded )
      {
        // A loaded null hashes to 0, but it is still equal only to itself.
        m_hashCode = ( data != null ) ? data.GetHashCode() : 0;
      }
      else
      {
        m_hashCode = base.GetHashCode();
      }
    }

    public bool IsLoaded
    {
      get
      {
        return m_isLoaded;
      }
    }

    public object Data
    {
      get
      {
        return m_data;
      }
    }

    // must override GetHashCode since we override Equals
    public override int GetHashCode()
    {
      return m_hashCode;
    }

    public override bool Equals( object obj )
    {
      if( obj == this )
        return true;

      // Unloaded items and null data are equal only to the same instance; loaded items compare by
      // their data's Equals.
      if( ( obj == null ) || ( m_isLoaded == false ) || ( m_data == null ) )
        return false;

      DataItem right = obj as DataItem;

      if( ( right == null ) || ( right.m_isLoaded == false ) || ( right.m_data == null ) )
        return false;

      return m_data.Equals( right.m_data );
    }
  }
}

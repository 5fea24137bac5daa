/*
 * Holds an ordered chain of DataItem from the outermost group level down to a leaf. Constructors
 * reject null entries and copy the caller's array, unless useClientArray is set, in which case the
 * array is adopted as-is. Derived paths (parent, ancestor, child) always build fresh arrays, then
 * pass them in with useClientArray true to skip a second copy. Equality compares items element by
 * element, and the hash combines the item hashes. Because the internal indexer setter and the Path
 * property touch the live array, they change the path's hash and equality.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Xceed.Wpf.Data
{
  internal class DataPath : IEnumerable<DataItem>
  {
    /// <summary>
    /// Shared depth-0 path; LastChild must not be read on it, since index -1 does not exist.
    /// </summary>
    public static readonly DataPath Empty = new DataPath( new DataItem[ 0 ] );

    private DataItem[] m_path;

    public DataPath( DataItem obj )
    {
      if( obj == null )
        throw new ArgumentNullException( "obj" );

      m_path = new DataItem[] { obj };
    }

    public DataPath( DataItem[] objectPath )
      : this( objectPath, objectPath.Length, false )
    {
    }

    public DataPath( DataItem[] objectPath, int length )
      : this( objectPath, length, false )
    {
    }

    internal DataPath( DataItem[] objectPath, bool useClientArray )
      : this( objectPath, objectPath.Length, useClientArray )
    {
    }

    /// <summary>
    /// Validation checks 0 ≤ length ≤ objectPath.Length and that the first length entries are
    /// non-null. For example, a 3-element array with length 2 copies two items, and the third is
    /// ignored even if it is null. When useClientArray is true, no copy is made, so later writes to
    /// that array show up in this path, and length must equal the array length.
    /// </summary>
    internal DataPath( DataItem[] objectPath, int length, bool useClientArray )
    {
      if( objectPath == null )
        throw new ArgumentNullException( "objectPath" );
      if( length < 0 )
        throw new ArgumentOutOfRangeException( "length", "length must be greater than or equal to zero." );
      if( objectPath.Length < length )
        throw new ArgumentException( "The length of the specified DataItem array must be greater than or equal to the specified length.", "objectPath" );

      for( int i = 0; i < length; i++ )
      {
        if( objectPath[ i ] == null )
          throw new ArgumentException( "The specified DataItem array cannot contain null items.", "objectPath" );
      }

      if( !useClientArray )
      {
        DataItem[] newPath = new DataItem[ length ];

        Array.Copy( objectPath, newPath, length );

        m_path = newPath;
      }
      else
      {
        if( length != objectPath.Length )
          throw new InvalidOperationException( "The objectPath length is inconsistent with the length parameter." );

        m_path = objectPath;
      }
    }

    /// <summary>
    /// The parent array is copied, so the caller's array stays unchanged; only child is
    /// null-checked, not the parent's entries.
    /// </summary>
    public DataPath( DataItem[] parentPath, DataItem child )
    {
      if( parentPath == null )
        throw new ArgumentNullException( "parentPath" );
      if( child == null )
        throw new ArgumentNullException( "child" );

      m_path = new DataItem[ parentPath.Length + 1 ];

      Array.Copy( parentPath, m_path, parentPath.Length );

      m_path[ m_path.Length - 1 ] = child;
    }

    /// <summary>
    /// Puts rootItem at index 0 and copies the children after it; a children array of length 2
    /// gives a depth-3 path.
    /// </summary>
    public DataPath( DataItem rootItem, DataItem[] children )
    {
      if( rootItem == null )
        throw new ArgumentNullException( "rootItem" );
      if( children == null )
        throw new ArgumentNullException( "children" );

      m_path = new DataItem[ children.Length + 1 ];

      m_path[ 0 ] = rootItem;

      Array.Copy( children, 0, m_path, 1, children.Length );
    }

    /// <summary>
    /// Returns null at depth 1; otherwise returns a copy without the last item, so depth 3 gives
    /// depth 2.
    /// </summary>
    public DataPath ParentPath
    {
      get
      {
        if( m_path.Length == 1 )
          return null;

        DataItem[] newParentPath = new DataItem[ m_path.Length - 1 ];

        Array.Copy( m_path, newParentPath, newParentPath.Length );

        return new DataPath( newParentPath, true );
      }
    }

    public DataItem LastChild
    {
      get
      {
        return m_path[ m_path.Length - 1 ];
      }
    }

    public int Depth
    {
      get
      {
        return m_path.Length;
      }
    }

    /// <summary>
    /// Exposes the live array rather than a copy, so writing into it changes this path and its
    /// hash.
    /// </summary>
    internal DataItem[] Path
    {
      get
      {
        return m_path;
      }
    }

    public DataItem this[ int index ]
    {
      get
      {
        if( index >= this.Depth )
          throw new ArgumentOutOfRangeException( "index", "index must be less than the path depth." );

        return m_path[ index ];
      }
      internal set
      {
        if( index >= this.Depth )
          throw new ArgumentOutOfRangeException( "index", "index must be less than the path depth." );
        if( value == null )
          throw new ArgumentNullException( "Index" );

        m_path[ index ] = value;
      }
    }

    public DataPath CreateChildPath( DataItem child )
    {
      return new DataPath( m_path, child );
    }

    /// <summary>
    /// Appends childPath items from startIndex through startIndex+length-1 after this path's items.
    /// For example, this [A] with childPath [X,Y,Z], startIndex 1 and length 2 gives [A,Y,Z].
    /// </summary>
    public DataPath CreateChildPath( DataPath childPath, int startIndex, int length )
    {
      int childPathLength = childPath.Depth;

      if( startIndex >= childPathLength )
        throw new ArgumentOutOfRangeException( "startIndex", "startIndex must be less than the childPath's depth." );
      if( startIndex + length > childPathLength )
        throw new ArgumentOutOfRangeException( "length", "length must be less than or equal to the childPath's scope." );

      DataItem[] newPath = new DataItem[ this.Depth + length ];

      Array.Copy( m_path, 0, newPath, 0, m_path.Length );
      Array.Copy( childPath.m_path, startIndex, newPath, m_path.Length, length );

      return new DataPath( newPath, true );
    }

    /// <summary>
    /// Only depths above Depth are rejected; a depth equal to Depth yields an equal copy.
    /// </summary>
    public DataPath CreateAncestorPath( int depth )
    {
      if( depth > this.Depth )
        throw new ArgumentOutOfRangeException( "depth", "depth must be less than or equal to the actual path depth." );

      return this.CreateAncestorOrSamePath( depth );
    }

    /// <summary>
    /// No range check here; a depth beyond the path length makes Array.Copy throw.
    /// </summary>
    public DataPath CreateAncestorOrSamePath( int depth )
    {
      DataItem[] ancestorPath = new DataItem[ depth ];

      Array.Copy( m_path, 0, ancestorPath, 0, depth );

      return new DataPath( ancestorPath, true );
    }

    /// <summary>
    /// The test is strict: this path must be shorter and match the other path's prefix, so equal
    /// paths are not ancestors of each other.
    /// </summary>
    public bool IsAncestorOf( DataPath childPath )
    {
      return ( ( m_path.Length < childPath.m_path.Length ) && AreSameItems( m_path, childPath.m_path, m_path.Length ) );
    }

    /// <summary>
    /// validDepth stands in for the array's length, so a partly filled buffer can be tested; only
    /// this path's prefix is compared.
    /// </summary>
    internal bool IsAncestorOf( DataItem[] arrayPath, int validDepth )
    {
      return ( ( m_path.Length < validDepth ) && AreSameItems( m_path, arrayPath, m_path.Length ) );
    }

    public DataItem[] ToArray()
    {
      DataItem[] array = new DataItem[ this.Depth ];
      m_path.CopyTo( array, 0 );
      return array;
    }

    public bool IsDescendantOf( DataPath parentPath )
    {
      if( parentPath == null )
        throw new ArgumentNullException( "parentPath" );

      return parentPath.IsAncestorOf( this );
    }

    /// <summary>
    /// XOR ignores order, so [a,b] and [b,a] share a hash, as does [a,a] with the empty path (0);
    /// Equals still tells them apart.
    /// </summary>
    public override int GetHashCode()
    {
      int hashCode = 0;
      int arrayLength = m_path.Length;

      for( int i = 0; i < arrayLength; i++ )
      {
        hashCode ^= m_path[ i ].GetHashCode();
      }

      return hashCode;
    }

    /// <summary>
    /// Paths are equal only at the same depth with pairwise equal items. Under DataItem.Equals, an
    /// unloaded item equals only itself, so paths holding unloaded items match only when they share
    /// those instances.
    /// </summary>
    public override bool Equals( object obj )
    {
      DataPath objectAsPath = obj as DataPath;

      if( ( objectAsPath == null ) || ( m_path.Length != objectAsPath.m_path.Length ) )
        return false;

      return AreSameItems( m_path, objectAsPath.m_path, m_path.Length );
    }

    internal static bool AreSameItems( DataItem[] array1, DataItem[] array2, int len )
    {
      for( int i = 0; i < len; i++ )
      {
        // object.Equals treats two nulls as equal and otherwise defers to the overridden
        // DataItem.Equals.
        if( !object.Equals( array1[ i ], array2[ i ] ) )
          return false;
      }

      return true;
    }

    /// <summary>
    /// Enumerates the live array lazily, so writes made through the indexer during enumeration are
    /// seen.
    /// </summary>
    public IEnumerator<DataItem> GetEnumerator()
    {
      foreach( DataItem item in m_path )
        yield return item;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }
  }
}

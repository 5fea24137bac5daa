/*
 * Adapts an IDataHelper to the IDataSourceWrapperHelper contract. Convert and ConvertBack map to
 * the child helper's deep conversions, so they work with full DataPaths built from user objects.
 * Every Compare overload casts the child helper to ICompareHelper at call time. A helper that
 * lacks that interface therefore works for everything else but throws InvalidCastException on any
 * comparison. All other members forward their arguments and return values verbatim, with no checks
 * or caching.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Xceed.Wpf.Data
{
  internal sealed class DataSourceWrapperDataHelper : IDataSourceWrapperHelper
  {
    /// <summary>
    /// Set once in the constructor, never null, and shared with whatever else holds the same
    /// helper.
    /// </summary>
    private readonly IDataHelper m_childDataHelper;

    internal DataSourceWrapperDataHelper( IDataHelper childDataHelper )
    {
      if( childDataHelper == null )
        throw new ArgumentNullException( "childDataHelper" );

      m_childDataHelper = childDataHelper;
    }

    /// <summary>
    /// Maps to DeepConvert, which turns a user object into a complete DataPath.
    /// </summary>
    public DataPath Convert( object item )
    {
      return m_childDataHelper.DeepConvert( item );
    }

    /// <summary>
    /// The reverse of Convert, through DeepConvertBack.
    /// </summary>
    public object ConvertBack( DataPath path )
    {
      return m_childDataHelper.DeepConvertBack( path );
    }

    public IEnumerable<SortDescription> GetCurrentCompleteSortOrder()
    {
      return m_childDataHelper.GetCurrentCompleteSortOrder();
    }

    public object GetMemberValue( string propertyPath, DataPath path )
    {
      return m_childDataHelper.GetMemberValue( propertyPath, path );
    }

    public bool TryGetMemberValue( string propertyPath, DataPath path, out object value )
    {
      return m_childDataHelper.TryGetMemberValue( propertyPath, path, out value );
    }

    public bool IsGroupPath( DataPath item )
    {
      return m_childDataHelper.IsGroupPath( item );
    }

    public DataPath GetGroupPath( DataPath item )
    {
      return m_childDataHelper.GetGroupPath( item );
    }

    public SortPosition CreateSortPosition( DataPath item, StartPosition startPosition )
    {
      return m_childDataHelper.CreateSortPosition( item, startPosition );
    }

    /// <summary>
    /// The cast is repeated on each call rather than stored, so its failure shows up only when
    /// comparing.
    /// </summary>
    public int Compare( DataPath firstItem, DataPath secondItem )
    {
      return ( (ICompareHelper)m_childDataHelper ).Compare( firstItem, secondItem );
    }

    public int Compare( DataPath item, SourcePosition position )
    {
      return ( (ICompareHelper)m_childDataHelper ).Compare( item, position );
    }

    public int Compare( SourcePosition position, DataPath item )
    {
      return ( (ICompareHelper)m_childDataHelper ).Compare( position, item );
    }

    public int Compare( SourcePosition firstPosition, SourcePosition secondPosition )
    {
      return ( (ICompareHelper)m_childDataHelper ).Compare( firstPosition, secondPosition );
    }

    public int Compare( IList<SortDescription> sortDescriptions, DataPath firstItem, DataPath secondItem )
    {
      return ( (ICompareHelper)m_childDataHelper ).Compare( sortDescriptions, firstItem, secondItem );
    }

    public int Compare( string propertyPath, object firstValue, object secondValue )
    {
      return ( (ICompareHelper)m_childDataHelper ).Compare( propertyPath, firstValue, secondValue );
    }

    /// <summary>
    /// Invalidation passes straight to the child helper.
    /// </summary>
    public void Invalidate( DataPath item )
    {
      m_childDataHelper.Invalidate( item );
    }
  }
}

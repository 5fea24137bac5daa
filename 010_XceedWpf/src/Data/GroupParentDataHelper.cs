/*
 * Abstract base for helpers that wrap another IGroupDataHelper and present it through a different
 * path shape. Most members first map the incoming path with ConvertBack and then forward it to the
 * child. A subclass can therefore reshape paths by overriding Convert and ConvertBack, which
 * default to returning the path unchanged. DeepConvert runs the child first and this level's
 * Convert second, and DeepConvertBack undoes them in the opposite order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace Xceed.Wpf.Data
{
  [DebuggerStepThrough]
  internal abstract class GroupParentDataHelper : IDataHelper, IGroupDataHelper
  {
    /// <summary>
    /// The wrapped helper that receives converted paths; it is readonly and checked in the
    /// constructor, so it is never null afterwards.
    /// </summary>
    private readonly IGroupDataHelper m_childDataHelper;

    protected GroupParentDataHelper( IGroupDataHelper childDataHelper )
    {
      if( childDataHelper == null )
        throw new ArgumentNullException( "childDataHelper" );

      m_childDataHelper = childDataHelper;
    }

    protected IGroupDataHelper ChildDataHelper
    {
      get
      {
        return m_childDataHelper;
      }
    }

    #region IGroupHelper Members

    public virtual Boolean IsGroupPath( DataPath item )
    {
      DataPath convertedItem = this.ConvertBack( item );
      return m_childDataHelper.IsGroupPath( convertedItem );
    }

    public virtual DataPath GetGroupPath( DataPath item )
    {
      DataPath convertedItem = this.ConvertBack( item );
      return m_childDataHelper.GetGroupPath( convertedItem );
    }

    public virtual SortPosition CreateSortPosition( DataPath item, StartPosition startPosition )
    {
      DataPath convertedItem = this.ConvertBack( item );
      return m_childDataHelper.CreateSortPosition( convertedItem, startPosition );
    }

    #endregion

    #region IEditHelper Members

    public virtual object GetMemberValue( string propertyPath, DataPath item )
    {
      DataPath convertedItem = this.ConvertBack( item );
      return m_childDataHelper.GetMemberValue( propertyPath, convertedItem );
    }

    public virtual Boolean TryGetMemberValue( string propertyPath, DataPath item, out object value )
    {
      DataPath convertedItem = this.ConvertBack( item );
      return m_childDataHelper.TryGetMemberValue( propertyPath, convertedItem, out value );
    }

    #endregion

    #region IConvertHelper Members

    public virtual DataPath Convert( DataPath value )
    {
      return value;
    }

    public virtual DataPath ConvertBack( DataPath value )
    {
      return value;
    }

    /// <summary>
    /// Inside-out: the child builds its path from the raw object, then this level reshapes it.
    /// </summary>
    public virtual DataPath DeepConvert( object value )
    {
      DataPath convertedValue = m_childDataHelper.DeepConvert( value );
      return this.Convert( convertedValue );
    }

    /// <summary>
    /// Outside-in: this level's shape is removed before the child recovers the raw object.
    /// </summary>
    public virtual object DeepConvertBack( DataPath value )
    {
      DataPath convertedValue = this.ConvertBack( value );
      return m_childDataHelper.DeepConvertBack( convertedValue );
    }

    #endregion

    #region ICompareHelper Members

    public virtual int Compare( DataPath firstItem, DataPath secondItem )
    {
      // Both paths are brought into the child's shape before the child compares them.
      DataPath convertedFirstItem = this.ConvertBack( firstItem );
      DataPath convertedSecondItem = this.ConvertBack( secondItem );
      return ( ( ICompareHelper )m_childDataHelper ).Compare( convertedFirstItem, convertedSecondItem );
    }

    /// <summary>
    /// Sentinel positions are settled without consulting the child: a path sorts after BeforeFirst
    /// (1) and before AfterLast (-1). An ItemPosition wraps a path, so it is compared as two paths
    /// through the virtual overload. Other positions go to the child with the converted path.
    /// </summary>
    public virtual int Compare( DataPath item, SourcePosition position )
    {
      if( position.IsBeforeFirst )
        return 1;

      if( position.IsAfterLast )
        return -1;

      ItemPosition itemPosition = position as ItemPosition;
      if( itemPosition != null )
        return this.Compare( item, ( DataPath )itemPosition.Item );

      DataPath convertedItem = this.ConvertBack( item );
      return ( ( ICompareHelper )m_childDataHelper ).Compare( convertedItem, position );
    }

    public int Compare( SourcePosition position, DataPath item )
    {
      // Mirrors the item-first overload by negating its sign.
      return -1 * this.Compare( item, position );
    }

    /// <summary>
    /// Sentinels on the first side decide the result directly. An ItemPosition on either side is
    /// unwrapped and routed to the path overloads, which settle the other side's sentinels. Only
    /// two positions that are neither sentinels on the first side nor item positions reach the
    /// child, unconverted.
    /// </summary>
    public int Compare( SourcePosition firstPosition, SourcePosition secondPosition )
    {
      if( firstPosition == secondPosition )
        return 0;

      if( firstPosition.IsBeforeFirst )
        return -1;

      if( firstPosition.IsAfterLast )
        return 1;

      ItemPosition firstItemPosition = firstPosition as ItemPosition;
      if( firstItemPosition != null )
        return this.Compare( ( DataPath )firstItemPosition.Item, secondPosition );

      ItemPosition secondItemPosition = secondPosition as ItemPosition;
      if( secondItemPosition != null )
        return this.Compare( firstPosition, ( DataPath )secondItemPosition.Item );

      return ( ( ICompareHelper )m_childDataHelper ).Compare( firstPosition, secondPosition );
    }

    public virtual int Compare( System.Collections.Generic.IList<SortDescription> sortDescriptions, DataPath firstItem, DataPath secondItem )
    {
      DataPath convertedFirstItem = this.ConvertBack( firstItem );
      DataPath convertedSecondItem = this.ConvertBack( secondItem );
      return ( ( ICompareHelper )m_childDataHelper ).Compare( sortDescriptions, convertedFirstItem, convertedSecondItem );
    }

    public int Compare( string propertyPath, object firstValue, object secondValue )
    {
      // Raw values are not paths, so nothing is converted.
      return ( ( ICompareHelper )m_childDataHelper ).Compare( propertyPath, firstValue, secondValue );
    }

    #endregion

    #region IItemHelper Members

    public virtual void Invalidate( DataPath item )
    {
      DataPath convertedItem = this.ConvertBack( item );
      m_childDataHelper.Invalidate( convertedItem );
    }

    #endregion

    #region IContextHelper Members

    public System.Collections.Generic.IEnumerable<SortDescription> GetCurrentCompleteSortOrder()
    {
      return m_childDataHelper.GetCurrentCompleteSortOrder();
    }

    #endregion
  }
}

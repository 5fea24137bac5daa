/*
 * A DataItem for a group that carries its statistics context, item count and member paths, and is
 * compared with other groups by its group value.
 */
using System.Collections.Generic;
using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  internal class GroupDataItem : DataItem
  {
    internal static readonly GroupDataItem Any = new GroupDataItem( new object(), true );

    public GroupDataItem( object data )
      : this( data, true )
    {
    }

    public GroupDataItem( object data, bool isLoaded )
      : base( data, isLoaded )
    {
    }

    public StatContext StatContext
    {
      get;
      internal set;
    }

    public EstimateInt64 ItemCount
    {
      get;
      internal set;
    }

    public IEnumerable<DataPath> Items
    {
      get;
      internal set;
    }

    public override int GetHashCode()
    {
      // The hash is constant so that items equal by Data always hash alike; every GroupDataItem
      // therefore lands in one hash bucket.
      return 1;
    }

    public override bool Equals( object obj )
    {
      var dataItem = obj as GroupDataItem;

      if( dataItem == null )
        return false;

      // If either item is not loaded, only the same instance counts as equal. Loaded items compare
      // their Data, and two null values count as equal.
      if( !dataItem.IsLoaded || !this.IsLoaded )
        return dataItem == this;

      object localData = this.Data;
      object dataItemData = dataItem.Data;

      return ( localData == dataItemData ) || ( ( localData != null ) && localData.Equals( dataItemData ) );
    }
  }
}

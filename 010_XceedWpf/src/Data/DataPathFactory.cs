/*
 * Builds placeholder DataPaths whose depth is one more than the current number of group
 * descriptions, for use until real data arrives. It keeps a loaded group value from the template
 * only while every enclosing group is an expanded group path. After the first collapsed or
 * non-group loaded level, the remaining group levels are unloaded placeholders. The leaf is always
 * a fresh unloaded DataItem. Dummy stat results contain one placeholder per stat function, and the
 * dummy test is delegated to the data helper.
 */
using System;
using System.Collections.Generic;
using Xceed.Wpf.Data.Stats;

namespace Xceed.Wpf.Data
{
  internal sealed class DataPathFactory : DataItemFactory<DataPath>
  {
    private readonly ReactiveDataHelper m_dataHelper;
    private readonly GroupHandler m_groupHandler;

    internal DataPathFactory( ReactiveDataHelper dataHelper, GroupHandler groupHandler )
    {
      if( dataHelper == null )
        throw new ArgumentNullException( "dataHelper" );
      if( groupHandler == null )
        throw new ArgumentNullException( "groupHandler" );

      m_dataHelper = dataHelper;
      m_groupHandler = groupHandler;
    }

    protected internal override StatResults CreateDummyStatResults( StatParameters parameters )
    {
      List<StatResult> results = new List<StatResult>();

      foreach( StatFunction statFunction in parameters.StatFunctions )
      {
        // One entry per function, in the same order, so the result count matches
        // parameters.StatFunctions.
        results.Add( new StatResult( null, true ) );
      }

      return new StatResults( results );
    }

    /// <summary>
    /// Worked trace: with two group descriptions, take template [A,B,x] where A is expanded and B
    /// is collapsed. At level 0, [A] is an open group, so A's value is copied into a new
    /// GroupDataItem. At level 1, [A,B] is collapsed, so the flag stays set and an unloaded group
    /// is used. The result is [A', unloaded, unloaded leaf].
    /// </summary>
    protected internal override DataPath CreateInstance( DataPath templateItem )
    {
      DataItem[] newPath = new DataItem[ m_groupHandler.GroupDescriptions.Count + 1 ];

      bool currentGroupIsExpanded = false;

      GroupDataItem groupObj = null;

      for( int i = 0; i < newPath.Length - 1; i++ )
      {
        groupObj = null;

        if( ( templateItem != null ) && ( i < templateItem.Depth ) && !currentGroupIsExpanded )
        {
          // Copy the group's value, if loaded
          if( templateItem[ i ].IsLoaded == true )
          {
            DataPath currentTemplatePath = ( i == templateItem.Depth - 1 ) ? templateItem : templateItem.CreateAncestorPath( i + 1 );

            // Assume the level stops copying; the flag is cleared only when this prefix is a group
            // path that is not collapsed.
            currentGroupIsExpanded = true;

            if( m_dataHelper.IsGroupPath( currentTemplatePath ) && !m_groupHandler.IsCollapsed( currentTemplatePath ) )
            {
              currentGroupIsExpanded = false;

              groupObj = new GroupDataItem( templateItem[ i ].Data );
            }
          }
          else // we have a dummy group
          {
            // An unloaded template group item is reused as the same instance; the cast throws if
            // it is not a GroupDataItem.
            groupObj = (GroupDataItem)templateItem[ i ];
          }
        }

        // Default to an unloaded item
        if( groupObj == null )
          groupObj = new GroupDataItem( null, false );

        newPath[ i ] = groupObj;
      }

      // Create a non-group item
      newPath[ newPath.Length - 1 ] = new DataItem();

      return new DataPath( newPath, true );
    }

    protected internal override bool IsDummy( DataPath item )
    {
      return m_dataHelper.IsDummy( item );
    }
  }
}

/*
 * Static helpers for list box panels. One measures how two data paths relate through their shared
 * leading elements. The other picks the group-header or item container configuration from a path's
 * last element.
 */
using System;
using Xceed.Wpf.Data;

namespace Xceed.Wpf.ListBox
{
  internal static class PanelUtils
  {
    /// <summary>
    /// An empty or null first path gives 0, and an empty or null second path gives minus the first
    /// depth. Otherwise the first mismatch at index i gives i minus the first depth. If every first
    /// element matches, the result is second depth minus one minus first depth. For example, [A,B]
    /// against [A,B,C] gives 3-1-2 = 0, and [A,B] against [A,X,C] gives 1-2 = -1.
    /// </summary>
    public static int CompareDataPaths( DataPath firstDataPath, DataPath secondDataPath )
    {
      if( firstDataPath == null || firstDataPath.Depth == 0 )
        return 0;

      if( secondDataPath == null || secondDataPath.Depth == 0 )
        return -firstDataPath.Depth;

      int firstDepth = firstDataPath.Depth;
      int secondDepth = ( secondDataPath.Depth ) - 1;

      // ComputeCommonRoot.
      int commonRootCount = 0;
      for( ; commonRootCount != firstDepth; commonRootCount++ )
      {
        if( !firstDataPath[ commonRootCount ].Equals( secondDataPath[ commonRootCount ] ) )
        {
          return commonRootCount - firstDepth;
        }
      }

      return secondDepth - commonRootCount;
    }

    public static ListBoxContainerConfigurationBase GetContainerConfigurationFromDataPath( DataPath dataPath, ListBoxContainerConfigurationBase itemConfiguration, ListBoxContainerConfigurationBase groupHeaderConfiguration )
    {
      if( dataPath == null )
        throw new ArgumentNullException( "dataPath shouldn't be null here.", "dataPath" );

      if( dataPath.LastChild is GroupDataItem )
        return groupHeaderConfiguration;

      return itemConfiguration;
    }
  }
}

/*
 * Computes where to scroll so that one target item's container ends up fully visible. It uses the
 * container's bottom-aligned scroll index when scrolling forward and its top-aligned one
 * otherwise.
 */
using Xceed.Wpf.Data;

namespace Xceed.Wpf.ListBox
{
  internal class BringContainerCompletelyIntoViewNavigationAction : PanelNavigationActionBase
  {
    internal BringContainerCompletelyIntoViewNavigationAction( DataPath targetDataPath, PanelBase panel, NavigationInfo navigationInfo )
      : base( panel, navigationInfo )
    {
      this.TargetDataPath = targetDataPath;
    }

    internal DataPath TargetDataPath
    {
      get;
      private set;
    }

    internal override double CalculateTargetScrollIndex()
    {
      ContainerDescription description = this.Panel.LayoutManager.ContainerDescriptions[ this.TargetDataPath ];
      // Returns -1 when the layout manager holds no container description for the target path.
      if( description == null )
        return -1;

      return ( this.NavigationInfo.IsForwardScrolling ) ? description.ScrollIndexAsBottomItem : description.ScrollIndexAsTopItem;
    }
  }
}

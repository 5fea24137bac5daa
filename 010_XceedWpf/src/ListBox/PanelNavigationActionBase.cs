/*
 * Base for navigation actions: each holds the panel and the navigation info and computes, in
 * CalculateTargetScrollIndex, the scroll index to move to.
 */
using System.Windows.Controls;

namespace Xceed.Wpf.ListBox
{
  internal abstract class PanelNavigationActionBase
  {
    internal PanelNavigationActionBase( PanelBase panel, NavigationInfo navigationInfo )
    {
      this.Panel = panel;
      this.NavigationInfo = navigationInfo;
    }

    protected PanelBase Panel
    {
      get;
      set;
    }

    internal NavigationInfo NavigationInfo
    {
      get;
      set;
    }

    internal abstract double CalculateTargetScrollIndex();
  }
}

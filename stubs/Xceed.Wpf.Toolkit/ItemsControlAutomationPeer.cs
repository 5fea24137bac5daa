// Stand-in for Xceed.Wpf.Toolkit (commercial WPF control library): the automation peer of its item lists.
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.Core.UIAutomation
{
  /// <summary>
  /// Automation peer of a toolkit items control: a list whose children are its items' containers.
  /// </summary>
  public class ItemsControlAutomationPeer : FrameworkElementAutomationPeer
  {
    public ItemsControlAutomationPeer( ItemsControl owner )
      : base( owner )
    {
    }

    protected override AutomationControlType GetAutomationControlTypeCore()
    {
      return AutomationControlType.List;
    }

    protected override string GetClassNameCore()
    {
      return this.Owner.GetType().Name;
    }
  }
}

// Stand-in for Xceed.Wpf.Toolkit (commercial WPF control library): the automation peer its controls share.
using System.Windows;
using System.Windows.Automation.Peers;

namespace Xceed.Wpf.Toolkit.Core.UIAutomation
{
  /// <summary>
  /// Automation peer of a toolkit control: the plain WPF peer of its element, named after the
  /// element's class.
  /// </summary>
  public class GenericAutomationPeer : FrameworkElementAutomationPeer
  {
    public GenericAutomationPeer( FrameworkElement owner )
      : base( owner )
    {
    }

    protected override string GetClassNameCore()
    {
      return this.Owner.GetType().Name;
    }
  }
}

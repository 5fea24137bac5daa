/*
 * The selectable item container. Its DataContext and Content are the data of the DataPath's last
 * item, and it creates its own automation peer.
 */
using System.Windows;
using System.Windows.Input;
using Xceed.Wpf.Data;
using Xceed.Wpf.ListBox.UIAutomation;

namespace Xceed.Wpf.ListBox
{
  public class ListBoxItem : ListBoxContainer
  {
    public ListBoxItem()
    {
      this.DefaultStyleKey = typeof( ListBoxItem );
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // Sets Local tab navigation only when no local value exists, so a value set on the element
      // is kept. A style setter for the same property is overridden, because a local value takes
      // precedence over a style.
      if( ReadLocalValue( KeyboardNavigation.TabNavigationProperty ) == DependencyProperty.UnsetValue )
        SetValue( KeyboardNavigation.TabNavigationProperty, KeyboardNavigationMode.Local );
    }

    protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
    {
      return new ListBoxItemAutomationPeer( this );
    }

    internal override void SetDataContextFromDataPath( DataPath dataPath )
    {
      // Unlike the group header, there is no load check here; the last item's Data is used as is.
      this.DataContext = dataPath.LastChild.Data;
      this.Content = this.DataContext;
    }
  }
}

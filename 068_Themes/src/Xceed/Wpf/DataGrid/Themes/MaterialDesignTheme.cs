/*
 * Material Design theme for the DataGrid, which its TargetView attributes mark as applying to
 * TableView and TableflowView.
 */
using Xceed.Wpf.DataGrid.Markup;
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid.Themes
{
  [TargetView( typeof( TableView ) )]
  [TargetView( typeof( TableflowView ) )]
  public class MaterialDesignTheme : Views.Theme
  {
    public MaterialDesignTheme()
    {
    }
  }
}

/*
 * Theme type that applies to the TableflowView and TableView views.
 */
using Xceed.Wpf.DataGrid.Views;

namespace Xceed.Wpf.DataGrid.Themes
{
  [TargetView( typeof( TableflowView ) )]
  [TargetView( typeof( TableView ) )]

  public class MaterialDesignTheme : Theme
  {
  }
}

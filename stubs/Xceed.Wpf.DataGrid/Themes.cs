// Stand-in for Xceed.Wpf.DataGrid (commercial WPF data grid): the theme and view types the grid themes build on.
using System;
using System.Reflection;
using System.Windows;

namespace Xceed.Wpf.DataGrid.Markup
{
  [AttributeUsage( AttributeTargets.Class, AllowMultiple = true )]
  public sealed class TargetViewAttribute : Attribute
  {
    public TargetViewAttribute( Type viewType )
    {
      this.ViewType = viewType;
    }

    public Type ViewType { get; private set; }
  }

  /// <summary>
  /// A theme dictionary whose resources are found relative to the base URI of the assembly that holds it.
  /// </summary>
  public abstract class SharedThemeResourceDictionary : ResourceDictionary
  {
    protected abstract Uri GetBaseUri();

    protected Uri CreateBaseUri( Assembly assembly )
    {
      return new Uri( "pack://application:,,,/" + assembly.GetName().Name + ";component/", UriKind.Absolute );
    }
  }
}

namespace Xceed.Wpf.DataGrid.Views
{
  public abstract class ViewBase : DependencyObject
  {
  }

  public class TableView : ViewBase
  {
  }

  public class TableflowView : TableView
  {
  }

  public abstract class Theme : DependencyObject
  {
  }
}

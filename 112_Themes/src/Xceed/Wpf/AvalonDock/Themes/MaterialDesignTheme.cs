/*
 * Gives the docking Theme a relative pack URI to the MaterialDesign Generic.xaml, in the assembly
 * whose name carries the .NET5 suffix.
 */
namespace Xceed.Wpf.AvalonDock.Themes
{
  public class MaterialDesignTheme : Theme
  {
    public override System.Uri GetResourceUri()
    {
      string assemblyName = "Xceed.Wpf.AvalonDock.Themes.MaterialDesign";

      assemblyName += ".NET5";
      return new System.Uri( "/" + assemblyName + ";component/Themes/Generic.xaml", System.UriKind.Relative );
    }
  }
}

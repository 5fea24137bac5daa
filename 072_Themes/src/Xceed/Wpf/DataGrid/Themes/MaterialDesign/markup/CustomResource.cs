/*
 * Markup extension that returns a new MaterialDesignResourceDictionary whose Source names a XAML
 * file inside the MaterialDesign .NET5 themes assembly.
 */
using System;
using System.Windows.Markup;

namespace Xceed.Wpf.DataGrid.Themes.MaterialDesign.markup
{
  public class CustomResource : MarkupExtension
  {
    public string Source { get; set; }

    public override object ProvideValue( IServiceProvider serviceProvider )
    {

      string uri_string = "pack://application:,,,/Xceed.Wpf.Themes.MaterialDesign";
      uri_string += ".NET5";

      if( !string.IsNullOrEmpty( Source ) )
      {
        // The constructor already assigns the DataGrid style Source. This initializer runs
        // afterwards and replaces it with the requested path.
        MaterialDesignResourceDictionary resource = new MaterialDesignResourceDictionary()
        {
          Source = new Uri( uri_string + ";component/" + Source ),
        };

        return resource;
      }
      // Thrown when Source is null or empty.
      throw new InvalidOperationException( "Inputs cannot be blank" );
    }
  }
}

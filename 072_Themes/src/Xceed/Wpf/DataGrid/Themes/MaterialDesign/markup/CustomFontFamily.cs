/*
 * Markup extension that builds a FontFamily from a folder and a family name inside the
 * MaterialDesign .NET5 themes assembly, addressed through a pack URI.
 */
using System;
using System.Windows.Markup;
using System.Windows.Media;

namespace Xceed.Wpf.DataGrid.Themes.MaterialDesign.markup
{
  public class CustomFontFamily : MarkupExtension
  {
    public string Source { get; set; }
    public string Name { get; set; }

    public override object ProvideValue( IServiceProvider serviceProvider )
    {

      string uri_string = "pack://application:,,,/Xceed.Wpf.Themes.MaterialDesign";
      uri_string += ".NET5";

      if( ( !string.IsNullOrEmpty( this.Source ) ) && ( !string.IsNullOrEmpty( this.Name ) ) )
      {
        // With Source "Fonts" and Name "F", the base URI ends ";component/Fonts/" and the family
        // is "./#F". The trailing slash makes the relative font reference resolve inside that
        // folder.
        FontFamily font = new FontFamily(new Uri( uri_string +";component/" + Source + "/"), $"./#" + Name);
        return font;
      }

      // Reached when either property is null or empty.
      throw new InvalidOperationException( "Inputs cannot be blank" );
    }
  }
}

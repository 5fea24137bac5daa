/*
 * Two XAML markup extensions that turn a relative Source path into a resource in the
 * Xceed.Wpf.Themes.MaterialDesign assembly. One returns a MaterialDesignResourceDictionary loaded
 * from that path, and the other returns a FontFamily from a font folder there. Both build the URI
 * as the pack prefix plus ";component/" plus Source. Both throw InvalidOperationException when a
 * required input is null or empty.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using Xceed.Wpf.Themes;
using Xceed.Wpf.Themes.MaterialDesign;
using Xceed.Wpf.Toolkit;

namespace Xceed.Wpf.DataGrid.Themes.MaterialDesign.markup
{
  public class CustomResource : MarkupExtension
  {
    public string Source { get; set; }

    public override object ProvideValue( IServiceProvider serviceProvider )
    {
      string Assembly = "pack://application:,,,/Xceed.Wpf.Themes.MaterialDesign";
      if( !string.IsNullOrEmpty( Source ) )
      {
        return new MaterialDesignResourceDictionary()
        {
          Source = new Uri( Assembly + ";component/" + Source ),
        };
      }
      throw new InvalidOperationException( "Inputs cannot be blank" );
    }
  }

  public class CustomFontFamily : MarkupExtension
  {
    public string Source { get; set; }
    public string Name { get; set; }

    public override object ProvideValue( IServiceProvider serviceProvider )
    {
      string Assembly = "pack://application:,,,/Xceed.Wpf.Themes.MaterialDesign";
      if( !string.IsNullOrEmpty( Source ) && !string.IsNullOrEmpty( Name ) )
      {
        // For example, Source "Fonts" with Name "Roboto" gives a base URI ending in
        // ";component/Fonts/" and the family string "./#Roboto". The trailing slash makes "./"
        // resolve inside that folder.
        return new System.Windows.Media.FontFamily( new Uri( Assembly + ";component/" + Source + "/" ), "./#" + Name );
      }
      throw new InvalidOperationException( "Inputs cannot be blank" );
    }
  }
}

// Stand-in for Xceed.Utils (Xceed's shared utility library): the helpers that hide the differences
// between WPF and other XAML platforms.
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Xceed.Wpf.Compatibility
{
  public static class StringHelper
  {
    public static bool IsNullOrWhiteSpace( string value )
    {
      return string.IsNullOrWhiteSpace( value );
    }
  }

  public static class CompatibilityUtils
  {
    /// <summary>
    /// True while the code runs inside a XAML designer.
    /// </summary>
    public static bool IsInDesignTool
    {
      get
      {
        return Xceed.Utils.Compatibility.DesignerProperties.GetIsInDesignMode();
      }
    }

    /// <summary>
    /// A bitmap of the element as it is drawn now, at 96 dpi; null for an element with no size.
    /// </summary>
    public static ImageSource CreateImageFrom( FrameworkElement element )
    {
      if( element == null )
        return null;

      int width = ( int )System.Math.Ceiling( element.ActualWidth );
      int height = ( int )System.Math.Ceiling( element.ActualHeight );
      if( ( width <= 0 ) || ( height <= 0 ) )
        return null;

      var bitmap = new RenderTargetBitmap( width, height, 96d, 96d, PixelFormats.Pbgra32 );
      var visual = new DrawingVisual();

      using( DrawingContext context = visual.RenderOpen() )
      {
        context.DrawRectangle( new VisualBrush( element ), null, new Rect( 0d, 0d, element.ActualWidth, element.ActualHeight ) );
      }

      bitmap.Render( visual );
      bitmap.Freeze();

      return bitmap;
    }
  }
}

namespace Xceed.Utils.Compatibility
{
  public static class DesignerProperties
  {
    /// <summary>
    /// True while the code runs inside a XAML designer (the designer changes the default of WPF's
    /// IsInDesignMode property).
    /// </summary>
    public static bool GetIsInDesignMode()
    {
      return ( bool )System.ComponentModel.DesignerProperties.IsInDesignModeProperty
        .GetMetadata( typeof( DependencyObject ) ).DefaultValue;
    }
  }
}

// Stand-in for Xceed.Wpf.Themes.Metro (commercial WPF theme library): a plain Metro theme dictionary that merges
// the style dictionaries its subclass names (implicit or explicit ones, by StyleUsageMode).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Xceed.Wpf.Themes.Metro
{
  public enum ColorModeEnum
  {
    Light,
    Dark
  }

  public abstract class MetroThemeResourceDictionaryBase : ThemeResourceDictionary
  {
    protected MetroThemeResourceDictionaryBase()
      : this( ColorModeEnum.Light )
    {
    }

    protected MetroThemeResourceDictionaryBase( ColorModeEnum colorMode )
      : this( null, colorMode )
    {
    }

    protected MetroThemeResourceDictionaryBase( Brush accentBrush, ColorModeEnum colorMode )
    {
      this.AccentBrush = accentBrush;
      this.ColorMode = colorMode;
      this.UpdateResources();
    }

    public Brush AccentBrush { get; private set; }

    public ColorModeEnum ColorMode { get; private set; }

    protected abstract List<Type> GetInitialImplicitTypes();

    protected abstract List<Type> GetInitialExplicitTypes();

    protected virtual void AddMiscStyles()
    {
    }

    protected override void UpdateResources()
    {
      this.MergedDictionaries.Clear();
      this.Clear();

      List<Type> types = ( this.StyleUsageMode == StyleUsageMode.Implicit ) ? this.GetInitialImplicitTypes() : this.GetInitialExplicitTypes();
      foreach( Type type in types )
      {
        this.MergedDictionaries.Add( ( ResourceDictionary )Activator.CreateInstance( type, this.ColorMode ) );
      }

      if( this.AccentBrush != null )
        this[ "AccentBrush" ] = this.AccentBrush;

      this.AddMiscStyles();
    }
  }

  /// <summary>
  /// A style dictionary loaded from its own markup (Initialize) that also merges the dictionaries listed.
  /// </summary>
  public abstract class MetroStylesBase : ResourceDictionary
  {
    protected MetroStylesBase()
      : this( new List<Type>() )
    {
    }

    protected MetroStylesBase( List<Type> mergedDataList )
    {
      foreach( Type type in mergedDataList )
      {
        this.MergedDictionaries.Add( ( ResourceDictionary )Activator.CreateInstance( type ) );
      }

      this.Initialize();
    }

    public abstract void Initialize();
  }

  /// <summary>
  /// The shared control styles; none in this stand-in.
  /// </summary>
  public class AllControlsResourceDictionary : ResourceDictionary
  {
  }

  public class CalendarConfig : DependencyObject
  {
    public static readonly DependencyProperty ConfigObjectProperty =
      DependencyProperty.RegisterAttached( "ConfigObject", typeof( CalendarConfig ), typeof( CalendarConfig ), new PropertyMetadata( null ) );
  }

  public class CalendarDayButtonConfig : DependencyObject
  {
    public static readonly DependencyProperty ConfigObjectProperty =
      DependencyProperty.RegisterAttached( "ConfigObject", typeof( CalendarDayButtonConfig ), typeof( CalendarDayButtonConfig ), new PropertyMetadata( null ) );
  }

  public static class Licenser
  {
    private static string s_licenseKey = string.Empty;

    public static string LicenseKey
    {
      get
      {
        return s_licenseKey;
      }
      set
      {
        if( value == null )
          throw new ArgumentNullException( "LicenseKey" );

        s_licenseKey = value;
      }
    }
  }
}

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Themes.Metro;

namespace Xceed.Wpf.Toolkit.Themes.Metro
{
  partial class AllControlsResourceDictionary : MetroStylesBase
  {
    /// <summary>
    /// Light theme merge order: this assembly's light brushes first, then the shared Metro control
    /// styles, so the base constructor receives them in this order.
    /// </summary>
    internal static readonly List<Type> LightMergedDataList = new List<Type>()
    {
      typeof( Xceed.Wpf.Toolkit.Themes.Metro.Light.Brushes ),
      typeof( Xceed.Wpf.Themes.Metro.AllControlsResourceDictionary )
    };

    internal static readonly List<Type> DarkMergedDataList = new List<Type>()
    {
      typeof( Xceed.Wpf.Toolkit.Themes.Metro.Dark.Brushes ),
      typeof( Xceed.Wpf.Themes.Metro.AllControlsResourceDictionary )
    };

    /// <summary>
    /// The parameterless constructor always uses the light merge list.
    /// </summary>
    public AllControlsResourceDictionary() : base( LightMergedDataList )
    {
    }

    /// <summary>
    /// Any colour mode other than Light, not just Dark, selects the dark merge list.
    /// </summary>
    public AllControlsResourceDictionary( ColorModeEnum colorMode ) : base( ( colorMode == ColorModeEnum.Light ) ? LightMergedDataList : DarkMergedDataList )
    {
    }

    public override void Initialize()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Shared Loaded handler for both Calendar and CalendarDayButton; each sender matches at most
    /// one of the two casts below.
    /// </summary>
    public void OnCalendarLoaded( object sender, RoutedEventArgs e )
    {
      var calendar = sender as Calendar;

      // A config object that is already set is never replaced, so only unset controls get a
      // default.
      if( calendar != null
          && calendar.GetValue( CalendarConfig.ConfigObjectProperty ) == null )
      {
        // When a Calendar control is loaded,
        // if a configured object (instance of CalendarConfig class) was not set for it,
        // a default object of this class is set.
        calendar.SetValue( CalendarConfig.ConfigObjectProperty, new CalendarConfig() );
      }

      var calendarDayButton = sender as CalendarDayButton;

      if( calendarDayButton != null
          && calendarDayButton.GetValue( CalendarDayButtonConfig.ConfigObjectProperty ) == null )
      {
        // When a CalendarDayButton control is loaded,
        // if a configured object (instance of CalendarDayButtonConfig class) was not set for it,
        // a default object of this class is set.
        calendarDayButton.SetValue( CalendarDayButtonConfig.ConfigObjectProperty, new CalendarDayButtonConfig() );
      }
    }
  }
}

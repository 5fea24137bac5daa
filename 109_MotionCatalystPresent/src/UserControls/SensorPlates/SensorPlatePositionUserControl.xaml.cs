/*
 * Code-behind for a XAML user control that exposes four styling dependency properties: foreground
 * brushes and font sizes for the title and for the content.
 */
using System.Windows;
using System.Windows.Media;

namespace MotionCatalyst.Present.UserControls.SensorPlates;

/// <summary>
/// Interaction logic for SensorPlatePositionUserControl.xaml
/// </summary>
public sealed partial class SensorPlatePositionUserControl
{
    /// <summary>
    /// Both foreground properties default to the shared Brushes.White instance, which is a
    /// SolidColorBrush and so matches the property type.
    /// </summary>
    public static readonly DependencyProperty TitleForegroundProperty
        = MelraLin.WpfFramework.Helpers.For<SensorPlatePositionUserControl>.Register(v => v.TitleForeground, Brushes.White);
    /// <summary>
    /// The title font size defaults to 16.333, larger than the content default of 13.333 registered
    /// below.
    /// </summary>
    public static readonly DependencyProperty TitleFontSizeProperty
        = MelraLin.WpfFramework.Helpers.For<SensorPlatePositionUserControl>.Register(v => v.TitleFontSize, 16.333);
    public static readonly DependencyProperty ContentForegroundProperty
        = MelraLin.WpfFramework.Helpers.For<SensorPlatePositionUserControl>.Register(v => v.ContentForeground, Brushes.White);
    public static readonly DependencyProperty ContentFontSizeProperty
        = MelraLin.WpfFramework.Helpers.For<SensorPlatePositionUserControl>.Register(v => v.ContentFontSize, 13.333);
    
    public SensorPlatePositionUserControl()
    {
        InitializeComponent();
    }

    public System.Windows.Media.SolidColorBrush TitleForeground
    {
        get => (System.Windows.Media.SolidColorBrush)GetValue(TitleForegroundProperty);
        set => SetValue(TitleForegroundProperty, value);
    }

    public double TitleFontSize
    {
        get => (double)GetValue(TitleFontSizeProperty);
        set => SetValue(TitleFontSizeProperty, value);
    }
    
    public System.Windows.Media.SolidColorBrush ContentForeground
    {
        get => (System.Windows.Media.SolidColorBrush)GetValue(ContentForegroundProperty);
        set => SetValue(ContentForegroundProperty, value);
    }

    /// <summary>
    /// The content font size defaults to 13.333 unless a caller sets it.
    /// </summary>
    public double ContentFontSize
    {
        get => (double)GetValue(ContentFontSizeProperty);
        set => SetValue(ContentFontSizeProperty, value);
    }
}

/*
 * Help view for the pressure display that exposes its font size and text color as dependency
 * properties, so styles, bindings and parent XAML can set them. Beyond loading its markup, the
 * class only declares these two properties, and each has a default used until something sets a
 * value. The CLR wrappers only forward to GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MelraLin.WpfFramework.Helpers;
using JetBrains.Annotations;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressure;

/// <summary>
///     Interaction logic for PressureControlHelp.xaml
/// </summary>
[PublicAPI]
public sealed partial class PressureControlHelp : UserControl
{
	#region Constructor

	public PressureControlHelp()
    {
        this.InitializeComponent();
    }

    #endregion

    #region Dependency Properties

    /// <summary>
    /// Keep the wrapper free of extra logic, because WPF bindings and styles call SetValue on the
    /// dependency property directly and skip this setter.
    /// </summary>
    public double CustomFontSize
    {
        get => (double)GetValue(CustomFontSizeProperty);
        set => this.SetValue(CustomFontSizeProperty, value);
    }

    /// <summary>
    /// Each instance reads this default until a local value, style or binding replaces it.
    /// </summary>
    public static readonly DependencyProperty CustomFontSizeProperty = For<PressureControlHelp>
                                                                      .Register(x => x.CustomFontSize,
                                                                                defaultValue: 14.667);

    public Brush TextColor
    {
        get => (Brush)GetValue(TextColorProperty);
        set => this.SetValue(TextColorProperty, value);
    }

    /// <summary>
    /// The default brush is one object held in the property metadata, so every instance that never
    /// sets TextColor shares that same brush.
    /// </summary>
    public static readonly DependencyProperty TextColorProperty = For<PressureControlHelp>
                                                                 .Register<Brush>(x => x.TextColor,
                                                                           defaultValue: new SolidColorBrush(
                                                                                             Color.FromArgb(
                                                                                              255,
                                                                                              210,
                                                                                              210,
                                                                                              210)));

    #endregion
}

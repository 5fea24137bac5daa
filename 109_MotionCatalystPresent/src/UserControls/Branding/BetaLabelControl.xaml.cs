/*
 * Beta badge whose font size, padding and corner radius are dependency properties, so XAML can
 * style and bind them. Each is registered through the framework helper with a default: 14 for the
 * font size, 10 left and right with 2 top and bottom for the padding, and 4 for every corner. The
 * CLR wrappers only read and write the stored values.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Branding;

/// <summary>
/// Interaction logic for BetaLabelControl.xaml
/// </summary>
public sealed partial class BetaLabelControl : UserControl
{
    public static readonly DependencyProperty BetaFontSizeProperty =
        MelraLin.WpfFramework.Helpers.For<BetaLabelControl>.Register(v => v.BetaFontSize, 14d);

    public static readonly DependencyProperty BetaPaddingProperty =
        MelraLin.WpfFramework.Helpers.For<BetaLabelControl>.Register(v => v.BetaPadding, new Thickness(10,2,10,2));
    
    public static readonly DependencyProperty BetaCornerRadiusProperty =
        MelraLin.WpfFramework.Helpers.For<BetaLabelControl>.Register(v => v.BetaCornerRadius, new CornerRadius(4));
    
    public double BetaFontSize
    {
        get => (double)GetValue(BetaFontSizeProperty);
        set => SetValue(BetaFontSizeProperty, value);
    }
    
    public Thickness BetaPadding
    {
        get => (Thickness)GetValue(BetaPaddingProperty);
        set => SetValue(BetaPaddingProperty, value);
    }
    
    public CornerRadius BetaCornerRadius
    {
        get => (CornerRadius)GetValue(BetaCornerRadiusProperty);
        set => SetValue(BetaCornerRadiusProperty, value);
    }
    public BetaLabelControl()
    {
        InitializeComponent();
    }
}

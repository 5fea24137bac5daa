using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace MotionCatalyst.Present.UserControls.DataSharing;

/// <summary>
///     Interaction logic for DataSharingConsentControl.xaml
/// </summary>
public sealed partial class DataSharingConsentControl
{
    /// <summary>
    ///     This indicates whether to show hyperlinks, which should only be done after the screen is initialized, else it'll
    ///     crash.
    /// </summary>
    public static readonly DependencyProperty ShowHyperlinksProperty =
        DependencyProperty.Register("ShowHyperlinks", typeof(bool), typeof(DataSharingConsentControl),
            new PropertyMetadata(true));

    /// <summary>
    ///     This indicates whether to show hyperlinks, which should only be done after the screen is initialized, else it'll
    ///     crash.
    /// </summary>
    public bool ShowHyperlinks
    {
        // Unboxing to bool can't meet null, because the property is registered as bool with a
        // default of true; links show unless this is turned off.
        get => (bool) GetValue(ShowHyperlinksProperty);
        // Go through SetValue so bindings, styles and XAML see the change.
        set => SetValue(ShowHyperlinksProperty, value);
    }

    /// <summary>
    ///     Constructor
    /// </summary>
    public DataSharingConsentControl() => InitializeComponent();

    /// <summary>
    ///     Hyperlink callback to launch a browser
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e) =>
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri)
        {
            UseShellExecute = true
        });
}

namespace MotionCatalyst.Present.UserControls.Menu;

/// <summary>
///     Interaction logic for StartupViewControl.xaml
/// </summary>
public sealed partial class StartupViewControl
{
    /// <summary>
    ///     Constructor
    /// </summary>
    public StartupViewControl() => InitializeComponent();
}

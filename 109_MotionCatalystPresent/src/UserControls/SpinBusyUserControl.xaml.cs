/*
 * Plays a spin animation while IsBusy is true and a stop animation when it turns false. Both
 * storyboards come from the control's XAML resources, and the IsBusy change callback decides which
 * one runs.
 */
using System.Windows.Controls;
using MelraLin.WpfFramework.Automation;
using MelraLin.WpfFramework.Helpers;

namespace MotionCatalyst.Present.UserControls;

/// <summary>
/// Interaction logic for SpinBusyUserControl.xaml
/// </summary>
public sealed partial class SpinBusyUserControl : UserControl
{
    public static readonly System.Windows.DependencyProperty IsBusyProperty =
        For<SpinBusyUserControl>.Register<bool>(v => v.IsBusy, false,
            (d, e) => d.OnIsBusyChanged(e));

    private readonly System.Windows.Media.Animation.Storyboard _stopSpin;
    private readonly System.Windows.Media.Animation.Storyboard _startSpin;
    /// <summary>
    /// Keeps the stop animation from playing when IsBusy turns false without the spin ever having
    /// started, for example when false is set at startup.
    /// </summary>
    private bool _isStarted;

    public SpinBusyUserControl()
    {
        InitializeComponent();
        // The resources are read after InitializeComponent, because that call loads them from the
        // XAML.
        _stopSpin = (System.Windows.Media.Animation.Storyboard)Resources["StopSpin"];
        _startSpin = (System.Windows.Media.Animation.Storyboard)Resources["StartSpin"];
    }

    protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer() =>
        new UserControlDisableAutomationPeer(this);

    public bool IsBusy
    {
        get => (bool)GetValue(IsBusyProperty);
        set => SetValue(IsBusyProperty, value);
    }

    private void OnIsBusyChanged(DependencyPropertyChangedEventArgs<bool> e)
    {
        if (e.NewValue)
        {
            _startSpin.Begin();
            _isStarted = true;
        }
        else if (_isStarted)
        {
            // The running spin is stopped before the stop storyboard begins, so the two animations
            // do not run at once.
            _startSpin.Stop();
            BeginStoryboard(_stopSpin);
            _isStarted = false;
        }
    }
}

/*
 * Code-behind for the pressure-data view. It loads its XAML and disables UI automation through a
 * custom peer. Left mouse presses and touch presses both go to one gradient-switching method.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelraLin.WpfFramework.Automation;
using JetBrains.Annotations;
using MotionCatalyst.Present.Effects;

namespace MotionCatalyst.Present.UserControls.DataBoxes.CenterOfPressure.PressureData;

/// <summary>
/// Interaction logic for PressureControl.xaml
/// </summary>
[PublicAPI]
public sealed partial class PressureControl : UserControl
{
    #region Fields

    /// <summary>
    /// This field is static, so every PressureControl shares a single PressureDataShader instance.
    /// </summary>
    private static readonly PressureDataShader _shader = new PressureDataShader();

    #endregion

    #region Constructor

    /// <summary>
    /// Standard WPF constructor to initialize component.
    /// </summary>
    public PressureControl()
    {
        InitializeComponent();
    }

    #endregion

    #region Overrides

    /// <inheritdoc />
    protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
    {
        // Disable the automation peer for this userControl.
        var peer = new UserControlDisableAutomationPeer(this);
        return peer;
    }

    /// <summary>
    /// The mouse and touch handlers both call SwitchColorGradient, so both kinds of input take the
    /// same path.
    /// </summary>
    private void HandleLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        SwitchColorGradient();
    }

    private void HandleTouchDown(object sender, TouchEventArgs e)
    {
        SwitchColorGradient();
    }

    private void SwitchColorGradient()
    {
    }

    #endregion
}

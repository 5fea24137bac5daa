/*
 * A window that reports the user's deactivation choice through a public flag.
 */
using System.Windows;
using System.Windows.Controls;

using MelraLin.WpfFramework.Controls;

namespace MotionCatalyst.Present.Dialogs;

/// <summary>
/// Interaction logic for ForcePlateResetDialog.xaml
/// </summary>
public sealed partial class ForcePlateResetDialog : CustomWindow
{
    public ForcePlateResetDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Stays false unless the handler runs, so closing any other way reads as false.
    /// </summary>
    public bool Deactivate { get; set; }

    private void DeactivateForcePlate(object sender, RoutedEventArgs e)
    {
        // Set before Close so the caller can read it once the window has shut.
        Deactivate = true;

        Close();
    }
}

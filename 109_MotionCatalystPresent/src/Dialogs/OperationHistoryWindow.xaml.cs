/*
 * Operation history window built from its markup; the close button's click handler is its only
 * code-side behaviour.
 */
using System.Windows;
using MelraLin.WpfFramework.Controls;

namespace MotionCatalyst.Present.Dialogs;
public sealed partial class OperationHistoryWindow : CustomWindow
{
    public OperationHistoryWindow()
    {
        InitializeComponent();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}

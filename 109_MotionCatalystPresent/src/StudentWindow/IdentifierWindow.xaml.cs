/*
 * Shows a numeric identifier in a centered window with no taskbar entry. In the constructor it
 * starts the FadeOut storyboard resource and closes itself when the storyboard completes.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace MotionCatalyst.Present.StudentWindow;

public sealed partial class IdentifierWindow
{
    public int Id
    {
        set
        {
            IdLabel.Content = value.ToString();
        }
    }

    public IdentifierWindow()
    {
        InitializeComponent();
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;

        // If no FadeOut storyboard resource is found, no animation starts and the window stays
        // open until something else closes it.
        if (FindResource("FadeOut") is Storyboard fadeOut)
        {
            fadeOut.Completed += FadeOutCompleted;
            fadeOut.Begin(this);
        }
    }

    private void FadeOutCompleted(object? sender, EventArgs e)
    {
        Close();
    }
}

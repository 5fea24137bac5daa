/*
 * Code-behind for the video capture settings view; it only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace MotionCatalyst.Present.UserControls.Settings;

public partial class VideoCaptureSettingsControl : UserControl
{
    public VideoCaptureSettingsControl()
    {
        InitializeComponent();
    }
}

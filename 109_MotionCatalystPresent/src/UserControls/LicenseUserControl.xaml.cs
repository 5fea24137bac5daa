/*
 * Code-behind for the license control whose constructor only loads its XAML-defined content
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Autofac;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces;
using TelnoRen.Utilities.Threads;
using TelnoRen.ViewModel.Interfaces;
using System.Windows.Threading;

namespace MotionCatalyst.Present.UserControls;

public sealed partial class LicenseUserControl : UserControl
{
    public LicenseUserControl()
    {
        InitializeComponent();
    }
}

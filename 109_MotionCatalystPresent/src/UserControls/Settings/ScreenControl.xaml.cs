/*
 * Binds one IScreenSettingsVM through Bind and Unbind as the DataContext changes, and lets the
 * user identify displays. Clicking the identify button opens a topmost numbered IdentifierWindow
 * at the top-left corner of each monitor reported by MonitorModel; further clicks do nothing while
 * a stored identifier window is open.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MotionCatalyst.Present.StudentWindow;
using MelraLin.Win32.Windowing;
using MelraLin.WpfFramework;
using MelraLin.WpfFramework.Managers;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace MotionCatalyst.Present.UserControls.Settings;

/// <summary>
/// Interaction logic for ScreenControl.xaml
/// </summary>
public sealed partial class ScreenControl : UserControl, IBindUserControl<IScreenSettingsVM>
{
    /// <summary>
    /// Non-null while an identifier window opened by the last click is still open, which blocks a
    /// second set from being shown.
    /// </summary>
    IdentifierWindow _identifierWindow;
    /// <summary>
    /// Created once in the constructor and read only when identifying monitors.
    /// </summary>
    readonly MonitorModel _mm;

    public ScreenControl()
    {
        InitializeComponent();
        
        DataContextChanged += HandleDataContextChanged;

        var vm = DataContext as IScreenSettingsVM;
        if (vm is not null)
        {
            Bind(vm);
        }
        // The click handler is attached when the control loads.
        Loaded += ScreenSettings_Loaded;

        _mm = new MonitorModel();
    }

    IScreenSettingsVM _vm;
    public void Bind(IScreenSettingsVM vm)
    {
        if (_vm is not null)
        {
            throw new System.ArgumentException($"{nameof(_vm)} is not null");
        }

        _vm = vm;
    }

    public void Unbind(IScreenSettingsVM vm)
    {
        // As with the hardware control, only a different bound view model causes an exception;
        // otherwise _vm is cleared.
        if (_vm is not null && _vm != vm)
        {
            throw new System.ArgumentException($"{nameof(vm)} argument is not same as already bound vm");
        }

        _vm = null;
    }


    void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        var oldVm = e.OldValue as IScreenSettingsVM;
        if (oldVm is not null)
        {
            Unbind(oldVm);
        }

        var vm = e.NewValue as IScreenSettingsVM;
        if (vm is not null)
        {
            Bind(vm);
        }
    }


    void ScreenSettings_Loaded(object sender, RoutedEventArgs e)
    {
        IdentifyDisplayButton.Click += IdentifyDisplayButton_Click;
    }


    void IdentifyDisplayButton_Click(object sender, RoutedEventArgs e)
    {
        IdentifyMonitors();
    }


    void IdentifyMonitors()
    {
        if (_identifierWindow is null)
        {
            // The monitor items are copied to a list so each can be read by index.
            var monitors = _mm.Monitors.Items.ToList();
            for (var i = 0; i < monitors.Count; i++)
            {
                // Numbering starts at 1; with two monitors, windows showing 1 and 2 open at each
                // monitor's FullArea X and Y.
                _identifierWindow = new IdentifierWindow
                {
                    WindowStartupLocation = WindowStartupLocation.Manual,
                    Topmost = true,
                    Left = monitors[i].FullArea.X,
                    Top = monitors[i].FullArea.Y,
                    Id = i + 1
                };
                // Each window clears the field when it closes, so after any one of them closes the
                // next click opens a fresh set.
                _identifierWindow.Closed += IdentifierWindowClosed;
                _identifierWindow.Show();
            }
        }
    }

    void IdentifierWindowClosed(object sender, System.EventArgs e)
    {
        _identifierWindow = null;
    }
}

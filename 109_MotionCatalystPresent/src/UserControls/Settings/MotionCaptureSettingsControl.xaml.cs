/*
 * Shows a modal performance benchmark dialog whenever the motion capture settings view model
 * raises OpenPerformanceBenchmarkDialog, then disposes the dialog's view model once it closes. The
 * subscription follows DataContext changes, is refreshed when the control loads and is removed
 * when it unloads, so an unloaded control does not answer the event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MotionCatalyst.Present.Dialogs;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Interfaces.Dialogs;

namespace MotionCatalyst.Present.UserControls.Settings;

/// <summary>
/// User control for Motion Capture hardware settings.
/// </summary>
public sealed partial class MotionCaptureSettingsControl : UserControl
{
    public MotionCaptureSettingsControl()
    {
        InitializeComponent();
        DataContextChanged += OnDataContextChanged;
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Unsubscribe from old VM
        if (e.OldValue is IMotionCaptureSettingsViewVM oldVm)
        {
            oldVm.OpenPerformanceBenchmarkDialog -= OnOpenMocapBenchmarkDialog;
        }
        
        // Subscribe to new VM
        if (e.NewValue is IMotionCaptureSettingsViewVM newVm)
        {
            newVm.OpenPerformanceBenchmarkDialog += OnOpenMocapBenchmarkDialog;
        }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Ensure we're subscribed when control is loaded
        if (DataContext is IMotionCaptureSettingsViewVM vm)
        {
            // Removing before adding keeps the handler attached once when DataContextChanged has
            // already subscribed; removing an absent handler has no effect.
            vm.OpenPerformanceBenchmarkDialog -= OnOpenMocapBenchmarkDialog;
            vm.OpenPerformanceBenchmarkDialog += OnOpenMocapBenchmarkDialog;
        }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Unregister when unloaded
        if (DataContext is IMotionCaptureSettingsViewVM vm)
        {
            vm.OpenPerformanceBenchmarkDialog -= OnOpenMocapBenchmarkDialog;
        }
    }

    /// <summary>
    /// ShowDialog blocks until the dialog closes, so the dialog view model is disposed only after
    /// the user is done with it, and only when it implements IDisposable.
    /// </summary>
    private void OnOpenMocapBenchmarkDialog(object sender, IMocapPerformanceBenchmarkDialogVM dialogVm)
    {
        var dialog = new MocapPerformanceBenchmarkDialog(dialogVm)
        {
            Owner = Window.GetWindow(this)
        };

        dialog.ShowDialog();
        
        // Dispose the view model when dialog is closed
        if (dialogVm is IDisposable disposable)
        {
            disposable.Dispose();
        }
    }
}

/*
 * Holds the camera settings view model taken from DataContext and stops preview on every video
 * source when a hosting SettingsDialog starts closing. Bind throws if a view model is already
 * held, and Unbind throws if given a different one. DataContextChanged therefore unbinds the old
 * value before binding the new one.
 */
namespace MotionCatalyst.Present.UserControls.Settings;

using MelraLin.WpfFramework.Managers;
using MotionCatalyst.Present.Dialogs;
using TelnoRen.ViewModel.Interfaces.Settings;
using System;
using System.ComponentModel;
using System.Windows;

/// <summary>
/// Interaction logic for CameraControl.xaml
/// </summary>
public sealed partial class CameraControl : IBindUserControl<ICameraSettingsVM>
{
    private ICameraSettingsVM? _vm = null;

    public CameraControl()
    {
        this.InitializeComponent();
        this.DataContextChanged += this.HandleDataContextChanged;
        // Picks up a DataContext that is already set at construction; later assignments arrive
        // through HandleDataContextChanged.
        ICameraSettingsVM? vmToBind = this.DataContext as ICameraSettingsVM;
        if (vmToBind != null)
        {
            this.Bind(vmToBind);
        }
        this.Loaded += this.OnCameraSettingsLoaded;
    }

    /// <summary>
    /// Attaches to the parent settings dialog's Closing event when this control finishes loading .
    /// </summary>
    private void OnCameraSettingsLoaded(object sender, RoutedEventArgs e)
    {
        // Only a SettingsDialog host gets the Closing hook; under any other window, preview is not
        // stopped by this control.
        if (Window.GetWindow(this) is SettingsDialog settingsDialog)
        {
            settingsDialog.Closing += this.StopAllVideoPreview;
        }
    }

    /// <summary>
    /// Handles the settings dialog's Closing event by stopping video preview on every source.
    /// Iterates over the bound camera settings VM's video sources individually.
    /// </summary>
    private void StopAllVideoPreview(object? sender, CancelEventArgs e)
    {
        if (this._vm != null)
        {
            foreach (var videoSource in this._vm.VideoSources)
            {
                // Runs the stop command on each source with a null parameter and without checking
                // CanExecute.
                videoSource.StopPreviewCommand.Execute(null);
            }
        }
    }

    private void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        ICameraSettingsVM? oldVM = e.OldValue as ICameraSettingsVM;
        if (oldVM != null)
        {
            this.Unbind(oldVM);
        }

        ICameraSettingsVM? newVM = e.NewValue as ICameraSettingsVM;
        if (newVM != null)
        {
            this.Bind(newVM);
        }
    }

    public void Bind(ICameraSettingsVM newVM)
    {
        if (this._vm != null)
        {
            // A second Bind without an Unbind in between throws, so callers must clear the current
            // view model first.
            throw new ArgumentException($"{nameof(this._vm)} is not null");
        }

        this._vm = newVM;
    }

    public void Unbind(ICameraSettingsVM oldVM)
    {
        ICameraSettingsVM vmToBind = oldVM;
        // Passes when nothing is bound or when the same instance is given; in both cases the field
        // ends up null.
        if (this._vm != null && this._vm != vmToBind)
        {
            throw new ArgumentException("vm argument is not same as already bound vm");
        }

        this._vm = null;
    }
}

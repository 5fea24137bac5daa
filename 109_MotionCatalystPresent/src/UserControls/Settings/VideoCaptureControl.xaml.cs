/*
 * Shows the video encoder benchmark dialog when the bound view model's encoder settings raise
 * their open request, and opens hyperlinks through the process helper. The control keeps at most
 * one subscription to that request. It moves the subscription when the data context changes,
 * re-adds it on load and drops it on unload, so an unloaded control is not left subscribed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MotionCatalyst.Present.Dialogs;
using TelnoRen.ViewModel.Interfaces.Dialogs;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace MotionCatalyst.Present.UserControls.Settings
{
    public sealed partial class VideoCaptureControl : UserControl
    {
        public VideoCaptureControl()
        {
            InitializeComponent();

            base.DataContextChanged += OnDataContextChanged;
            base.Loaded += OnLoaded;
            base.Unloaded += OnUnloaded;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unhook from the old view-model and subscribe to the new one.
            if (e.OldValue is IVideoCaptureSettingsVM oldVm)
            {
                oldVm.VideoEncoderSettings.OpenEncoderBenchmarkDialog -= OnOpenEncoderBenchmarkDialog;
            }

            if (e.NewValue is IVideoCaptureSettingsVM newVm)
            {
                newVm.VideoEncoderSettings.OpenEncoderBenchmarkDialog += OnOpenEncoderBenchmarkDialog;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (base.DataContext is IVideoCaptureSettingsVM vm)
            {
                // Removing before adding keeps the subscription single when the data context was
                // set before loading, or when the control is loaded again.
                vm.VideoEncoderSettings.OpenEncoderBenchmarkDialog -= OnOpenEncoderBenchmarkDialog;
                vm.VideoEncoderSettings.OpenEncoderBenchmarkDialog += OnOpenEncoderBenchmarkDialog;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (base.DataContext is IVideoCaptureSettingsVM vm)
            {
                vm.VideoEncoderSettings.OpenEncoderBenchmarkDialog -= OnOpenEncoderBenchmarkDialog;
            }
        }

        private void OnOpenEncoderBenchmarkDialog(object sender, IVideoEncoderBenchmarkDialogVM dialogVm)
        {
            var window = new VideoEncoderBenchmarkDialog(dialogVm)
            {
                Owner = Window.GetWindow(this)
            };
            // ShowDialog blocks until the dialog closes, so the view model is disposed only after
            // the user is done with it.
            window.ShowDialog();
            if (dialogVm is IDisposable disposable)
                disposable.Dispose();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the link's absolute URI through the process helper instead of letting the
            // hyperlink navigate.
            TelnoRen.Utilities.Processes.ProcessExtensions.Start(e.Uri.AbsoluteUri, "");

            // mark event handled in all situations
            e.Handled = true;
        }
    }
}

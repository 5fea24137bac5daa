/*
 * Design-time screen settings view model. The constructor creates child design view models for the
 * audio trigger, audio screen capture and feedback screen, and this object owns and later disposes
 * them. It also sets fixed monitor, DPI and scaling values. Commands stay null and UseFullscreen
 * is never raised, so the view shows static data only.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces;
using MelraLin.WPF.VM;

namespace TelnoRen.ViewModel.Design
{
    public class ScreenSettingsDesignVM : ViewModelBase, IScreenSettingsVM
    {
        public ScreenSettingsDesignVM()
        {
            AudioTriggerDeviceSettings = new AudioTriggerDeviceSettingsDesignVM();
            AudioScreenCaptureDevices = new AudioScreenCaptureDevicesDesignVM();
            FullScreenEnabled = true;
            Monitors = 3;
            PrimaryMonitor = 0;
            FeedbackScreenVM = new FeedbackScreenDesignVM();
            RefreshCommand = null;
            IdentifyDisplaysCommand = null;
            // Nothing else references the wrapped ObservableCollection, so the four sample
            // entries, numbered 1 to 4, never change.
            MonitorsList = new ReadOnlyObservableCollection<IFeedbackScreenListItemVM>(
                                new ObservableCollection<IFeedbackScreenListItemVM>
                                {
                                    new FeedbackScreenListItemDesignVM(1),
                                    new FeedbackScreenListItemDesignVM(2),
                                    new FeedbackScreenListItemDesignVM(3),
                                    new FeedbackScreenListItemDesignVM(4)
                                }
                            );
            // Only the custom DPI option is selected, and the other three flags keep their default
            // of false. WindowUserScaling of 1.16 supplies the custom value.
            IsCustomDpiSelected = true;
            WindowUserScaling = 1.16;
        }

        public void Refresh()
        {
        }

        public IAudioTriggerDeviceSettingsVM AudioTriggerDeviceSettings { get; }
        public IAudioScreenCaptureDevicesVM AudioScreenCaptureDevices { get; }
        public ICommand IdentifyDisplaysCommand { get; }
        public bool FullScreenEnabled { get; set; }
        public event Action<bool> UseFullscreen;
        public int PrimaryMonitor { get; }
        public int Monitors { get; }
        public IFeedbackScreenVM FeedbackScreenVM { get; }
        public ReadOnlyObservableCollection<IFeedbackScreenListItemVM> MonitorsList { get; }
        public ICommand RefreshCommand { get; }

        public bool IsSmallDpiSelected { get; set; }
        public bool IsNormalDpiSelected { get; set; }
        public bool IsLargeDpiSelected { get; set; }
        public bool IsCustomDpiSelected { get; set; }

        public ICommand ShowTestDialogCommand { get; set; }
        public double WindowUserScaling { get; set; }

        /// <summary>
        /// Disposes the three child view models created in the constructor. Refresh does nothing,
        /// so there is no other state to release.
        /// </summary>
        public void Dispose()
        {
            AudioScreenCaptureDevices.Dispose();
            AudioTriggerDeviceSettings.Dispose();
            FeedbackScreenVM.Dispose();
        }
    }
}

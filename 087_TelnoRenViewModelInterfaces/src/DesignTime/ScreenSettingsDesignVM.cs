/*
 * Describes a fixed screen setup for a settings view: three monitors, the student screen on
 * monitor 2, the primary monitor as 0, and both full screen and the student-screen checkbox
 * enabled. It also holds sample audio trigger and audio capture child models. These properties are
 * plain auto-properties, so their setters raise no notification even though the class derives from
 * ViewModelBase. IdentifyMonitors and SetFullScreen do nothing, and neither event is raised.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using TelnoRen.Common;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{

    public class ScreenSettingsDesignVM : ViewModelBase, IScreenSettingsVM
    {
        public ScreenSettingsDesignVM()
        {
            AudioTriggerDeviceSettings = new AudioTriggerDeviceSettingsDesignVM();
            // This yields the three-device sample list with its second device preselected and both
            // of its flags on.
            AudioScreenCaptureDevices = new AudioScreenCaptureDevicesDesignVM();

            EnableStudentScreenCheckBox = true;
            FullScreenEnabled = true;
            Monitors = 3;
            StudentScreenMonitor = 2;
            PrimaryMonitor = 0;
            // Not computed from Monitors. Each value is set on its own, so here three monitors sit
            // next to false.
            IsMoreThanOneMonitor = false;
        }

        #region IScreenSettingsVM Members

        public bool IsMoreThanOneMonitor
        {
            get;
            set;
        }

        public IAudioTriggerDeviceSettingsVM AudioTriggerDeviceSettings
        {
            get;
            private set;
        }

        public IAudioScreenCaptureDevicesVM AudioScreenCaptureDevices
        {
            get;
            private set;
        }

        public event Action<bool> UseFullscreen;

        public ICommand IdentifyDisplaysCommand
        {
            get;
            private set;
        }

        public bool EnableStudentScreenCheckBox
        {
            get;
            private set;
        }

        public bool StudentScreenEnabled
        {
            get;
            set;
        }

        public bool FullScreenEnabled
        {
            get;
            set;
        }

        public int StudentScreenMonitor
        {
            get;
            set;
        }

        public int PrimaryMonitor
        {
            get;
            private set;
        }

        public int Monitors
        {
            get;
            private set;
        }

        public event Action<bool> StudentScreenEvent;

        public void IdentifyMonitors()
        {
            // Do nothing
        }

        public void SetFullScreen(bool val)
        {
            // Do nothing
        }

        #endregion

    }
}

/*
 * Exposes audio trigger setup: an observable list of capture devices, whose items and selection
 * may be null, a settable trigger flag, get-only gating flags, a configuration command and
 * disposal.
 */
using DynamicData;
using TelnoRen.ViewModel.Interfaces.Settings.Screen;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware
{
    public interface IAudioTriggerDeviceSettingsVM : IDisposable
    {
        ReadOnlyObservableCollection<IAudioDeviceVM?> CaptureDevices { get; }
        IAudioDeviceVM? SelectedDevice { get; set; }
        bool CanEnableAudioTrigger { get; }
        
        bool IsAudioDevicesListEnabled { get; }

        bool IsAudioTriggerEnabled { get; set; }

        ICommand ShowWindowAudioConfiguration { get; }
    }
}

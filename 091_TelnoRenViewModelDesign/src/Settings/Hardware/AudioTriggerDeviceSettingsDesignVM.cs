/*
 * Supplies fixed sample data for the audio trigger device settings interface. The constructor
 * builds three sample capture devices, selects one of them and sets all three flags to true.
 * Nothing afterwards changes these values or raises change notifications. Dispose is empty because
 * the class holds no subscriptions or resources.
 */
using MelraLin.Collect.Core.Audio;
using ReactiveUI;
using TelnoRen.ViewModel.Design.Settings.Screen;
using TelnoRen.ViewModel.Interfaces.Settings.Hardware;
using TelnoRen.ViewModel.Interfaces.Settings.Screen;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace TelnoRen.ViewModel.Design.Settings.Hardware;

public sealed class AudioTriggerDeviceSettingsDesignVM
    : IAudioTriggerDeviceSettingsVM
{
    public AudioTriggerDeviceSettingsDesignVM()
    {
        // The concrete AudioDeviceDesignVM list is copied into an ObservableCollection of the
        // interface type and then wrapped read-only, so callers cannot add or remove entries. All
        // three entries share the identifier text "ID", so only their names tell them apart.
        CaptureDevices = new ReadOnlyObservableCollection<IAudioDeviceVM>(new ObservableCollection<IAudioDeviceVM>(new List<AudioDeviceDesignVM>()
        {
            new ( "ID", "Test mic 1" ),
            new ( "ID", "Test mic 2" ),
            new ( "ID", "Test mic 3 (HD testasdasd)" )
        }));
        // Skip(1).First() picks the second entry, "Test mic 2"; with fewer than two items, First
        // would throw.
        SelectedDevice = CaptureDevices.Skip(1).First();

        CanEnableAudioTrigger = true;
        IsAudioDevicesListEnabled = true;
        IsAudioTriggerEnabled = true;
    }

    public ReadOnlyObservableCollection<IAudioDeviceVM> CaptureDevices { get; }

    public IAudioDeviceVM SelectedDevice { get; set; }
    public bool CanEnableAudioTrigger { get; }
    public bool IsAudioDevicesListEnabled { get; set; }
    public bool IsAudioTriggerEnabled { get; set; }
    public System.Windows.Input.ICommand ShowWindowAudioConfiguration => null;

    public void Dispose()
    {
    }
}

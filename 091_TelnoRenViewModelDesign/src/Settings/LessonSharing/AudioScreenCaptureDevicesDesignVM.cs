/*
 * Supplies fixed sample data for the lesson-sharing audio capture interface. It builds three
 * sample devices and selects the second. It also sets the device list flag, the trigger flag and
 * ShowAudioDeviceError to true. Dispose is empty.
 */
using TelnoRen.ViewModel.Design.Settings.Screen;
using TelnoRen.ViewModel.Interfaces.Settings.LessonSharing;
using TelnoRen.ViewModel.Interfaces.Settings.Screen;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TelnoRen.ViewModel.Design.Settings.LessonSharing;

public sealed class AudioScreenCaptureDevicesDesignVM
    : IAudioScreenCaptureDevicesVM
{
    public AudioScreenCaptureDevicesDesignVM()
    {
        CaptureDevices = new ReadOnlyObservableCollection<IAudioDeviceVM>(new ObservableCollection<IAudioDeviceVM>(new List<AudioDeviceDesignVM>()
        {
            new ( "ID", "Test mic 1" ),
            new ( "ID", "Test mic 2" ),
            new ( "ID", "Test mic 3 (HD testasdasd)" )
        }));
        // Picks "Test mic 2"; First would throw if the list had fewer than two entries.
        SelectedDevice = CaptureDevices.Skip(1).First();

        IsAudioDevicesListEnabled = true;
        IsAudioTriggerEnabled = true;
        ShowAudioDeviceError = true;
    }

    public ReadOnlyObservableCollection<IAudioDeviceVM> CaptureDevices { get; }

    public IAudioDeviceVM SelectedDevice { get; set; }
    public bool IsAudioDevicesListEnabled { get; set; }
    public bool IsAudioTriggerEnabled { get; set; }
    /// <summary>
    /// Returns null on every read, so a binding to it gets no command.
    /// </summary>
    public System.Windows.Input.ICommand ShowWindowAudioConfiguration => null;
    /// <summary>
    /// This flag is getter-only, so it stays true as set in the constructor.
    /// </summary>
    public bool ShowAudioDeviceError { get; }

    public void Dispose()
    {
    }
}

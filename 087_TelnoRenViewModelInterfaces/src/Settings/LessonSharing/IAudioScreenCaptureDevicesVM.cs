/*
 * Audio capture device choice for lesson sharing: a read-only device list with a settable
 * selection, settable list and trigger flags, an error flag and an audio configuration command.
 */
namespace TelnoRen.ViewModel.Interfaces.Settings.LessonSharing;

using TelnoRen.Model.Interfaces;
    
using System.Collections.ObjectModel;
using System.Windows.Input;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Screen;

public interface IAudioScreenCaptureDevicesVM : IDisposable
{
    ReadOnlyObservableCollection<IAudioDeviceVM> CaptureDevices { get; }
    IAudioDeviceVM SelectedDevice { get; set; }

    bool IsAudioDevicesListEnabled { get; set; }
    bool IsAudioTriggerEnabled { get; set; }
    bool ShowAudioDeviceError { get; }
    ICommand ShowWindowAudioConfiguration { get; }
}

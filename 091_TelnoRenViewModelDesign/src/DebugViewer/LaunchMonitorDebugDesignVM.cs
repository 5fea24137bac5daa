/*
 * Design-time launch monitor debug view model. It holds two device design entries and unset kit
 * recording options and commands, and declares a browse-directory event.
 */
using System.Collections.ObjectModel;
using MelraLin.MotionCatalyst.DomainModel.Capture;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System.Windows.Input;
using ReactiveUI;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed class LaunchMonitorDebugDesignVM : ReactiveObject, ILaunchMonitorDebugVM
{
    public LaunchMonitorDebugDesignVM()
    {
        // Each device entry fills itself with five stroke records, so the view shows two devices
        // with five rows each.
        Devices = new ReadOnlyObservableCollection<ILaunchMonitorDebugDeviceVM>( new ObservableCollection<ILaunchMonitorDebugDeviceVM>()
        {
            new LaunchMonitorDebugDeviceDesignVM(),
            new LaunchMonitorDebugDeviceDesignVM()
        } );
    }

    public ReadOnlyObservableCollection<ILaunchMonitorDebugDeviceVM> Devices { get; }
    public event EventHandler<OpenBrowseDirectoryDialogEventArgs> BrowseDirectoryDialogEvent;
    public bool EnableKitRecording { get; set; }
    public string KitRecordingDirectory { get; set; }
    public ICommand BrowseKitRecordingDirectoryCommand { get; }
    public ICommand ClearKitRecordingDirectoryCommand { get; }

    public void Dispose()
    {
    }
}

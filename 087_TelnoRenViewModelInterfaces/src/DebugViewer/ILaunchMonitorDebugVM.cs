/*
 * Lists device view models and holds the kit recording settings. BrowseDirectoryDialogEvent
 * carries OpenBrowseDirectoryDialogEventArgs to a subscriber. This lets the view model request a
 * folder dialog instead of opening one itself.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface ILaunchMonitorDebugVM : IDisposable
{
    ReadOnlyObservableCollection<ILaunchMonitorDebugDeviceVM> Devices { get; }
    
    bool EnableKitRecording { get; set; }
    string KitRecordingDirectory { get; set; }
    ICommand BrowseKitRecordingDirectoryCommand { get; }
    ICommand ClearKitRecordingDirectoryCommand { get; }
    event EventHandler<OpenBrowseDirectoryDialogEventArgs> BrowseDirectoryDialogEvent;
}

/*
 * Design-time launch monitor device. It exposes a read-only stroke list filled with five empty
 * records, plus a live feed string. The live feed is the only property here that raises change
 * notifications.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using ReactiveUI;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public sealed class LaunchMonitorDebugDeviceDesignVM : ReactiveObject, ILaunchMonitorDebugDeviceVM
{
    private string _liveFeed;

    public LaunchMonitorDebugDeviceDesignVM()
    {
        // Only the read-only wrapper is exposed. Because it stays bound to the local list, the
        // records added below appear in StrokeData.
        var list = new ObservableCollection<ILaunchMonitorDebugDataVM>();
        StrokeData = new ReadOnlyObservableCollection<ILaunchMonitorDebugDataVM>( list );
        for ( int i = 0; i < 5; ++i )
        {
            list.Add( new LaunchMonitorDebugDataDesignVM() );
        }
    }

    public ICommand StartLiveFeed { get; private set; }

    public ICommand StopLiveFeed { get; private set; }

    public string LiveFeed
    {
        get
        {
            return _liveFeed;
        }
        set
        {
            // A change notification is raised only when the new string differs from the stored
            // one. The other properties are plain auto-properties and raise nothing.
            this.RaiseAndSetIfChanged(ref _liveFeed, value);
        }
    }

    // is device connected
    public string ConnectedStatus { get; set; }

    // is device enabled
    public string Enabled { get; set; }

    // device type field
    public string DeviceType { get; set; }

    // last parsed data set
    public string ParsedData {  get; set; }

    // store the launch monitor data - parsed and raw
    public ReadOnlyObservableCollection<ILaunchMonitorDebugDataVM> StrokeData { get; set; }

    // selected item from StrokeData
    public ILaunchMonitorDebugDataVM SelectedData { get; set; }

    public void Dispose()
    {
    }
}

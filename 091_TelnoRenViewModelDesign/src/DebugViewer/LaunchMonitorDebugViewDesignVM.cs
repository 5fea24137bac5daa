/*
 * Design-time launch monitor debug view that lists five blank stroke data entries. Its live feed
 * commands are never assigned and Dispose does nothing.
 */
using DynamicData;
using TelnoRen.ViewModel.Interfaces.DebugViewer;
using System.Reactive.Disposables;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ReactiveUI;

namespace TelnoRen.ViewModel.Design.DebugViewer;

public class LaunchMonitorDebugViewDesignVM : ReactiveObject, ILaunchMonitorDebugVM
{
    public ICommand StartLiveFeed { get; private set; }
    public ICommand StopLiveFeed { get; private set; }
    private string _liveFeed;
    /// <summary>
    /// LiveFeed alone goes through RaiseAndSetIfChanged; the other properties are plain
    /// auto-properties.
    /// </summary>
    public string LiveFeed { get => _liveFeed; set => this.RaiseAndSetIfChanged(ref _liveFeed, value); }
    public string ConnectedStatus { get; set; }
    public string Enabled { get; set; }
    public string DeviceType { get; set; }
    public string ParsedData { get; set; }
    public ReadOnlyObservableCollection<ILaunchMonitorDebugDataVM> StrokeData { get; set; }
    public ILaunchMonitorDebugDataVM SelectedData { get; set; }

    public LaunchMonitorDebugViewDesignVM()
    {
        // StrokeData wraps this same list rather than copying it, so the five entries added after
        // wrapping still show through StrokeData.
        var list = new ObservableCollection<ILaunchMonitorDebugDataVM>();
        StrokeData = new ReadOnlyObservableCollection<ILaunchMonitorDebugDataVM>(list);
        for (var i = 0; i < 5; i++)
        {
            list.Add(new LaunchMonitorDebugDataDesignVM());
        }
    }

    public void Dispose()
    {
    }
}

/*
 * Holds one launch-monitor reading for display: the raw text, the parsed text and the time a club
 * was detected. The constructor fills all three through setters that raise a change notification
 * only when the value differs.
 */
using System;
using MotionCatalyst.Settings.Hardware;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.DebugViewer;

namespace TelnoRen.ViewModel.Windows.DebugViewer;

public sealed class LaunchMonitorDebugDataVM : ReactiveObject, ILaunchMonitorDebugDataVM
{
    private string _rawData;
    private string _parsedData;
    private DateTime _clubDetected;

    public LaunchMonitorDebugDataVM(string rawData, string parsedData, DateTime clubDetected)
    {
        RawData = rawData;
        ParsedData = parsedData;
        ClubDetected = clubDetected;
    }

    public string RawData
    {
        get => _rawData;
        set => this.RaiseAndSetIfChanged(ref _rawData, value);
    }
    public string ParsedData
    {
        get => _parsedData;
        set => this.RaiseAndSetIfChanged(ref _parsedData, value);
    }
    public DateTime ClubDetected
    {
        get => _clubDetected;
        set => this.RaiseAndSetIfChanged(ref _clubDetected, value);
    }
}

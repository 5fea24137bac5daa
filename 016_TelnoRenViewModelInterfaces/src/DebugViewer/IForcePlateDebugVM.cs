/*
 * Adds force plate controls to the device status view: start, stop, zero-set and clear-zero
 * commands, plus a live data frame. It also holds settable graph options for the history span, the
 * maximum sample rate and two integer invalidate flags.
 */
using MelraLin.Collect.Core.Devices;
using System;
using System.Numerics;
using System.Windows.Input;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IForcePlateDebugVM : IDeviceStatusDebugViewVM
{
    ICommand ClearZeroCommand { get; }

    TimeSpan HistoryInterval { get; set; }

    int InvalidateFlag { get; set; }

    int InvalidateFlagCoP { get; set; }

    ForceDataFrameV2VM LiveFrame { get; }

    uint MaxGraphSampleRate { get; set; }

    ICommand StartCommand { get; }

    ICommand StopCommand { get; }

    ICommand ZeroSetCommand { get; }
}

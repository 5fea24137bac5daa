/*
 * Common status surface for one device in the hardware debug list. It shows identity, connection
 * state, averaged batch and sample throughput figures and a display brush. IsEnabled is the only
 * member here that callers can write.
 */
using MelraLin.Collect.Core.Devices;
using System;
using System.Windows.Media;
using DynamicData;

namespace TelnoRen.ViewModel.Interfaces.DebugViewer;

public interface IDeviceStatusDebugViewVM : IDisposable
{
    double AverageBatchesPerSecond { get; }

    double AverageSamplesPerBatch { get; }

    double AverageSamplesPerSecond { get; }

    Brush DataMonitorColorBrush { get; }

    string DeviceIdentifier { get; }

    string DeviceTypeName { get; }

    bool IsConnected { get; }

    bool IsEnabled { get; set; }
}

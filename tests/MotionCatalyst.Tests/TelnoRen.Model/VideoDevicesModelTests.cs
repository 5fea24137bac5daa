using System.Reactive.Concurrency;
using DynamicData;
using MelraLin.Collect.Core.Video;
using MelraLin.Collect.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Utils.Rx;
using MelraLin.Video.Common;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Video;
using TelnoRen.Model.Collect.Video;
using TelnoRen.Model.Hardware.Video;
using TelnoRen.Utilities.Time;
using Xunit;

namespace MotionCatalyst.Tests.TelnoRenModel;

/// <summary>
/// The camera device list (110 VideoDevicesModel) over the video source management service and a camera connectivity
/// model the test drives: a camera gets a device while it is connected and loses it when it goes.
/// </summary>
public sealed class VideoDevicesModelTests
{
    static VideoDevicesModelTests()
    {
        if (!Log.IsInitialized) Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
    }

    [Fact]
    public async Task The_device_list_follows_the_cameras_the_connectivity_model_reports()
    {
        var connectivity = new Connectivity();
        var schedulers = new ImmediateSchedulers();
        using var service = new VideoSourceManagementService(new VideoCaptureSettings(), connectivity, schedulers, new DebugSettings());
        using var model = new VideoDevicesModel(schedulers, service, new VideoDeviceModelDeviceFactory(connectivity, new NoClocks(), schedulers));
        var cam1 = new VideoSourceIdentifier("cam-1", VideoSourceTypeEnum.DebugCam);
        var cam2 = new VideoSourceIdentifier("cam-2", VideoSourceTypeEnum.DebugCam);

        connectivity.Devices.AddRange([cam1, cam2]);
        await WaitFor(() => model.Devices.Count == 2);
        var first = model.Devices.Items.Single(d => d.VideoSource.Identifier == "cam-1");
        Assert.True(first.IsConnected);

        connectivity.Devices.Remove(cam1);
        await WaitFor(() => model.Devices.Count == 1);
        Assert.Equal("cam-2", model.Devices.Items.Single().VideoSource.Identifier);
        Assert.False(first.IsConnected);

        // The saved source comes back under a new device when the camera reconnects.
        connectivity.Devices.Add(cam1);
        await WaitFor(() => model.Devices.Count == 2);
        var again = model.Devices.Items.Single(d => d.VideoSource.Identifier == "cam-1");
        Assert.NotSame(first, again);
        Assert.Same(first.VideoSource, again.VideoSource);
    }

    private static async Task WaitFor(Func<bool> condition)
    {
        for (int i = 0; i < 200 && !condition(); i++) await Task.Delay(10);
        Assert.True(condition());
    }

    private sealed class Connectivity : IVideoDeviceConnectivityModel
    {
        public SourceList<VideoSourceIdentifier> Devices { get; } = new();
        public IObservableList<VideoSourceIdentifier> AvailableDevices => Devices;
        public IObservableList<VideoError> Errors { get; } = new SourceList<VideoError>();
        public IObservableList<VideoError> Warnings { get; } = new SourceList<VideoError>();
        public bool CheckIsAvailable(VideoSourceTypeEnum vs) => true;
        public VideoSource CreateVideoSource(VideoSourceIdentifier id) => new VideoSourceDebugCam(id, id.Identifier);
        public IVideoSourceStreamer TryCreateStreamer(VideoSourceIdentifier value) => null;
        public Task UpdateVideoSourceAsync(VideoSource videoSource) => Task.CompletedTask;
        public void Dispose() => Devices.Dispose();
    }

    private sealed class ImmediateSchedulers : ISchedulers
    {
        public IScheduler CurrentThread => Scheduler.CurrentThread;
        public IScheduler Dispatcher => Scheduler.Immediate;
        public IScheduler UiDispatcher => Scheduler.Immediate;
        public IScheduler Immediate => Scheduler.Immediate;
        public IScheduler NewThread => Scheduler.Immediate;
        public TaskScheduler TaskScheduler => TaskScheduler.Default;
        public IScheduler Default => Scheduler.Immediate;
    }

    private sealed class NoClocks : IPrecisionClockFactory
    {
        public TimeSpan MinResolution => TimeSpan.FromMilliseconds(1);
        public TimeSpan MaxResolution => TimeSpan.FromMilliseconds(1);
        public IPrecisionClock CreateClock(bool highPrecision) => throw new NotSupportedException();
        public void Dispose() { }
    }
}

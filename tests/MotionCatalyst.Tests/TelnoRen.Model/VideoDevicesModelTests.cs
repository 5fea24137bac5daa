/*
 * Checks VideoDevicesModel against a connectivity double that the test edits by hand, and checks
 * that NotConnectedHeuristic logs its warnings. In the first test, camera identifiers are added to
 * and removed from the double's SourceList. The VideoSourceManagementService sees them through
 * AvailableDevices, and the model builds its devices with a VideoDeviceModelDeviceFactory over the
 * same double and schedulers. Each change is then awaited with Wait.Until. In the second test, a
 * local flag read by a faked source is flipped, and the warnings that carry the source's unique
 * name are counted.
 */
using DynamicData;
using MelraLin.Collect.Core.Video;
using MelraLin.Collect.Video;
using MelraLin.DomainModel.Video;
using MelraLin.Video.Common;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings.Hardware;
using MotionCatalyst.Settings.Video;
using MotionCatalyst.Tests.TelnoRenViewModel;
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
        // The static Log is shared by every test class, so it is set up only if another class has
        // not already done it.
        if (!Log.IsInitialized) Log.Init(new LoggingService(LoggingService.LogServiceType.Broker));
    }

    [Fact]
    public async Task The_device_list_follows_the_cameras_the_connectivity_model_reports()
    {
        var connectivity = new Connectivity();
        var schedulers = new ImmediateSchedulers();
        using var service = new VideoSourceManagementService(new VideoCaptureSettings(), connectivity, schedulers, new DebugSettings());
        // The model takes the service, so it is built second, and the using declarations dispose
        // it first.
        using var model = new VideoDevicesModel(schedulers, service, new VideoDeviceModelDeviceFactory(connectivity, Fake.Of<IPrecisionClockFactory>(), schedulers));
        var cam1 = new VideoSourceIdentifier("cam-1", VideoSourceTypeEnum.DebugCam);
        var cam2 = new VideoSourceIdentifier("cam-2", VideoSourceTypeEnum.DebugCam);

        // AddRange puts both cameras in as one change to the list.
        connectivity.Devices.AddRange([cam1, cam2]);
        await Wait.Until(() => model.Devices.Count == 2);
        var first = model.Devices.Items.Single(d => d.VideoSource.Identifier == "cam-1");
        Assert.True(first.IsConnected);

        connectivity.Devices.Remove(cam1);
        await Wait.Until(() => model.Devices.Count == 1);
        Assert.Equal("cam-2", model.Devices.Items.Single().VideoSource.Identifier);
        // The removed camera's old device object is still held by the test and now reports itself
        // disconnected.
        Assert.False(first.IsConnected);

        // The saved source comes back under a new device when the camera reconnects.
        connectivity.Devices.Add(cam1);
        await Wait.Until(() => model.Devices.Count == 2);
        var again = model.Devices.Items.Single(d => d.VideoSource.Identifier == "cam-1");
        Assert.NotSame(first, again);
        Assert.Same(first.VideoSource, again.VideoSource);
    }

    [Fact]
    public void A_device_that_disconnects_again_after_reconnecting_logs_its_problem_again()
    {
        var connected = false;
        // A fresh Guid in the name keeps warnings that other tests write to the shared static Log
        // out of the count.
        var name = $"cam-{Guid.NewGuid()}";
        var source = Fake.Of<TelnoRen.Model.Interfaces.ICaptureModelSourceWithConnection>(("Name", name), ("IsEnabled", true),
            ("IsConnected", (Func<object?[], object?>)(_ => connected)));
        var warnings = 0;
        // Interlocked keeps the count right if the handler is called from more than one thread.
        OnLogEventHandler onWarn = (message, _) => { if (message.Contains(name)) Interlocked.Increment(ref warnings); };
        Log.OnWarn += onWarn;
        try
        {
            using var heuristic = new TelnoRen.Model.Capture.ProblemHeuristic.NotConnectedHeuristic(source);
            // Disconnected at 0 s, connected at 10 s and disconnected again at 20 s: that is two
            // separate disconnected spells.
            foreach (var (isConnected, second) in new[] { (false, 0), (true, 10), (false, 20) })
            {
                connected = isConnected;
                heuristic.Update(default, TimeSpan.FromSeconds(second));
            }
        }
        finally
        {
            // Unsubscribing in finally keeps the handler off the static Log even if an Update
            // throws.
            Log.OnWarn -= onWarn;
        }

        // Each of the two disconnections is logged.
        Assert.Equal(2, warnings);
    }

    /// <summary>
    /// Every source type reports as available. Each identifier becomes a debug camera named after
    /// it, no streamer is made, and the error and warning lists stay empty.
    /// </summary>
    private sealed class Connectivity : IVideoDeviceConnectivityModel
    {
        public SourceList<VideoSourceIdentifier> Devices { get; } = new();
        /// <summary>
        /// The same list is exposed, so edits the test makes to Devices are exactly what the
        /// service observes.
        /// </summary>
        public IObservableList<VideoSourceIdentifier> AvailableDevices => Devices;
        public IObservableList<VideoError> Errors { get; } = new SourceList<VideoError>();
        public IObservableList<VideoError> Warnings { get; } = new SourceList<VideoError>();
        public bool CheckIsAvailable(VideoSourceTypeEnum vs) => true;
        public VideoSource CreateVideoSource(VideoSourceIdentifier id) => new VideoSourceDebugCam(id, id.Identifier);
        public IVideoSourceStreamer TryCreateStreamer(VideoSourceIdentifier value) => null;
        public Task UpdateVideoSourceAsync(VideoSource videoSource) => Task.CompletedTask;
        public void Dispose() => Devices.Dispose();
    }
}

/*
 * Turns a Spinnaker camera's hardware timestamp into a TimeSpan for the base timestamp strategy.
 * The constructor looks up the latch command and latched-value nodes by transport type. GigE
 * cameras are probed through several alternative node-map names, USB3 cameras use the typed camera
 * properties, and any other type is rejected. A per-transport context converts raw counts: GigE
 * divides by the camera's tick frequency, and USB3 treats counts as nanoseconds. The context is
 * built in a static method so it exists before the base constructor runs. Each read executes the
 * latch, reads the latched integer and converts it through that context.
 */
namespace MelraLin.Video.Spinnaker;

using SpinnakerNET;
using SpinnakerNET.GenApi;
using System;
using System.Linq;
using TelnoRen.Utilities.Ref;
using TelnoRen.Utilities.Time;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Common;

internal sealed class SpinnakerTimeFromCameraTimestampStrategy : SimpleCameraSystemTimeOffsetTimestampStrategy<ulong>
{
    private readonly Ref<IPrecisionClock> _clock;
    private readonly ICommand _latchCommand;
    private readonly IInteger _timeStampValue;
    private bool _isDisposed;
    private readonly ICommand _resetClock;

    public SpinnakerTimeFromCameraTimestampStrategy(Ref<IPrecisionClock> clock, IManagedCamera camera, SpinnakerOpenScope openScope)
        : base(clock.Value, CreateTimeContext(camera, openScope))
    {

        ArgumentNullException.ThrowIfNull(camera);
        ArgumentNullException.ThrowIfNull(openScope);
        _clock = clock;
        var cameraTLDeviceType = camera.TLDevice.DeviceType;
        // For each transport, names are tried in order and the first node found wins; a null after
        // all names is caught by the check below.
        switch (cameraTLDeviceType.Value.Int)
        {
            case (long)DeviceType.Gev:
                _latchCommand = (openScope.NodeMap.GetNode<ICommand>("TimestampLatch")
                                 ?? openScope.NodeMap.GetNode<ICommand>("GevTimestampLatch")
                                 ?? openScope.NodeMap.GetNode<ICommand>("GevTimestampControlLatch"));

                _timeStampValue = openScope.NodeMap.GetNode<IInteger>("TimestampLatchValue")
                                  ?? openScope.NodeMap.GetNode<IInteger>("GevTimestampLatchValue")
                                  ?? openScope.NodeMap.GetNode<IInteger>("GevTimestampValue");
                break;
            case (long)DeviceType.U3V:
                _latchCommand = camera.TimestampLatch;
                _timeStampValue = (camera.TimestampLatchValue ?? camera.Timestamp);
                break;
            default:
                throw new NotSupportedException("Camera type not supported")
                    .AddData(cameraTLDeviceType.Value.String);
        }

        // Reset is optional, so a null here only means BeginStartCapture skips the reset.
        _resetClock = openScope.NodeMap.GetNode<ICommand>("TimestampReset")
            ?? openScope.NodeMap.GetNode<ICommand>("GevTimestampControlReset");
        // If either node is missing, the constructor collects every node-map key containing
        // "Timestamp" for the exception data. A failure while enumerating is swallowed, so the
        // NotSupportedException is still thrown, with an empty key list.
        if (_latchCommand is null || _timeStampValue is null)
        {
            var allKeysWithTimestampInName = string.Empty;
            try
            {
                
                var allKeysWithTimestamp = openScope.NodeMap.Where(v => v.Key.Contains("Timestamp"));
                allKeysWithTimestampInName = string.Join(", ", allKeysWithTimestamp.Select(v => v.Key));
            }
            catch
            {
                // eat it then throw befow
            }

            throw new NotSupportedException("Could not find timestamp properties")
                .AddData(cameraTLDeviceType.Value.String)
                .AddData(allKeysWithTimestampInName, nameof(allKeysWithTimestampInName));
        }
    }

    public override void BeforeStartCapture()
    {
        _resetClock?.Execute();
        base.BeforeStartCapture();
    }

    protected override TimeSpan ReadTimeStampFromCamera(ITimestampContext<ulong> timestampContext)
    {

        // The latch must run before the read so the integer holds the camera's current time rather
        // than a stale latched value.
        _latchCommand.Execute();
        var cameraTimestamp = (ulong)_timeStampValue.Value;
        return timestampContext.ParseCameraTime(cameraTimestamp);
    }

    private static ITimestampContext<ulong> CreateTimeContext(IManagedCamera camera, SpinnakerOpenScope openScope)
    {
        var cameraTLDeviceType = camera.TLDevice.DeviceType;
        // This repeats the constructor's transport switch because it runs before the constructor
        // body, supplying the context to the base constructor.
        switch (cameraTLDeviceType.Value.Int)
        {
            case (long)DeviceType.Gev:
                return new SpinnakerTimeContextGigE(openScope.NodeMap);
            case (long)DeviceType.U3V:
                return new SpinnakerTimeContextUSB3();
            default:
                throw new NotSupportedException("This camera type is not supported")
                    .AddData(camera.TLDevice.DeviceType.Value);
        }
    }

    internal sealed class SpinnakerTimeContextGigE : ITimestampContext<ulong>
    {
        private readonly long _tickFreq;

        public SpinnakerTimeContextGigE(INodeMap nodeMap)
        {
            var tickFreq = nodeMap.GetNode<IInteger>("GevTimestampTickFrequency");
            if (tickFreq is null)
                throw new NotSupportedException("Unable to find GevTimestampTickFrequency on camera");

            _tickFreq = tickFreq.Value;
        }

        /// <summary>
        /// The UInt128 product keeps timestamp times 10,000,000 from overflowing before the
        /// division. For example, timestamp 250,000,000 at frequency 125,000,000 gives 20,000,000
        /// ticks, which is 2 seconds.
        /// </summary>
        public TimeSpan ParseCameraTime(ulong cameraTimestamp)
            => TimeSpan.FromTicks((long)((UInt128)cameraTimestamp * (ulong)TimeSpan.TicksPerSecond / (ulong)_tickFreq));
    }

    /// <summary>
    /// Converts a nanosecond camera timestamp to <see cref="TimeSpan"/> ticks.
    /// </summary>
    internal sealed class SpinnakerTimeContextUSB3 : ITimestampContext<ulong>
    {
        /// <summary>
        /// One TimeSpan tick is 100 ns, so 1,500 ns becomes 15 ticks; the integer division drops
        /// any remainder below 100 ns.
        /// </summary>
        public TimeSpan ParseCameraTime(ulong cameraTimestamp) => TimeSpan.FromTicks((long)(cameraTimestamp / 100));
    }


   
}

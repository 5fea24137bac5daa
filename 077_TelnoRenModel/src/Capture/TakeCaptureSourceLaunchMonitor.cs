/*
 * Captures one launch-monitor stroke for a take and stores it on the take's hardware data.
 * GatherDataAsync polls the shared LaunchMonitorDataManager until its previous stroke falls inside
 * the capture interval, or until a confirmed track with an in-progress impact inside the interval
 * completes through the StrokeComplete event. The whole wait is bounded by a settings timeout, and
 * a timeout yields a capture with null data. SerializeDataAsync only wraps that capture.
 * SaveDataAsync writes the trajectories to files and assigns a LaunchMonitorData inside the
 * caller's write scope, so the three calls must run in that order.
 */
using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Entities;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.MotionCatalyst.Services.Files.Interfaces;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Logging;
using TelnoRen.Model.Hardware.LaunchMonitor;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Entities.Extensions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.LaunchMonitors;
using MotionCatalyst.Settings.Capture;
using MelraLin.Utils.Types;
using System.Reactive.Threading.Tasks;
using ISession = MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession;

namespace TelnoRen.Model.Capture;

internal sealed class TakeCaptureSourceLaunchMonitor : TakeCaptureSourceBase
{
    private readonly ICaptureSettings _captureSettings;
    private readonly ITakeDataFilesService _takeDataFilesService;
    private readonly ILaunchMonitorDevice _device;
    /// <summary>
    /// Impact times are tested against this window with Spans; both the stored previous stroke and
    /// the in-progress impact must fall inside it.
    /// </summary>
    private readonly TimeInterval _captureTimeInterval;
    /// <summary>
    /// Shared source of the previous stroke, the in-progress impact time, the track-confirmed flag
    /// and the StrokeComplete event that this class reads while polling.
    /// </summary>
    private readonly LaunchMonitorDataManager _launchMonitorDataManager;
    
    private bool _isDisposed;


    public TakeCaptureSourceLaunchMonitor(ILaunchMonitorDevice device, TimeInterval captureTimeInterval, ICaptureSettings captureSettings, ITakeDataFilesService takeDataFilesService, LaunchMonitorDataManager launchMonitorDataManager)
    {
        _device = device ?? throw new ArgumentNullException(nameof(device));
        _captureTimeInterval = captureTimeInterval;
        _captureSettings = captureSettings ?? throw new ArgumentNullException(nameof(captureSettings));
        _takeDataFilesService = takeDataFilesService ?? throw new ArgumentNullException(nameof(takeDataFilesService));
        _launchMonitorDataManager = launchMonitorDataManager ?? throw new ArgumentNullException(nameof(launchMonitorDataManager));
    }

  

    public override void Dispose()
    {
        // Second and later calls return at once; the flag is set in the finally block, so it is
        // set even if the try body throws.
        if (_isDisposed)
        {
            return;
        }
        
        try
        {
        }
        finally
        {
            _isDisposed = true;
        }
    }

    public override bool SupportsProgress => false;

    public override string Name => "Launch Monitor";

    public override string DetailedName => $"{_device.Identifier.Type.GetStringValue()}";

    /// <summary>
    /// Combines the fixed Name with the device identifier's string form, for example "Launch
    /// Monitor " followed by that identifier.
    /// </summary>
    public override string Identifier => $"{Name} {_device.Identifier}";

    public override async Task<ITakeCaptureData> GatherDataAsync(IProgress<TimeSpan>? gatherProgressDuration, IProgress<double>? gatherProgress, CancellationToken cancellationToken)
    {
        // Cancelling this linked source stops the polling loop without cancelling the caller's
        // token, which stays the outer stop signal.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        LaunchMonitorCapturedData? data = null;
        try
        {
            // A TimeoutException from this bounded wait is logged below, and data stays null
            // rather than failing the take.
            data = await CaptureInternalAsync(cts.Token).WithTimeout(_captureSettings.LaunchMonitorTimeout2, cts);
        }
        catch (TimeoutException)
        {
            Log.Model.Warn("No stroke in progress detected, skipping.");
        }

        // Data may be null here, which makes HasData false on the serialized wrapper.
        return new TakeCaptureDataLaunchMonitor(data);
    }


    public override Task<ITakeSerializedData> SerializeDataAsync(
        ITakeCaptureData capturedData,
        IProgress<double>? progress,
        DateTime captureStart,
        CancellationToken ct)
    {
        // The cast requires capturedData to come from this source's GatherDataAsync; any other
        // type throws InvalidCastException.
        return Task.FromResult<ITakeSerializedData>(new TakeSerializedDataLaunchMonitor((TakeCaptureDataLaunchMonitor)capturedData));
    }

    public override Task SaveDataAsync(
        ITakeSerializedData capturedData,
        Func<TypedLock<HardwareData>> dataHolderWriteScope,
        Student student,
        ISession session,
        DateTime captureDate,
        IProgress<double>? progress,
        CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(capturedData);
        ArgumentNullException.ThrowIfNull(dataHolderWriteScope);
        ArgumentNullException.ThrowIfNull(student);
        ArgumentNullException.ThrowIfNull(session);

        // The capture object is disposed once saving finishes, whether or not it held a stroke.
        using (var typedData = ((TakeSerializedDataLaunchMonitor)capturedData).Data)
        {
            // When no stroke was captured, nothing is written to the hardware data, but progress
            // still reaches 1.0 below.
            if (typedData?.Data != null)
            {
                var strokeData = typedData.Data.StrokeData;

                string? ballTrajectoryFilePath = null;
                if (strokeData?.BallTrajectoryPoints != null)
                {
                    ballTrajectoryFilePath = _takeDataFilesService.SaveBallTrajectoryToFile(
                        student,
                        session.Date,
                        captureDate,
                        strokeData.BallTrajectoryPoints);
                }


                // Progress goes 0.25 after the ball file, 0.5 after the club file and 1.0 at the
                // end, even when a trajectory is absent and its path stays null.
                progress?.Report(0.25);

                string? clubTrajectoryFilePath = null;
                if (strokeData?.ClubTrajectoryPoints != null)
                {
                    clubTrajectoryFilePath = _takeDataFilesService.SaveClubTrajectoryToFile(
                        student,
                        session.Date,
                        captureDate,
                        strokeData.ClubTrajectoryPoints);
                }

                progress?.Report(0.5);

                // The LaunchMonitor assignment happens while the write scope is held, and the
                // scope is released when this block ends.
                using (var docHolder = dataHolderWriteScope())
                {
                    var dataHolder = docHolder.Resource;

                    // The new LaunchMonitorData points back to its owning HardwareData, giving a
                    // two-way link.
                    dataHolder.LaunchMonitor = new LaunchMonitorData
                    {
                        BallTrajectoryFilePathAbsolute = ballTrajectoryFilePath,
                        ClubTrajectoryFilePathAbsolute = clubTrajectoryFilePath,
                        DeviceType = typedData.Data.DeviceType,
                        ImpactTime = typedData.Data.ImpactTime,
                        StrokeConditions = typedData.Data.StrokeConditions.ToEntity(),
                        StrokeData = strokeData.ToEntity(),
                        HardwareData = dataHolder,
                    };
                }
            }
        }

        progress?.Report(1.0);

        return Task.CompletedTask;
    }

    #region Launch Monitor

    private bool IsDataInCaptureInterval(LaunchMonitorCapturedData prevStroke)
    {
        // A null previous stroke counts as outside the interval, so polling continues.
        return prevStroke != null && IsTimeInCaptureInterval(prevStroke.ImpactTime);
    }

    private async Task<LaunchMonitorCapturedData> CaptureInternalAsync(CancellationToken ct)
    {
        Log.Model.Debug("");
        // The loop ends only by returning data, by cancellation, or by an exception; it has no
        // exit of its own.
        while (true)
        {
            ct.ThrowIfCancellationRequested();

            // The stored previous stroke is checked first, so a stroke that finished before
            // polling began but whose impact time lies in the interval is reused at once.
            if (IsDataInCaptureInterval(_launchMonitorDataManager.PreviousData!))
            {
                return _launchMonitorDataManager.PreviousData!;
            }

            var isImpactInProgress = IsTimeInCaptureInterval(_launchMonitorDataManager.TimeOfImpactForDataInProgress);
            // Both conditions are required: a confirmed track whose impact time lies outside the
            // interval is ignored and polling continues.
            if (_launchMonitorDataManager.IsTrackConfirmed && isImpactInProgress)
            {
                try
                {
                    var data = await WaitForStrokeCompleteAsync(ct);
                    return data;
                }
                catch (TimeoutException e)
                {
                    // A timeout while awaiting the completed stroke becomes a TakeCaptureException
                    // with reason Timeout instead of reaching GatherDataAsync's TimeoutException
                    // handler.
                    throw new TakeCaptureException(TakeCaptureExceptionReasonEnum.Timeout, e);
                }
            }

            // The delay observes ct, so cancellation between polls throws instead of waiting out
            // the pause.
            await Task.Delay(500.ms(), ct);
        }
    }


    private bool IsTimeInCaptureInterval(TimeSpan time) => _captureTimeInterval.Spans(time);

    private async Task<LaunchMonitorCapturedData?> WaitForStrokeCompleteAsync(CancellationToken ct)
    {
        Log.Model.Debug($"Track was confirmed, waiting for tracking to end");

        // The event subscription starts here, before the switch, so the GCQuad limit below wraps
        // the same task that the shared branch awaits.
        var waitingForStroke = GetStrokeResultAsync(ct);
        switch (_device.Identifier.Type)
        {
            case LaunchMonitorTypeEnum.GCQuad:
                // Only GCQuad gets this extra WaitAsync limit; when it elapses, WaitAsync throws
                // TimeoutException. The goto then runs the same wait-and-check code as the other
                // types.
                waitingForStroke = waitingForStroke.WaitAsync(3.s(), ct);
                goto case LaunchMonitorTypeEnum.SkyTrak;
            case LaunchMonitorTypeEnum.SkyTrak:
            case LaunchMonitorTypeEnum.Driver:
            case LaunchMonitorTypeEnum.FocusTrak:
            case LaunchMonitorTypeEnum.OptiShot:
            case LaunchMonitorTypeEnum.Pro:
            case LaunchMonitorTypeEnum.Protee:
            case LaunchMonitorTypeEnum.R10:
            case LaunchMonitorTypeEnum.R50:
                Log.Model.Debug("Waiting for stroke...");
                var ret = await waitingForStroke;
                Log.Model.Debug("Received stroke");

                // The returned stroke's own device type is checked again; a type outside the
                // listed set throws NotSupportedException.
                switch (ret.DeviceType)
                {
                    case LaunchMonitorTypeEnum.SkyTrak:
                    case LaunchMonitorTypeEnum.OptiShot:
                    case LaunchMonitorTypeEnum.GCQuad:
                    case LaunchMonitorTypeEnum.Pro:
                    case LaunchMonitorTypeEnum.Driver:
                    case LaunchMonitorTypeEnum.FocusTrak:
                    case LaunchMonitorTypeEnum.Protee:
                    case LaunchMonitorTypeEnum.R10:
                    case LaunchMonitorTypeEnum.R50:
                        // A stroke whose impact lies outside the interval only logs a warning; the
                        // method then returns null, and CaptureInternalAsync passes that null on
                        // as its result.
                        if (IsDataInCaptureInterval(ret))
                        {
                            Log.Model.Debug($"LaunchMonitorData was within interval: {_captureTimeInterval}");
                            return ret;
                        }
                        else
                        {
                            Log.Model.Warn($"LaunchMonitorData was outside interval!");
                        }
                        break;
                    default:
                        throw new NotSupportedException($"Launch monitor type {ret.DeviceType} is not supported by TakeCaptureLaunchMonitor!");
                }
                break;
            default:
                // Device types not listed above are rejected before any stroke result is awaited.
                throw new ArgumentOutOfRangeException();
        }

        return null;
    }

    private Task<LaunchMonitorCapturedData> GetStrokeResultAsync(CancellationToken cancellationToken)
    {
        // The handler is attached when FirstAsync subscribes; FirstAsync completes with the first
        // StrokeComplete payload and then unsubscribes, detaching the handler. ToTask cancels the
        // task if the token fires first.
        return Observable.FromEvent<LaunchMonitorCapturedData>(
            v =>
            {
                Log.Model.Debug($"Listen for StrokeComplete event.");

                _launchMonitorDataManager!.StrokeComplete += v;
            },
            v =>
            {
                Log.Model.Debug($"Stop listening for StrokeComplete event.");

                _launchMonitorDataManager!.StrokeComplete -= v;
            })
            .FirstAsync()
            .ToTask(cancellationToken);
    }
    #endregion Launch Monitor
}

#region TakeSerialized, TakeCapture
/// <summary>
/// Wraps the capture unchanged; HasData is false when no stroke was captured, marking the take data
/// as empty.
/// </summary>
internal sealed class TakeSerializedDataLaunchMonitor : ITakeSerializedDataThatMayBeEmpty
{
    public TakeCaptureDataLaunchMonitor Data { get; }

    private bool _isDisposed;

    public bool HasData => Data?.Data != null;

    public TakeSerializedDataLaunchMonitor(TakeCaptureDataLaunchMonitor data)
    {
        Data = data;
    }

    /// <summary>
    /// Data is not disposed here; SaveDataAsync disposes the wrapped capture itself.
    /// </summary>
    public void Dispose()
    {
        if (_isDisposed)
        {
            return;
        }

        try
        {
        }
        finally
        {
            _isDisposed = true;
        }
    }
}
#endregion TakeSerialized, TakeCapture

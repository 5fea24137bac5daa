/*
 * Computes a person's center of mass for each viewport from the kinematic joint positions and that
 * viewport's gender and weight settings, and keeps the latest result per viewport in a concurrent
 * cache. GetCenterOfMassStream recalculates whenever the joints, gender, weight or the
 * settingsChanged signal emit, and CalculateCenterOfMassNow does one calculation synchronously;
 * both write their result to the cache that GetCurrentCenterOfMass reads. Both route through
 * CalculateCenterOfMass, which returns null instead of throwing when input is missing or the
 * calculation fails. After Dispose, every public method except the two cache-clearing ones throws
 * ObjectDisposedException.
 */
using System.Collections.Concurrent;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Types;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;
using System.Reactive;
using System.Reactive.Linq;
using TelnoRen.Model.Interfaces.Settings;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Services;

/// <summary>
/// Service for calculating and managing center of mass for a specific ViewPort.
/// </summary>
public sealed class CenterOfMassService : IDisposable
{
    private readonly IMotionCaptureCenterOfMassModel _centerOfMassModel;
    private readonly IMotionCaptureCoMSettingsModel _coMSettingsModel;

    /// <summary>
    /// Maps each viewport to its last calculated result. A stored null means the last calculation
    /// gave no result, while a missing key means nothing is cached; GetCurrentCenterOfMass returns
    /// null in both cases.
    /// </summary>
    private readonly ConcurrentDictionary<ViewPort, Length3?> _cachedCom = new();
    private readonly DisposableGroup _disposables = new();
    private bool _isDisposed;

    public CenterOfMassService(
        IMotionCaptureCenterOfMassModel centerOfMassModel,
        IMotionCaptureCoMSettingsModel coMSettingsModel)
    
    {
        _centerOfMassModel = centerOfMassModel ?? throw new ArgumentNullException(nameof(centerOfMassModel));
        _coMSettingsModel = coMSettingsModel ?? throw new ArgumentNullException(nameof(coMSettingsModel));
    }

    /// <summary>
    /// Creates a disposable observable that calculates COM for a specific ViewPort.
    /// </summary>
    public IObservable<Length3?> GetCenterOfMassStream(ViewPort viewPort, IKinematicVM kinematic, IObservable<Unit> settingsChanged)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, nameof(CenterOfMassService));

        Log.Video.Info($"Creating COM service stream for ViewPort {viewPort}");
        
        // CombineLatest emits only after every source has emitted once, so StartWith lets the
        // first value appear without waiting for a JointsChanged event or a settings signal;
        // gender and weight must still produce a value first. The event handler is attached per
        // subscription and removed when it ends, and the Do step updates the cache only while
        // someone is subscribed.
        return Observable.FromEvent(eh => kinematic.JointsChanged += eh, eh => kinematic.JointsChanged -= eh).StartWith(Unit.Default)
            .CombineLatest
                (
                    _coMSettingsModel.TryGetStudentGenderByViewPort((TelnoRen.Model.Interfaces.ViewPort)viewPort),
                    _coMSettingsModel.TryGetStudentWeightByViewPort((TelnoRen.Model.Interfaces.ViewPort)viewPort),
                    settingsChanged.StartWith(Unit.Default),
                    (_, gender, weight,_ ) =>
                    {
                        return CalculateCenterOfMass(viewPort, kinematic, gender, weight);
                    }
                )
            .Do(com => _cachedCom[viewPort] = com);
    }

    /// <summary>
    /// Gets the current cached center of mass for a ViewPort.
    /// </summary>
    public Length3? GetCurrentCenterOfMass(ViewPort viewPort)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, nameof(CenterOfMassService));
        
        _cachedCom.TryGetValue(viewPort, out var com);
        return com;
    }

    /// <summary>
    /// Clears the cache for a specific ViewPort.
    /// </summary>
    public void ClearCache(ViewPort viewPort)
    {
        _cachedCom.TryRemove(viewPort, out _);
        Log.Video.Debug($"COM cache cleared for {viewPort}");
    }

    /// <summary>
    /// Clears all cached center of mass calculations.
    /// </summary>
    public void ClearAllCaches()
    {
        _cachedCom.Clear();
        Log.Video.Debug("All COM caches cleared");
    }

    /// <summary>
    /// Calculates center of mass immediately (synchronous).
    /// </summary>
    public Length3? CalculateCenterOfMassNow(ViewPort viewPort, IKinematicVM kinematic)
    {
        ObjectDisposedException.ThrowIf(_isDisposed, nameof(CenterOfMassService));
        
        // Reads the current Value of the same setting sources the stream combines, so the result
        // does not wait for an emission.
        var gender = _coMSettingsModel.TryGetStudentGenderByViewPort((TelnoRen.Model.Interfaces.ViewPort)viewPort).Value;
        var weight = _coMSettingsModel.TryGetStudentWeightByViewPort((TelnoRen.Model.Interfaces.ViewPort)viewPort).Value;
        
        var com = CalculateCenterOfMass(viewPort, kinematic, gender, weight);
        _cachedCom[viewPort] = com;
        return com;
    }

    private Length3? CalculateCenterOfMass(
        ViewPort viewPort,
        IKinematicVM kinematic,
        GenderEnum? gender,
        UnitsNet.Mass? weight
    )
    {
        try
        {
            // When Joints is null the comparison is false, so this check passes and the loop below
            // substitutes an empty dictionary.
            if (!kinematic.IsValid || kinematic.Joints?.Count == 0)
            {
                Log.Video.Trace($"COM calculation skipped for {viewPort} - kinematic not valid or no joints");
                return null;
            }

            if (!gender.HasValue || !weight.HasValue)
            {
                Log.Video.Trace($"COM calculation skipped for {viewPort} - missing settings. Gender: {gender?.ToString() ?? "null"}, Weight: {weight?.Kilograms.ToString("F1") ?? "null"}kg");
                return null;
            }

            // Keypoints without a position are kept as null entries rather than dropped, and
            // coordinates are narrowed from double to float for Vector3.
            var joints = new Dictionary<Halpe26Keypoint, Vector3?>();
            foreach (var kvp in kinematic.Joints ?? new Dictionary<Halpe26Keypoint, IJointVM>())
            {
                if (kvp.Value.Position is { } pos)
                {
                    var v = pos;
                    joints[kvp.Key] = new Vector3((float)v.X, (float)v.Y, (float)v.Z);
                }
                else
                {
                    joints[kvp.Key] = null;
                }
            }

            // Weight is passed in kilograms, and the returned components are read as meters when
            // building the Length3 below.
            var com = _centerOfMassModel.Calculate(
                joints,
                [], // No angles for now
                weight.Value.Kilograms,
                gender.Value);
            
            if (com is not { } value)
            {
                return null;
            }
            
            return new Length3(
                UnitsNet.Length.FromMeters(value.X),
                UnitsNet.Length.FromMeters(value.Y),
                UnitsNet.Length.FromMeters(value.Z));
        }
        catch (Exception ex)
        {
            // Any exception, including one from the model, becomes a logged null result, so a
            // stream subscriber receives null and never an OnError from this calculation.
            Log.Video.Error(ex, $"COM service calculation failed for {viewPort}");
            return null;
        }
    }

    public void Dispose()
    {
        // Repeat calls return early, so the disposables group is disposed only once.
        if (_isDisposed) return;
        _isDisposed = true;
        
        _disposables.Dispose();
        _cachedCom.Clear();
    }
}

/*
 * Keeps one cached trajectory per joint for the live model visualization. InitializeTrajectory
 * creates or reuses a joint's cache and returns its observable of lines. AddTrajectoryPoint feeds
 * points only to joints that have already been initialized. RemoveTrajectory disposes a joint's
 * cache and removes it. The cache expiration span comes from saved GUI settings through a
 * subscription, and each new cache takes the value current when it is created.
 */
using System.Collections.Frozen;
using System.Reactive.Disposables;

using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Components;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.MotionCatalyst.DomainModel.Types;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Capture;

using MelraLin.Utils.Types.Extensions;
using MotionCatalyst.Settings;

using MelraLin.Utils;

namespace TelnoRen.Model.Analysis.DataVisuals.MotionCapture;

/// <summary>
/// Encapsulation of all operations related to the motion capture trajectory that renders 
/// in the model visualization in the DataVisualization panel.
/// </summary>
public sealed class MotionCaptureJointTrajectoryLiveModel : IMotionCaptureJointTrajectoryLiveModel
{
    /// <summary>
    /// Holds the settings subscription. Dispose releases only this; per-joint caches are disposed
    /// through RemoveTrajectory.
    /// </summary>
    private readonly CompositeDisposable _cds = new();

    private readonly Dictionary<Halpe26Keypoint, JointTrajectoryWithCache> _jointTrajectories = new();

    public MotionCaptureJointTrajectoryLiveModel(
        ICurrentCaptureParametersModel currentCaptureParametersModel,
        ISettingsModel settingsModel)
    {
        ArgumentNullException.ThrowIfNull(currentCaptureParametersModel);
        ArgumentNullException.ThrowIfNull(settingsModel);

        settingsModel.Gui.GetSavedObservable()
            .Subscribe(guiSettings =>
            {
                // The saved milliseconds value is converted by ms(). Only caches created after a
                // save use the new span, and until the first emission the field keeps its default
                // of zero.
                _cacheExpirationTime = guiSettings.MoCapJointTraceSpanMilliseconds.ms();
            })
            .AddTo(_cds);
    }


    private TimeSpan _cacheExpirationTime;


    #region IMotionCaptureJointTrajectoryLiveModel

    public void AddTrajectoryPoint(Halpe26Keypoint joint, Point3D point)
    {
        // Points for a joint without an initialized trajectory are silently ignored.
        if (_jointTrajectories.TryGetValue(joint, out var jointTrajectory))
        {
            jointTrajectory.AddPoint(point);
        }
    }


    public IObservable<Line[]> InitializeTrajectory(Halpe26Keypoint joint)
    {
        // Repeated calls for the same joint return the observable of the same cache.
        if (_jointTrajectories.TryGetValue(joint, out var jointTrajectory))
        {
            return jointTrajectory.GetTrajectoryObservable();
        }
        else
        {
            jointTrajectory = new JointTrajectoryWithCache(_cacheExpirationTime);

            _jointTrajectories.Add(joint, jointTrajectory);

            return jointTrajectory.GetTrajectoryObservable();
        }
    }


    public void RemoveTrajectory(Halpe26Keypoint joint)
    {
        if (_jointTrajectories.TryGetValue(joint, out var jotw))
        {
            jotw.Dispose();
        }

        // Removing a joint that is not present does nothing.
        _jointTrajectories.Remove(joint);
    }


    public void Dispose()
    {
        _cds?.Dispose();
    }

    #endregion IMotionCaptureJointTrajectoryLiveModel
}

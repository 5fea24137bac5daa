/*
 * Draws the path a joint has taken while the JointTrace tool toggles joints in and out of
 * _selectedJointsToShowTrace. Adding a joint subscribes to the trajectory stream from
 * _motionCaptureJointTrajectoryModel. Each emission reaches UpdateVisual on the UI dispatcher,
 * which creates the joint's CombinedLinesVisual3D on the first batch and replaces its lines
 * afterwards. When the model is a live model, UpdateJointTraceVisualsLive, run from UpdateVisuals,
 * feeds it the current position of every selected joint. Removing a joint disposes its
 * subscription, deletes its visual and, for a live model, drops its stored trajectory.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media.Media3D;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Components;
using MelraLin.MotionCatalyst.DomainModel.Types;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
using TelnoRen.ViewModel.Extensions;

using Halpe26Keypoint = MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose.Halpe26Keypoint;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

public sealed partial class SkeletonDataVisualsVM
{
    private void InitializeJointTraces()
    {
        _selectedJointsToShowTrace.CollectionChanged += OnJointTraceCollectionChanged;
    }

    private void ClearJointTrace()
    {
        _selectedJointsToShowTrace.Clear();
    }

    private void OnJointTraceCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Unlike angles and lines, no update pass follows here; trace visuals change only through
        // their subscriptions.
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add when e.NewItems != null:
                foreach (var item in e.NewItems.OfType<Halpe26Keypoint>())
                {
                    AddJointTrace(item);
                }

                break;
            case NotifyCollectionChangedAction.Remove:
                if (e.OldItems != null)
                {
                    foreach (var item in e.OldItems.OfType<Halpe26Keypoint>())
                    {
                        RemoveJointTrace(item);
                    }
                }

                break;
            case NotifyCollectionChangedAction.Reset:
                {
                    // Explicitly remove all CombinedLinesVisual3D from _visualCollection to match the dictionaries.
                    // (Removing from the dictionaries alone does not remove the visuals we map to from the visual
                    //  collection)
                    var toRemove = _visualCollection.OfType<CombinedLinesVisual3D>().ToList();
                    _visualCollection.RemoveAll(visual => toRemove.Contains(visual));
                    // Disposing the subscriptions stops further UpdateVisual calls, which would
                    // otherwise recreate a visual for a cleared joint.
                    foreach (var item in _jointTraceTrajectoryObservables.Values)
                    {
                        item.Dispose();
                    }

                    _jointTraceTrajectoryObservables.Clear();
                    _jointTrajectoryVisuals.Clear();
                    break;
                }
            case NotifyCollectionChangedAction.Replace:
                throw new ArgumentOutOfRangeException(nameof(e.Action), $"State not handled: {NotifyCollectionChangedAction.Replace}");
            case NotifyCollectionChangedAction.Move:
                throw new ArgumentOutOfRangeException(nameof(e.Action), $"State not handled: {NotifyCollectionChangedAction.Move}");
            default:
                throw new ArgumentOutOfRangeException(nameof(e.Action));
        }
    }

    private void AddJointTrace(Halpe26Keypoint joint)
    {
        // Already subscribed
        if (_jointTraceTrajectoryObservables.ContainsKey(joint))
        {
            return;
        }

        // Joints that are unmapped or have a null SkeletonJointVisual3D get no trace, and
        // RemoveJointTrace tolerates that.
        if (!_skeletonJoints.TryGetValue(joint, out var visual))
        {
            return;
        }

        if (visual is null)
        {
            return;
        }

        visual.IsSelected = true;
        // The subscription is keyed by joint, so RemoveJointTrace, Reset and Dispose can end it.
        IDisposable disposable = _motionCaptureJointTrajectoryModel.InitializeTrajectory(joint)
            .ObserveLatestOn(_schedulers.UiDispatcher)
            .Subscribe(onNext: trajectoryLines => UpdateVisual(joint, trajectoryLines));

        _jointTraceTrajectoryObservables.Add(joint, disposable);
    }

    private void RemoveJointTrace(Halpe26Keypoint joint)
    {
        if (_skeletonJoints.TryGetValue(joint, out var visual))
        {
            if (visual is not null)
            {
                visual.IsSelected = false;
            }
        }

        // RemoveTrajectory exists only on the live model interface, so other trajectory models
        // skip this step.
        if (_motionCaptureJointTrajectoryModel is IMotionCaptureJointTrajectoryLiveModel motionCaptureJointTrajectoryLiveModel)
        {
            motionCaptureJointTrajectoryLiveModel.RemoveTrajectory(joint);
        }

        // Nothing to dispose if AddJointTrace skipped this joint, for example when it was unmapped
        // or its visual was null, or when the joint was already removed.
        if (_jointTraceTrajectoryObservables.TryGetValue(joint, out var disposable))
        {
            disposable.Dispose();
        }

        _jointTraceTrajectoryObservables.Remove(joint);
        if (_jointTrajectoryVisuals.TryGetValue(joint, out var lines))
        {
            _visualCollection.Remove(lines);
        }

        _jointTrajectoryVisuals.Remove(joint);
        // When called from the collection's Remove event, the joint is already gone and this does
        // nothing. When called from UpdateJointTraceVisualsLive, it raises a Remove event that
        // runs this method once more, and that run finds nothing left to dispose or remove.
        _selectedJointsToShowTrace.Remove(joint);
    }

    private void UpdateVisual(Halpe26Keypoint joint, Line[] trajectoryLines)
    {
        if (!_jointTrajectoryVisuals.TryGetValue(joint, out var visual))
        {
            // The visual is created lazily on the first batch of lines, using the camera position
            // for this view's camera angle.
            var position1 = DataVisualUtils.GetCameraPosition(_identifier.CameraAngle);
            visual = new CombinedLinesVisual3D(Kinematic.VisualScale, position1)
            {
                JointName = SkeletonJointVisual3D.FormatJointName(joint),
                Lines = trajectoryLines,
            };

            _jointTrajectoryVisuals.Add(joint, visual);
            _visualCollection.Add(visual);
        }
        else
        {
            visual.Lines = trajectoryLines;
        }
    }

    private void UpdateJointTraceVisualsLive()
    {
        // Only live trajectory models are fed from here. Clean up selections whose joints have
        // disappeared and append the current position of every selected joint.
        if (_motionCaptureJointTrajectoryModel is not IMotionCaptureJointTrajectoryLiveModel liveModel)
        {
            return;
        }

        // Remove traces for joints that no longer exist
        var invalid = _selectedJointsToShowTrace.Where(joint => !_skeletonJoints.ContainsKey(joint)).ToList();
        // invalid is copied with ToList before RemoveJointTrace changes
        // _selectedJointsToShowTrace.
        foreach (var joint in invalid)
        {
            RemoveJointTrace(joint);
        }

        // Append the current position of each selected joint
        foreach (var joint in _selectedJointsToShowTrace)
        {
            var position = GetPosition(joint);
            // The origin means no position (see GetPosition), so no point is appended for that
            // joint this time.
            if (position != default)
            {
                var p3d = position.Adapt(); // Point3D -> MotionCatalyst Point3D
                liveModel.AddTrajectoryPoint(joint, p3d);
            }
        }
    }

    private void HandleMouseDownForJointTrace(Halpe26Keypoint joint)
    {
        // Same toggle as the angle tool: a selected joint is removed and an unselected one is
        // added.
        if (!_selectedJointsToShowTrace.Remove(joint))
        {
            _selectedJointsToShowTrace.Add(joint);
        }
    }
}

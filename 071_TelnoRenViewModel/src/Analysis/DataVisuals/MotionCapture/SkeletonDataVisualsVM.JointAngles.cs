/*
 * Shows an angle arc at each joint the user toggles with the JointAngle tool. Clicks add the
 * keypoint to or remove it from _selectedJointsToShowAngle. The collection's change events create
 * or delete a FastAngleArcVisual3D in _angleVisuals and _visualCollection and then call
 * UpdateJointAngleVisuals. That method also runs from UpdateVisuals: it drops unmapped joints and
 * re-centers each arc on its joint, with the positions of the joint's connected neighbours as the
 * arc points.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media.Media3D;
using Autofac;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Analysis.DataVisuals.MotionCapture;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
using TelnoRen.ViewModel.Extensions;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

public sealed partial class SkeletonDataVisualsVM
{
    private void InitializeJointAngles()
    {
        _selectedJointsToShowAngle.CollectionChanged += OnJointAngleCollectionChanged;
    }

    private void ClearJointAngles()
    {
        // Clear raises Reset, which removes every arc; joint highlights are not reset there.
        _selectedJointsToShowAngle.Clear();
    }

    private void UpdateJointAngleVisuals()
    {
        // ToList copies the unmapped joints first, so the collection is not changed while it is
        // being enumerated. Each Remove then raises an event that deletes the arc and re-enters
        // this method.
        var invalid = _selectedJointsToShowAngle.Where(joint => !_skeletonJoints.ContainsKey(joint)).ToList();
        foreach (var joint in invalid)
        {
            _selectedJointsToShowAngle.Remove(joint);
        }

        foreach (var (joint, arcVisual) in _angleVisuals)
        {
            var centroid = GetPosition(joint);
            var neighbors = GetNeighbors(joint);

            // An arc is hidden, not deleted, while its joint or any neighbour resolves to the
            // origin. A joint with no neighbours passes this check with an empty point set.
            if (centroid == default || neighbors.Any(v => v == default))
            {
                AddOrRemoveVisual(arcVisual, add: false);
                continue;
            }

            arcVisual.StartEdit();
            arcVisual.Center = centroid;
            arcVisual.Points = neighbors;
            arcVisual.EndEdit();
            AddOrRemoveVisual(arcVisual, add: true);
        }
    }

    private void OnJointAngleCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add when e.NewItems != null:
                foreach (var item in e.NewItems.OfType<Halpe26Keypoint>())
                {
                    CreateJointAngleVisual(item);
                }

                break;
            case NotifyCollectionChangedAction.Remove:
                if (e.OldItems != null)
                {
                    foreach (var item in e.OldItems.OfType<Halpe26Keypoint>())
                    {
                        RemoveJointAngleVisual(item);
                    }
                }

                break;
            case NotifyCollectionChangedAction.Reset:
                {
                    // Explicitly remove all FastAngleArcVisual3D from _visualCollection to match the dictionary.
                    // (Removing from the dictionary alone does not remove the visuals we map to from the visual
                    //  collection)
                    var toRemove = _visualCollection.OfType<FastAngleArcVisual3D>().ToList();
                    _visualCollection.RemoveAll(visual => toRemove.Contains(visual));
                    _angleVisuals.Clear();
                    break;
                }
            case NotifyCollectionChangedAction.Replace:
                throw new ArgumentOutOfRangeException(nameof(e.Action), $"State not handled: {NotifyCollectionChangedAction.Replace}");
            case NotifyCollectionChangedAction.Move:
                throw new ArgumentOutOfRangeException(nameof(e.Action), $"State not handled: {NotifyCollectionChangedAction.Move}");
            default:
                throw new ArgumentOutOfRangeException(nameof(e.Action));
        }

        UpdateJointAngleVisuals();
    }

    private void CreateJointAngleVisual(Halpe26Keypoint joint)
    {
        if (_skeletonJoints.TryGetValue(joint, out var visual) && visual is not null)
        {
            visual.IsSelected = true;
        }

        // The label text comes from SkeletonJointVisual3D.FormatJointName, and the font size is
        // set to the current VisualScale at once.
        var arcVisual = new FastAngleArcVisual3D(Kinematic.VisualScale, _identifier.CameraAngle) { JointName = SkeletonJointVisual3D.FormatJointName(joint) };
        arcVisual.UpdateFontSize(Kinematic.VisualScale);
        _angleVisuals.TryAdd(joint, arcVisual);
        _visualCollection.Add(arcVisual);
    }

    private void RemoveJointAngleVisual(Halpe26Keypoint joint)
    {
        if (_skeletonJoints.TryGetValue(joint, out var visual) && visual is not null)
        {
            visual.IsSelected = false;
        }

        // The indexer throws KeyNotFoundException if the joint has no arc.
        _visualCollection.Remove(_angleVisuals[joint]);
        _angleVisuals.Remove(joint);
    }

    private void HandleMouseDownForJointAngle(Halpe26Keypoint joint)
    {
        // Toggle: Remove returns false when the joint is not selected, so the joint is added
        // instead.
        if (!_selectedJointsToShowAngle.Remove(joint))
        {
            _selectedJointsToShowAngle.Add(joint);
        }
    }
}

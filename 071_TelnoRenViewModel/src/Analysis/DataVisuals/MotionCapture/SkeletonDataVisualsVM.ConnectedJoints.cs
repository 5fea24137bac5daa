/*
 * Lets the user link two skeleton joints with a line while the ConnectJoints tool is active. A
 * first click on a joint marks it as pending, a second click on another joint adds the pair to
 * _selectedJointsToShowLine, and a click on the same joint cancels the pick. The collection's
 * change events drive everything else: they create, remove or wipe ConnectJointsLineVisual3D
 * objects and keep _connectedJointsVisuals and _visualCollection in step. Each event then calls
 * UpdateConnectedJointVisuals, which drops pairs whose joints are no longer mapped and moves each
 * line to its joints' current positions. Joints in a pair are highlighted through IsSelected on
 * their SkeletonJointVisual3D.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media.Media3D;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture.Components;
using MelraLin.Utils.Extensions;
using TelnoRen.Model.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Model.Interfaces.Analysis.DataVisuals.MotionCapture;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture.Custom3DVisuals;
using TelnoRen.ViewModel.Extensions;
using Halpe26Keypoint = MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose.Halpe26Keypoint;

namespace TelnoRen.ViewModel.Analysis.DataVisuals.MotionCapture;

public sealed partial class SkeletonDataVisualsVM
{
    private void InitializeConnectedJoints()
    {
        _selectedJointsToShowLine.CollectionChanged += OnConnectedJointLinesCollectionChanged;
        // Any ActiveTool change clears a half-finished pick; the subscription lives in _cds and is
        // disposed with the view model.
        _motionCaptureToolsMenuModel.ActiveTool.Subscribe(HandleActiveToolChange).AddTo(_cds);
    }

    private void ClearConnectedJoints()
    {
        // Clear raises a Reset event, so OnConnectedJointLinesCollectionChanged removes every line
        // visual; joint highlights are not reset there.
        _selectedJointsToShowLine.Clear();
    }

    private void HandleActiveToolChange(MotionCaptureToolsEnum activeTool)
    {
        // Staying in or switching to ConnectJoints keeps any pending first joint.
        if (activeTool == MotionCaptureToolsEnum.ConnectJoints)
        {
            return;
        }

        if (_currentSelectedJoint is null)
        {
            return;
        }

        // The pending joint may be unmapped by now; it was mapped when picked through
        // HandleMouseDownForConnectedJoints.
        if (_skeletonJoints.TryGetValue(_currentSelectedJoint.Value, out var joint) && joint is not null)
        {
            joint.IsSelected = false;
        }

        _currentSelectedJoint = null;
    }

    private void OnConnectedJointLinesCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Replace and Move are rejected; this collection is only added to, removed from and
        // cleared in the code here.
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add when e.NewItems != null:
                foreach (var connectedJoints in e.NewItems.OfType<ConnectedJointsStruct>())
                {
                    CreateConnectedJointVisual(connectedJoints);
                }

                break;
            case NotifyCollectionChangedAction.Remove:
                if (e.OldItems != null)
                {
                    foreach (var connectedJoints in e.OldItems.OfType<ConnectedJointsStruct>())
                    {
                        RemoveConnectedJointVisual(connectedJoints);
                    }
                }

                break;
            case NotifyCollectionChangedAction.Reset:
                {
                    // Explicitly remove all ConnectJointsLineVisual3D from _visualCollection to match the dictionary.
                    // (Removing from the dictionary alone does not remove the visuals we map to from the visual
                    //  collection)
                    var toRemove = _visualCollection.OfType<ConnectJointsLineVisual3D>().ToList();
                    _visualCollection.RemoveAll(visual => toRemove.Contains(visual));
                    _connectedJointsVisuals.Clear();
                    break;
                }
            case NotifyCollectionChangedAction.Replace:
                throw new ArgumentOutOfRangeException(nameof(e.Action), $"State not handled: {NotifyCollectionChangedAction.Replace}");
            case NotifyCollectionChangedAction.Move:
                throw new ArgumentOutOfRangeException(nameof(e.Action), $"State not handled: {NotifyCollectionChangedAction.Move}");
            default:
                throw new ArgumentOutOfRangeException(nameof(e.Action));
        }

        // Runs after every add, remove or reset, so new lines get positions at once and pairs with
        // missing joints are dropped.
        UpdateConnectedJointVisuals();
    }

    private void CreateConnectedJointVisual(ConnectedJointsStruct connectedJoints)
    {
        // Highlights both ends before building the line. GetPosition below throws
        // IndexOutOfRangeException if either joint is missing from Kinematic.Joints, and returns
        // the origin for None or for a joint without a position.
        SetJointSelection(connectedJoints, isSelected: true);

        var position1 = GetPosition(connectedJoints.Joint1);
        var position2 = GetPosition(connectedJoints.Joint2);

        var visual = new ConnectJointsLineVisual3D(connectedJoints, position1, position2, Kinematic.VisualScale);
        // The line visual raises this event to ask for its own removal, which goes through
        // HandleRemoveConnectedJointsLines.
        visual.RemoveConnectedJointsLinesRequested += HandleRemoveConnectedJointsLines;
        // TryAdd keeps the first visual for a duplicate pair, and the second visual is not added
        // to the collection.
        if (!_connectedJointsVisuals.TryAdd(connectedJoints, visual))
        {
            return;
        }
        _visualCollection.Add(visual);
    }

    private void HandleRemoveConnectedJointsLines(ConnectedJointsStruct connectedJoints)
    {
        // Expects the pair to have a visual, because the dictionary indexer below throws
        // KeyNotFoundException otherwise.
        SetJointSelection(connectedJoints, isSelected: false);
        // Removes the visual, then the pair from _selectedJointsToShowLine.
        _visualCollection.Remove(_connectedJointsVisuals[connectedJoints]);
        _connectedJointsVisuals.Remove(connectedJoints);
        // This Remove raises a Remove event, so RemoveConnectedJointVisual runs for the pair and
        // finds no visual left, and then UpdateConnectedJointVisuals runs.
        _selectedJointsToShowLine.Remove(connectedJoints);
    }

    private void RemoveConnectedJointVisual(ConnectedJointsStruct connectedJoints)
    {
        SetJointSelection(connectedJoints, isSelected: false);
        // A pair may have no visual here if its visual was already removed.
        if (_connectedJointsVisuals.TryGetValue(connectedJoints, out var visual))
        {
            _visualCollection.Remove(visual);
            _connectedJointsVisuals.Remove(connectedJoints);
        }
    }

    private void HandleMouseDownForConnectedJoints(Halpe26Keypoint joint)
    {
        // Clicks on joints without a mapped SkeletonJointVisual3D are ignored.
        if (!_skeletonJoints.TryGetValue(joint, out var visual) || visual is null)
        {
            return;
        }

        // First click: remember the joint and highlight it.
        if (_currentSelectedJoint is null)
        {
            _currentSelectedJoint = joint;
            visual.IsSelected = true;
            return;
        }

        // Clicking the pending joint again cancels the pick.
        if (_currentSelectedJoint.Equals(joint))
        {
            _currentSelectedJoint = null;
            visual.IsSelected = false;
            return;
        }
        // Second click on another joint: a pick of joint A then joint B gives the pair {Joint1 =
        // A, Joint2 = B}. The Add event creates the line and highlights B, and the pending slot is
        // emptied for the next pair.
        _selectedJointsToShowLine.Add(new ConnectedJointsStruct { Joint1 = _currentSelectedJoint.Value, Joint2 = joint });
        _currentSelectedJoint = null;
    }

    private void SetJointSelection(ConnectedJointsStruct connectedJoints, bool isSelected)
    {
        if (_skeletonJoints.TryGetValue(connectedJoints.Joint1, out var joint1) && joint1 is not null)
        {
            joint1.IsSelected = isSelected;
        }

        if (_skeletonJoints.TryGetValue(connectedJoints.Joint2, out var joint2) && joint2 is not null)
        {
            joint2.IsSelected = isSelected;
        }
    }

    private void UpdateConnectedJointVisuals()
    {
        // With no pairs and no visuals there is nothing to validate or position.
        if (_selectedJointsToShowLine.Count == 0 && _connectedJointsVisuals.Count == 0)
        {
            return;
        }

        // Invalid pairs are gathered first and removed after the loop, because removing from the
        // ObservableCollection while enumerating it would throw. The list is only created once an
        // invalid pair is found.
        List<ConnectedJointsStruct>? invalidJoints = null;
        foreach (var connectedJoint in _selectedJointsToShowLine)
        {
            if (_skeletonJoints.ContainsKey(connectedJoint.Joint1) && _skeletonJoints.ContainsKey(connectedJoint.Joint2))
            {
                continue;
            }

            invalidJoints ??= [];
            invalidJoints.Add(connectedJoint);
        }

        if (invalidJoints is not null)
        {
            foreach (var connectedJoint in invalidJoints)
            {
                // Each removal raises a Remove event, which deletes the pair's line and calls this
                // method again.
                _selectedJointsToShowLine.Remove(connectedJoint);
            }
        }

        foreach (var (connectedJoint, visual) in _connectedJointsVisuals)
        {
            var position1 = GetPosition(connectedJoint.Joint1);
            var position2 = GetPosition(connectedJoint.Joint2);

            // default is the origin, which GetPosition returns for None or for a joint with no
            // position. Such a line is taken out of _visualCollection but kept in
            // _connectedJointsVisuals, so a later pass with valid positions adds it back. A joint
            // lying exactly at the origin is hidden the same way.
            if (position1 == default || position2 == default)
            {
                AddOrRemoveVisual(visual, add: false);
                continue;
            }

            visual.StartEdit();
            visual.Point1 = position1;
            visual.Point2 = position2;
            visual.EndEdit();
            AddOrRemoveVisual(visual, add: true);
        }
    }
}

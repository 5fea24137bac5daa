/*
 * Pairs an OnMouseDown call with a MouseDownTriggered event that carries a Halpe26Keypoint.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.PersonPose;

using System;

namespace TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals.MotionCapture;

public interface IVisual3DMouseDownEvent
{
    event Action<Halpe26Keypoint> MouseDownTriggered;
    void OnMouseDown();
}

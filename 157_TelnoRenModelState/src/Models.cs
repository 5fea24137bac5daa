/*
 * Declares the delegate signatures and enums in the state namespace: two state enums, plus
 * callback shapes for screen capture changes, filter and session mode changes, work session start
 * and end, take loading into a viewport, interaction state, and the addition, opening, readiness
 * and deletion of takes, clubs, sessions, students and student groups.
 */
using System.Collections.Generic;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Common;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.Model.State
{
    public delegate void ScreenCaptureStateChangedDelegate(ScreenCaptureStateEnum currentScreenCaptureState);

    public delegate void TakeAdded(ITake take, ISession session);

    public delegate void ClubAdded(ITake take, IClub club);

    public delegate void SessionAdded(ISession session, IStudent student);

    public delegate void StudentAdded(IStudent student, IInstructor instructor);

    public delegate void TakeOpening(ITake take, ISession session);

    public delegate void TakeReadyForPlayback(ITake take, ISession session);

    /// <summary>
    /// Only two playback states exist, so any value is either Playing or Paused.
    /// </summary>
    public enum PlaybackStateEnum
    {
        Playing,
        Paused,
    }

    public delegate void FilterChanged(List<SearchFilter> filters);

    public delegate void SessionModeChanged(SessionType type);

    public delegate void WorkSessionStarted();

    public delegate void WorkSessionEnding();

    public delegate void DeletingStudent();

    public delegate void DeletingSession();

    public delegate void DeletingTake();

    public delegate void DeletingClub();

    /// <summary>
    /// Pairs the target ViewPort with the take being loaded into it.
    /// </summary>
    public delegate void TakeLoadDelegate(ViewPort viewPort, ITake take);

    /// <summary>
    /// Captured, Free and Commenting are the only interaction states a listener can receive.
    /// </summary>
    public enum InteractionStateEnum
    {
        Captured,
        Free,
        Commenting,
    }

    public delegate void InteractionStateDelgate(InteractionStateEnum student);

    public delegate void TakeDeleted(ITake take, ISession session);

    public delegate void ClubDeleted(IClub club);

    public delegate void StudentGroupAdded(IStudentGroup studentGroup);

    public delegate void StudentGroupDeleted(IStudentGroup student, IInstructor instructor);

    /// <summary>
    /// Carries a list of integers alongside the deleted student and instructor; SessionDeleted
    /// below has the same shape.
    /// </summary>
    public delegate void StudentDeleted(IStudent student, IInstructor instructor, List<int> takes);

    public delegate void SessionDeleted(ISession session, IStudent student, List<int> takesToDelete);
}

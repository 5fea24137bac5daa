/*
 * Records the active student, student group and session type at the moment Snapshot is called.
 * Later changes in the active student service do not change a context that has already been taken.
 */
using MelraLin.DomainModel.Session;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Capture;

/// <summary>
/// A snapshot of the student a recording was captured for.
/// </summary>
public sealed record CaptureStudentContext(
    Student? Student,
    StudentGroup? StudentGroup,
    SessionTypeEnum SessionType
)
{
    public static CaptureStudentContext Snapshot(IActiveStudentService activeStudentService)
    {
        return new CaptureStudentContext(
            activeStudentService.ActiveStudent,
            activeStudentService.ActiveStudentGroup,
            activeStudentService.CurrentSessionType
            );
    }
}

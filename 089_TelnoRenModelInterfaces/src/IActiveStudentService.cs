/*
 * Contract for tracking the active student, student group, instructor, session and club. Each of
 * these, except the club, has a change event. Sessions are created asynchronously from a
 * caller-supplied factory, and student sessions are fetched or created within the active group's
 * session. The group methods step through the group's students and report the outcome as a bool.
 */
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.DomainModel.Entities.Golf;
using MelraLin.MotionCatalyst.DomainModel.Entities.Sessions;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.DomainModel.Session;

namespace TelnoRen.Model.Interfaces {
    public interface IActiveStudentService: IDisposable {
        SessionTypeEnum CurrentSessionType { get; set; }

        event Action<Student> ActiveStudentChanged;

        event Action<int> ActiveInstructorChanged;

        Student? ActiveStudent { get; }

        StudentGroup? ActiveStudentGroup { get; }

        int ActiveInstructorId { get; set; }

        MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession ActiveSession { get; set; }

        event Action<MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession?> ActiveSessionChanged;

        event Action<StudentGroup?> ActiveStudentGroupChanged;

        /// <summary>
        /// The returned task yields a SessionStudent for the given student and session type.
        /// </summary>
        Task<SessionStudent> GetOrCreateStudentSessionInActiveGroupSession(Student activeStudent, SessionTypeEnum sessionType);

        /// <summary>
        /// The caller supplies a function that builds a session from the IScDbContext it is handed.
        /// </summary>
        Task<MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession> CreateActiveSessionAsync(Func<IScDbContext, MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession> createSession);

        IReadOnlyList<MelraLin.MotionCatalyst.DomainModel.Entities.Sessions.ISession> GetSessionsInUse();

        Club ActiveClub { get; set; }

        /// <summary>
        /// endSession defaults to true when the caller omits it.
        /// </summary>
        void ChangeActiveStudent(int studentId, bool endSession = true);

        void Clear();

        void ChangeActiveStudentGroup(int groupID);

        bool CheckNextStudentOnCurrentGroup();

        bool NextStudentOnCurrentGroup();
    }
}

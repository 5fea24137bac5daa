/*
 * Imports students and their videos from a JC database file into the current database, under one
 * instructor. Initialize reads the file once and flattens it into one work item per video, each
 * carrying a newly built Student. ProcessWorkItemAsync matches that student by full name against
 * the instructor's existing students and adds it if absent. It then imports the video through
 * PersistenceModel, reporting progress via UpdateItemProgress. OnCancel undoes the import by
 * deleting the takes in ProcessedItems, then any students and sessions left empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.Persistence.Export.JC;
using TelnoRen.Model.Windows.Persistence.Export.JC;
using MotionCatalyst.Logging;


namespace TelnoRen.Model.Windows.DatabaseTools
{
    public sealed class JCDatabaseImportWorker : TelnoRen.Model.DatabaseTools.DatabaseWorker<JCDatabaseImportWorker.WorkItem, Take>, IDatabaseImportWorker
    {
        private readonly int _instructorId;

        private readonly IUnitOfWork _unitOfWork;

        private readonly FileInfo _database;

        /// <summary>
        /// Sport under which every imported video is filed.
        /// </summary>
        private readonly SportEnum _sportId;

        private readonly PersistenceModel _persistenceModel;

        /// <summary>
        /// One video to import, plus the Student built for its owner. All videos of one JC student
        /// share the same Student instance.
        /// </summary>
        public struct WorkItem
        {
            public int InstructorId { get; set; }
            public MelraLin.MotionCatalyst.DomainModel.Entities.Students.Student Student { get; set; }
            public JCVideo Video { get; set; }
        }

        public JCDatabaseImportWorker(PersistenceModel persistenceModel, int instructorId, FileInfo database, SportEnum sportId, IUnitOfWork unitOfWork) : base(false)
        {
            _instructorId = instructorId;
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
            _database = database ?? throw new ArgumentNullException(nameof(database));
            _sportId = sportId;
            _persistenceModel = persistenceModel ?? throw new ArgumentNullException(nameof(persistenceModel));
        }

        public override void Initialize()
        {
            try
            {
                var jcVideoImportHelper = new JCVideoImportHelper();
                IEnumerable<JCStudent> jcStudents = jcVideoImportHelper.GetJCStudentsAndVideos(_database.FullName);

                var workItems = new List<WorkItem>();

                foreach (JCStudent jcStudent in jcStudents)
                {
                    // Builds a detached Student from the JC record. BirthYear and Handicap are not
                    // mapped and are set to empty strings, and the JC comment is stored in
                    // Address3.
                    var student = new MelraLin.MotionCatalyst.DomainModel.Entities.Students.Student
                    {
                        FirstName = jcStudent.FirstName,
                        LastName = jcStudent.LastName,
                        BirthYear = string.Empty,
                        Handicap = string.Empty,
                        Phone = jcStudent.Phone,
                        Email = jcStudent.Email,
                        Handedness = (jcStudent.LeftHanded ? MelraLin.MotionCatalyst.DomainModel.Protocol.Handedness.Left : MelraLin.MotionCatalyst.DomainModel.Protocol.Handedness.Right),
                        Address = jcStudent.Address,
                        Address2 = jcStudent.Address2,
                        Address3 = jcStudent.Comment
                    };
                    workItems.AddRange(jcStudent.Videos.Select(video => new WorkItem { InstructorId = _instructorId, Student = student, Video = video }));
                    // WorkItems is reassigned the same growing list on each pass, so after the
                    // loop it holds every video of every student.
                    WorkItems = workItems;
                }
            }
            catch (Exception e)
            {
                // A read failure does not throw. It leaves the worker with an empty item list and
                // a user-facing notification, and base.Initialize still runs afterwards.
                Log.Collect.Error(e, "An error occured while trying to parse the JC database");
                WorkItems = new List<WorkItem>();
                SendErrorNotification("An unfortunate error occured while trying to read from the JC database.");
            }

            base.Initialize();
        }

        protected override async Task<Take> ProcessWorkItemAsync(WorkItem item)
        {
            var stud = item.Student;
            await _unitOfWork.DoAsync(context =>
            {
                // Looks for a student of this instructor with the same full name, so several
                // videos of one person share one stored student; the first match wins. If none is
                // found, stud becomes null here and is replaced just below.
                stud = context.GetStudents(_instructorId).FirstOrDefault(s => (s.FullName == item.Student.FullName));
                if (stud == null)
                {
                    stud = item.Student;
                    context.AddStudentToInstructor(_instructorId, stud);
                }
            });
            // Imports with the resolved student, which is either the stored match or the newly
            // added one.
            return await _persistenceModel.ImportJCVideoToDatabaseAsync(stud, item.Video, _sportId, UpdateItemProgress).ConfigureAwait(false);
        }

        protected override void OnCancel()
        {
            _unitOfWork.Do(ctx =>
            {
                var studentsToCheck = new List<MelraLin.MotionCatalyst.DomainModel.Entities.Students.Student>();
                // Takes are deleted first and their students collected without duplicates, so the
                // take counts checked below already exclude the deleted takes.
                foreach (var take in ProcessedItems)
                {
                    if (take?.Session?.Student != null)
                    {
                        var student = take.Session.Student;
                        Log.VM.Debug("Deleting take: " + take.Id + " from student: " + student);
                        if (!studentsToCheck.Contains(student))
                            studentsToCheck.Add(student);
                        ctx.DeleteTake(take.Id, true);
                    }
                }

                foreach (var student in studentsToCheck)
                {
                    // A student is removed only once no takes remain. This also applies to a
                    // student that existed before the import if all its takes came from it.
                    if (ctx.GetTakesCountForStudent(student.Id) == 0)
                        ctx.DeleteStudent(student.Id);
                }

                // Sessions are cleared last, after their takes and students are gone.
                ctx.DeleteEmptySessions();
            });
        }
    }
}

/*
 * Imports students and their videos from a V1 database file into the current database, under one
 * instructor. Initialize reads the file once, turns each V1 student into a Student (splitting the
 * single name field and parsing the text handedness flag), and flattens the result into one work
 * item per video. ProcessWorkItemAsync reuses a stored student with the same full name, or adds
 * the new one. It then imports the video through PersistenceModel, reporting progress via
 * UpdateItemProgress. OnCancel deletes the takes in ProcessedItems, then any students and sessions
 * left empty.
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
using TelnoRen.Model.Persistence.Export.V1;
using TelnoRen.Model.Windows.Persistence.Export.V1;
using MotionCatalyst.Logging;
using V1VideoImportHelper = TelnoRen.Model.Windows.Persistence.Export.V1.V1VideoImportHelper;


namespace TelnoRen.Model.Windows.DatabaseTools
{
    public sealed class V1DatabaseImportWorker : TelnoRen.Model.DatabaseTools.DatabaseWorker<V1DatabaseImportWorker.WorkItem, Take>, IDatabaseImportWorker
    {
        private readonly int _instructorId;

        private readonly IUnitOfWork _unitOfWork;

        private readonly FileInfo _database;

        /// <summary>
        /// Sport under which every imported video is filed.
        /// </summary>
        private readonly SportEnum _sportId;

        private readonly PersistenceModel _persistenceModel;

        public V1DatabaseImportWorker(PersistenceModel persistenceModel, int instructorId, FileInfo database, SportEnum sportId, IUnitOfWork unitOfWork) : base(false)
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
                var v1VideoImportHelper = new V1VideoImportHelper();
                IEnumerable<V1Student> v1Students = v1VideoImportHelper.GetV1StudentsAndVideos(_database.FullName);

                var workItems = new List<WorkItem>();

                foreach (V1Student v1Student in v1Students)
                {
                    // The name is split at the first space only: X Y Z gives first name X and last
                    // name Y Z. A name with no space goes entirely into FirstName, with LastName
                    // left empty.
                    string[] nameParts = v1Student.Name.Split(new[] { ' ' }, 2);
                    var firstName = string.Empty;
                    var lastName = string.Empty;
                    if (nameParts.Length > 1)
                    {
                        firstName = nameParts[0];
                        lastName = nameParts[1];
                    }
                    else
                    {
                        firstName = v1Student.Name;
                    }

                    // LeftHanded is stored as text. Only a value that parses to 1 means
                    // left-handed; 0, an empty string, null or non-numeric text all leave 0 and
                    // give Right.
                    int.TryParse(v1Student.LeftHanded, out int leftHanded);
                    bool studLeftHanded = leftHanded == 1;
                    // BirthYear and Handicap are not mapped and are set to empty strings. Address1
                    // goes to Address and Notes2 to Address3.
                    var student = new MelraLin.MotionCatalyst.DomainModel.Entities.Students.Student
                    {
                        FirstName = firstName,
                        LastName = lastName,
                        BirthYear = string.Empty,
                        Handicap = string.Empty,
                        Phone = v1Student.Phone,
                        Email = v1Student.Email,
                        Handedness = (studLeftHanded ? MelraLin.MotionCatalyst.DomainModel.Protocol.Handedness.Left : MelraLin.MotionCatalyst.DomainModel.Protocol.Handedness.Right),
                        Address = v1Student.Address1,
                        Address2 = v1Student.Address2,
                        Address3 = v1Student.Notes2,
                    };
                    // Every video of this V1 student gets the same Student instance, so all of
                    // them resolve to one stored student.
                    workItems.AddRange(v1Student.Videos.Select(video => new WorkItem
                    {
                        InstructorId = _instructorId,
                        Student = student,
                        Video = video,
                    }));
                    // WorkItems is reassigned the same growing list on each pass, so after the
                    // loop it holds every video of every student.
                    WorkItems = workItems;
                }
            }
            catch (Exception e)
            {
                // A parse failure does not throw. It is logged, the worker is left with no items,
                // the user is notified, and base.Initialize still runs below.
                Log.Collect.Error(e, "An error occurred while trying to parse the V1 database");
                WorkItems = new List<WorkItem>();
                SendErrorNotification("An unfortunate error occurred while trying to read from the V1 database.");
            }
            base.Initialize();
        }

        protected override async Task<Take> ProcessWorkItemAsync(WorkItem item)
        {
            var stud = item.Student;
            await _unitOfWork.DoAsync(context =>
            {
                // Matches on the built student's full name among this instructor's students. Since
                // all videos of one V1 student share one Student instance, the first item adds it
                // and later items can find it here.
                var existingStud = context.GetStudents(_instructorId).FirstOrDefault(s => (s.FullName == stud.FullName));
                if (existingStud == null)
                {
                    stud = item.Student;
                    context.AddStudentToInstructor(_instructorId, stud);
                }
                else
                {
                    // Using the stored entity rather than the detached one links the imported take
                    // to the existing student.
                    stud = existingStud;
                }
            });
            // Imports the video for the resolved student; the returned take is what OnCancel later
            // finds in ProcessedItems.
            return await _persistenceModel.ImportV1VideoToDatabaseAsync(stud, item.Video, _sportId, UpdateItemProgress).ConfigureAwait(false);
        }

        protected override void OnCancel()
        {
            _unitOfWork.Do(ctx =>
            {
                var studentsToCheck = new List<MelraLin.MotionCatalyst.DomainModel.Entities.Students.Student>();
                // Takes are deleted first and their students collected once each, so the take
                // counts checked below already exclude the deleted takes.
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
                    // A student is removed only when no takes remain. This also covers a student
                    // that existed before the import if all its takes came from it.
                    if (ctx.GetTakesCountForStudent(student.Id) == 0)
                        ctx.DeleteStudent(student.Id);
                }

                // Runs last, so sessions emptied by the take deletions above are removed too.
                ctx.DeleteEmptySessions();
            });
        }

        /// <summary>
        /// One V1 video to import, paired with the Student built for its owner.
        /// </summary>
        public struct WorkItem
        {
            public int InstructorId { get; set; }
            public MelraLin.MotionCatalyst.DomainModel.Entities.Students.Student Student { get; set; }
            public V1Video Video { get; set; }
        }
    }
}

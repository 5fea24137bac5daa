/*
 * Imports a batch of files into the database through the persistence model and can undo that
 * import on cancel. The constructor turns each non-null path into a FileInfo work item, and the
 * base worker hands each item to OnProcessWorkItem. Files ending in ".take" are imported as takes;
 * every other file is imported as video for the given student and session. OnCancel walks the
 * processed takes, deletes them, then detaches students left with no takes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.DatabaseTools
{
    public class DatabaseImportWorker : DatabaseWorker<FileInfo, ITake>, IDatabaseImportWorker
    {
        private readonly IInstructor _instructor;
        private readonly IStudent _student;
        private readonly ISession _session;
        private readonly PersistenceModel _persistenceModel;

        public DatabaseImportWorker(PersistenceModel persistenceModel, IInstructor instructor, IStudent student, ISession session, IEnumerable<string> importFilePaths)
        {
            if (persistenceModel == null) throw new ArgumentNullException("persistenceModel");
            if (instructor == null) throw new ArgumentNullException("instructor");
            if (importFilePaths == null) throw new ArgumentNullException("importFilePaths");

            _instructor = instructor;
            _student = student;
            _session = session;
            _persistenceModel = persistenceModel;

            // The query is deferred, so the FileInfo objects are created whenever WorkItems is
            // enumerated.
            WorkItems = importFilePaths
                .Where(a => a != null)
                .Select(a => new FileInfo(a));
        }

        protected override ITake OnProcessWorkItem(FileInfo item)
        {
            // A path with no parent directory, such as a drive root, yields null instead of being
            // imported.
            if (item.Directory == null) return null;

            // The comparison is exact and case-sensitive, so ".TAKE" falls through to the video
            // branch.
            if (item.Extension == ".take")
            {
                return _persistenceModel.ImportTakeToDatabase(_instructor, item.FullName);
            }
            else
            {
                // Student and session are checked here rather than in the constructor, so a batch
                // of only take files may pass null for both.
                if (_student == null) throw new ArgumentNullException("_student");
                if (_session == null) throw new ArgumentNullException("_session");

                return _persistenceModel.ImportVideoToDatabase(_instructor, _student, _session, item.FullName);
            }
        }

        protected override void OnCancel()
        {
            // If a student was added to an instructor BD because their import file was selected
            // then Cancelling needs to delete that student from the instructor BD

            List<IStudent> studentsToRemoveFromInstructor = new List<IStudent>();

            foreach (ITake take in ProcessedItems)
            {
                if (take != null && take.Session != null && take.Session.Student != null)
                {
                    var student = take.Session.Student;
                    Log.VM.Debug("Deleting take: " + take.id + " from student: " + student);
                    // Each student is queued once, even when several of their takes were imported.
                    if (!studentsToRemoveFromInstructor.Contains(student)) studentsToRemoveFromInstructor.Add(student);
                    _persistenceModel.Database.Repository.DeleteTake(take);
                }
            }

            foreach (var student in studentsToRemoveFromInstructor)
            {
                // A student keeps their place if any session still holds takes, for example from
                // an earlier import; a null Sessions list means removal.
                if (student.Sessions != null && student.Sessions.Any(session => session.Takes.Count > 0)) continue;
                
                _persistenceModel.Database.Repository.DeleteStudentFromInstructor(_instructor, student);
            }
        }
    }
}

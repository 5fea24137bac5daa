/*
 * Imports take files and videos into the database as work items of a DatabaseWorker, and undoes
 * the import on cancel. One constructor collects every .take file found recursively under the
 * given directories, and the other takes explicit file paths. Each item is routed by extension:
 * .take files are imported for the instructor, and anything else is imported as a video for the
 * student and sport, with progress reported through UpdateItemProgress. On cancel, the takes
 * already processed are deleted, then students left with no takes and any empty sessions are
 * removed.
 */
using System.Data;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Entities.Students;
using MelraLin.MotionCatalyst.DomainModel.Entities.Takes;
using MotionCatalyst.Logging;
using TelnoRen.Model.Entities.Sessions;
using TelnoRen.Model.Entities.Students;
using TelnoRen.Model.Entities.Takes;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Persistence.DB;

namespace TelnoRen.Model.DatabaseTools;

public sealed class DatabaseImportWorker :
    DatabaseWorker<FileInfo, Take>,
    IDatabaseImportWorker
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly int _instructorId;
    private readonly Student _student;
    private readonly SportEnum _sportIdForVideos;
    private readonly PersistenceModel _persistenceModel;

    public DatabaseImportWorker(PersistenceModel persistenceModel, IUnitOfWork unitOfWork, int instructorId, Student student, SportEnum sportIdForVideos, IEnumerable<DirectoryInfo> importDirectoriesPath):
        base(false)
    {
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _instructorId = instructorId;
        _student = student;
        _sportIdForVideos = sportIdForVideos;
        _persistenceModel = persistenceModel ?? throw new ArgumentNullException(nameof(persistenceModel));

        ArgumentNullException.ThrowIfNull(importDirectoriesPath, nameof(importDirectoriesPath));

        var filesToProcess = new List<FileInfo>();

        // Directories are scanned here in the constructor, so files added later are not picked up,
        // and a missing directory makes the constructor throw.
        foreach (var importDirectory in importDirectoriesPath)
        {
            filesToProcess
                .AddRange(importDirectory.EnumerateFiles("*.take", SearchOption.AllDirectories)
                    .Select(a => new FileInfo(a.FullName)));
        }

        WorkItems = filesToProcess;
    }

    public DatabaseImportWorker(PersistenceModel persistenceModel, IUnitOfWork unitOfWork, int instructorId, Student student, SportEnum sportIdForVideos,
        IEnumerable<string> importFilePaths):
        base(false)
    {
        _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        _instructorId = instructorId;
        _student = student;
        _sportIdForVideos = sportIdForVideos;
        _persistenceModel = persistenceModel ?? throw new ArgumentNullException(nameof(persistenceModel));

        // Null paths are dropped; the query is deferred, so the FileInfo objects are built only
        // when WorkItems is enumerated.
        WorkItems = importFilePaths.Where(a => a != null).Select(a => new FileInfo(a));
    }

    /// <summary>
    /// Items without a directory yield null instead of a take. The extension test is
    /// case-sensitive, so 'clip.TAKE' goes down the video path.
    /// </summary>
    protected override async Task<Take> ProcessWorkItemAsync(FileInfo item)
    {
        if (item.Directory == null)
            return null;

        if (item.Extension == ".take")
            return _persistenceModel.ImportTakeToDatabase(_instructorId, item);
        
        return await _persistenceModel.ImportVideoToDatabaseAsync(_student, item.FullName, 
            _sportIdForVideos, UpdateItemProgress).ConfigureAwait(false);
    }

    /// <summary>
    /// Students are gathered while their takes are deleted, so each one is checked only once, after
    /// all its takes are gone. Each check reads a fresh copy through TryGetStudent instead of using
    /// the object held by the take.
    /// </summary>
    protected override void OnCancel()
    {
        // build a list
        List<Student> studentsToCheck = [];

        // remove any takes created
        foreach (var take in ProcessedItems)
        {
            // Null takes and takes without a session or student are not deleted.
            if (take?.Session?.Student != null)
            {
                var student = take.Session.Student;

                Log.VM.Debug("Deleting take: " + take.Id + " from student: " + student);

                if (!studentsToCheck.Contains(student))
                {
                    studentsToCheck.Add(student);
                }

                _unitOfWork.Do(db => db.DeleteTake(take.Id));
            }
        }

        // clean-up any students that have no sessions with takes
        foreach (var student in studentsToCheck)
        {
            _unitOfWork.Do(db =>
            {
                // get a copy of the student from the database
                var s = db.TryGetStudent(student.Id);

                if (s == null)
                    return;

                // no sessions?
                if (!s.Sessions.Any(session => session.Takes.Count > 0))
                {
                    db.DeleteStudent(student.Id);
                }
            });
        }

        // Runs last, after takes and students are removed, so sessions emptied by those deletions
        // are cleared too.
        _unitOfWork.Do(ctx => ctx.DeleteEmptySessions());
    }
}

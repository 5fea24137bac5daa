namespace TelnoRen.Model.Tasks.Contents;

using System;
using System.Threading.Tasks;
using DatabaseTools;
using Interfaces;
using Interfaces.Content;
using Interfaces.Persistence.DB;
using Interfaces.State;
using MelraLin.MotionCatalyst.DomainModel.Content;
using Installation.Info;
using Persistence.DB;

/// <summary>
/// Downloads a recording (.take file) and automatically imports it to the database.
/// </summary>
/// <remarks>
/// <strong>Workflow:</strong> Download .take → Import to database via <see cref="DatabaseImportWorker"/>.
/// </remarks>
public sealed class DownloadableRecordingTask : DownloadableContentBaseTask
{
    private IActiveStudentService _activeStudentService;
    private IDbRepository _dbRepository;
    private PersistenceModel _persistenceModel;
    private ISportActivityModel _sportActivityModel;

    public DownloadableRecordingTask(DownloadableRecordingItem content, IApplicationPaths applicationPaths, IActiveStudentService activeStudentService, IDbRepository repository, PersistenceModel persistenceModel, ISportActivityModel sportActivityModel, IDownloadableContentService downloadableContentService)
        : base(content, applicationPaths, downloadableContentService)
    {
        _activeStudentService = activeStudentService;
        _dbRepository = repository;
        _persistenceModel = persistenceModel;
        _sportActivityModel = sportActivityModel;
    }

    public override TaskType Type => TaskType.RecordingFileTransfer;

    /// <summary>
    /// Imports the downloaded .take file to the database after successful download.
    /// </summary>
    /// <remarks>
    /// Reports "Importing recording" status, imports the file at DownloadFilePath without
    /// student assignment, then reports "Recording imported".
    /// </remarks>
    protected override async Task PostDownloadAsync()
    {
        // The first status message covers only the import step; the download has already finished
        // by the time this method runs.
        ChangeStatus("Importing recording");

        // The downloaded file is imported with no student assigned, and nothing is added to the
        // view stack or announced. The worker is disposed as soon as the run ends.
        using (var worker = new DatabaseImportWorker(_persistenceModel, _dbRepository, _activeStudentService.ActiveInstructorId, null, _sportActivityModel.Sport.Value, new[] { DownloadFilePath }))
        {
            // ConfigureAwait(false) means the final status change may run on a thread-pool thread
            // rather than the caller's context. If the import throws, that final status is never
            // reported.
            await worker.RunAsync().ConfigureAwait(false);
        }

        ChangeStatus("Recording imported");
    }
}

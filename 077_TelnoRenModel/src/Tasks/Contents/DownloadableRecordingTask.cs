/*
 * Downloads a recording through the downloadable-content base task, then imports the downloaded
 * file into the database. The import uses the current instructor and selected sport and attaches
 * no student. PostDownloadAsync is the step that runs the import, and it sets the status text
 * before and after it. If the import throws, the "Recording imported" status is never set.
 */
using System.Threading.Tasks;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Content;
using TelnoRen.Installation.Info;
using TelnoRen.Model.DatabaseTools;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Content;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Persistence.DB;

namespace TelnoRen.Model.Tasks.Contents;

public sealed class DownloadableRecordingTask : DownloadableContentBaseTask
{
    private readonly IActiveStudentService _activeStudentService;
    private readonly IUnitOfWork _unitOfWork;
    private readonly PersistenceModel _persistenceModel;
	private readonly ISportActivityModel _sportActivityModel;

	public DownloadableRecordingTask(DownloadableRecordingItem content, IApplicationPaths applicationPaths, IActiveStudentService activeStudentService, IUnitOfWork unitOfWork, PersistenceModel persistenceModel, ISportActivityModel sportActivityModel, IDownloadableContentService downloadableContentService)
        : base(content, applicationPaths, downloadableContentService)
    {
        // These dependencies are stored without null checks, so a missing one only shows up when
        // PostDownloadAsync runs the import.
        _activeStudentService = activeStudentService;
        _unitOfWork = unitOfWork;
        _persistenceModel = persistenceModel;
		_sportActivityModel = sportActivityModel;
	}

    public override TaskType Type => TaskType.DownloadRecording;

    protected override async Task PostDownloadAsync()
    {
        ChangeStatus("Importing recording");

        using (var worker = new DatabaseImportWorker(_persistenceModel, _unitOfWork, _activeStudentService.ActiveInstructorId, null, _sportActivityModel.Sport.Value, new[] { DownloadFilePath }))
        {
            // Because of ConfigureAwait(false), the code after the await may run on a pool thread
            // instead of the caller's context. That code includes disposing the worker and the
            // final status change.
            await worker.RunAsync().ConfigureAwait(false);
        }
        ChangeStatus("Recording imported");
    }
}

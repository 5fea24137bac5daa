/*
 * Wraps the downloadable content service for sample recordings: it reads the current offer and
 * count, decides whether to promote the download, and queues one download task per available
 * recording. Each task receives the repository, persistence, student and sport activity
 * collaborators held here, which this class passes on without using itself.
 */
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Content;
using TelnoRen.Model.Interfaces.Persistence.DB;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.Tasks.Contents;
using MelraLin.MotionCatalyst.DomainModel.Content;
using TelnoRen.Model.State;

namespace TelnoRen.Model.Content
{
    public class DownloadableRecordingModel : IDownloadableRecordingModel
    {
        private readonly IApplicationPaths _applicationPaths;
        private readonly IActiveStudentService _activeStudentService;
        private readonly IDbRepository _repository;
        private readonly PersistenceModel _persistenceModel;
        private readonly ISportActivityModel _sportActivityModel;
        private readonly TaskModel _taskModel;
        private readonly IDownloadableContentService _contentService;
        private readonly ISettingsModel _settingsModel;

        public DownloadableRecordingModel(IApplicationPaths applicationPaths, IActiveStudentService activeStudentService,
            IDbRepository repository, PersistenceModel persistenceModel, ISportActivityModel sportActivityModel, TaskModel taskModel,
            IDownloadableContentService contentService, ISettingsModel settingsModel)
        {
            _applicationPaths = applicationPaths;
            _activeStudentService = activeStudentService;
            _repository = repository;
            _persistenceModel = persistenceModel;
            _sportActivityModel = sportActivityModel;
            _taskModel = taskModel;
            _contentService = contentService;
            _settingsModel = settingsModel;
        }

        public async Task<DownloadableRecordingResult.RecordingOffer?> GetCurrentPromo()
        {
            // Fetches the full recordings listing and keeps only its offer; a null listing yields
            // null.
            var result = await _contentService.GetRecordings().ConfigureAwait(false);
            return result?.Offer;
        }

        public Task<int> CountAvailableRecordings()
        {
            return _contentService.CountDownloadableRecordings();
        }

        public async Task DownloadContents()
        {
            try
            {
                var result = await _contentService.GetRecordings().ConfigureAwait(false);
                // Returns quietly when the listing is null or empty, so no task is queued.
                if (result == null || result.Items.Count == 0)
                {
                    Log.Model.Info("No downloadable content available.");
                    return;
                }
                foreach (var item in result.Items)
                {
                    // All recordings share the listing's SasUri. Tasks are only registered with
                    // the task model, not returned, so callers find them there.
                    var task = new DownloadableRecordingTask(new DownloadableRecordingItem(item.Name, result.SasUri, item.Path),
                        _applicationPaths, _activeStudentService, _repository, _persistenceModel, _sportActivityModel, _contentService);

                    _taskModel.AddTask(task);
                }
            }
            catch (Exception e)
            {
                // Any exception from the fetch or from building tasks is logged and swallowed;
                // tasks already queued stay queued.
                Log.Model.Error(e, "Failed");
            }
        }
        
        public async Task<bool> CheckShouldPromote()
        {
            // The count is fetched even when the settings already rule promotion out.
            var count = await CountAvailableRecordings().ConfigureAwait(false);
            // Promotes only when the onboarding guide is hidden, the promotion setting is on and
            // at least one recording is available; for example, a count of 0 gives false whatever
            // the settings.
            return !_settingsModel.General.ShowOnboardingGuide && _settingsModel.General.ShowPromoteDownloadableRecording && count > 0;       
        }
    }
}

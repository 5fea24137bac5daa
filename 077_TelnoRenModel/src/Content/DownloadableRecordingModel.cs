/*
 * Works with the downloadable recordings that the content service offers. It reads the current
 * promotional offer, counts what is available, and queues one DownloadableRecordingTask per
 * recording on the task model. Each task receives the persistence, student and sport services it
 * needs. CheckShouldPromote combines the count with two general settings to decide whether to
 * promote the downloads.
 */
using MelraLin.MotionCatalyst.Contexts.Interfaces.Persistence;
using MelraLin.MotionCatalyst.DomainModel.Content;
using MotionCatalyst.Logging;
using MotionCatalyst.Settings;
using TelnoRen.Installation.Info;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Content;
using TelnoRen.Model.Interfaces.State;
using TelnoRen.Model.Persistence.DB;
using TelnoRen.Model.State;
using TelnoRen.Model.Tasks.Contents;

namespace TelnoRen.Model.Content;

public class DownloadableRecordingModel : IDownloadableRecordingModel
{
    private IApplicationPaths _applicationPaths;
    private IActiveStudentService _activeStudentService;
    private IUnitOfWork _unitOfWork;
    private PersistenceModel _persistenceModel;
    private ISportActivityModel _sportActivityModel;
    private TaskModel _taskModel;
    private IDownloadableContentService _contentService;
    private ISettingsModel _settingsModel; 
    
    public DownloadableRecordingModel(IApplicationPaths applicationPaths,
        IActiveStudentService activeStudentService,
        IUnitOfWork unitOfWork,
        PersistenceModel persistenceModel,
        ISportActivityModel sportActivityModel,
        TaskModel taskModel,
        IDownloadableContentService contentService,
        ISettingsModel settingsModel)
    { 
        _applicationPaths = applicationPaths;
        _activeStudentService = activeStudentService;
        _unitOfWork = unitOfWork;
        _persistenceModel = persistenceModel;
        _sportActivityModel = sportActivityModel;
        _taskModel = taskModel;
        _contentService = contentService;
        _settingsModel = settingsModel;
    }

    /// <summary>
    /// Returns null when the service gives no result. Service exceptions are not caught here,
    /// unlike in the count and download methods.
    /// </summary>
    public async Task<DownloadableRecordingResult.RecordingOffer> GetCurrentPromo()
    {
        DownloadableRecordingResult result = await _contentService.GetRecordings().ConfigureAwait(false);

        if (result is not null)
        {
            return result.Offer;
        }

        return null;
    }

    /// <summary>
    /// Failures are logged as warnings and reported as zero, so CheckShouldPromote treats an
    /// unreachable service as having nothing to offer.
    /// </summary>
    public async Task<int> CountAvailableRecordings()
    {
        try
        {
            return await _contentService.CountDownloadableRecordings().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.Model.Warn(ex, "Could not count the downloadable recordings; treating it as none");
            return 0;
        }
    }

    /// <summary>
    /// Fetches the list afresh rather than reusing GetCurrentPromo's result, and every item shares
    /// the list's SasUri. Errors are logged and swallowed, so tasks queued before a failure stay
    /// queued and the caller is not told.
    /// </summary>
    public async Task DownloadContents()
    {
        try
        {
            var contents = await _contentService.GetRecordings().ConfigureAwait(false);

            if (contents == null || contents.Items.Count == 0)
            {
                Log.Model.Info("No downloadable content available.");
                return;
            }

            foreach (var item in contents.Items)
            {
                var task = new DownloadableRecordingTask(
                    new DownloadableRecordingItem(item.Name, contents.SasUri, item.Path),
                    _applicationPaths,
                    _activeStudentService,
                    _unitOfWork,
                    _persistenceModel,
                    _sportActivityModel,
                    _contentService
                    );

                _taskModel.AddTask(task);
            }
        }
        catch (Exception ex)
        {
            Log.Model.Error(ex, "Failed");
        }
    }

    /// <summary>
    /// True only when the onboarding guide is off, the promote setting is on and at least one
    /// recording is available. The count is fetched first, even when the settings alone would give
    /// false.
    /// </summary>
    public async Task<bool> CheckShouldPromote()
    {
        int availableRecordings = await CountAvailableRecordings().ConfigureAwait(false);
        
        return !_settingsModel.General.ShowOnboardingGuide 
            && _settingsModel.General.ShowPromoteDownloadableRecording
            && availableRecordings > 0;
    }
}

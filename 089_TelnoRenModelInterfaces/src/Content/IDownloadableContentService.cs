/*
 * Fetches downloadable recordings and their count, and provider components for a required version,
 * and refreshes a SAS URI, which may come back null.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;
using MelraLin.MotionCatalyst.DomainModel.Content;

namespace TelnoRen.Model.Interfaces.Content;

public interface IDownloadableContentService
{
    Task<DownloadableRecordingResult> GetRecordings();
    Task<int> CountDownloadableRecordings();
    Task<string?> RefreshSasUri(string sasUri);
    Task<DownloadableComponentResult> GetExecutionProviderComponents(ExecutionProviderEnum provider, string requiredComponentVersion);
}

/*
 * Gives the current promotion if any, counts recordings, downloads contents and decides whether to
 * promote.
 */
using MelraLin.MotionCatalyst.DomainModel.Content;

namespace TelnoRen.Model.Interfaces.Content;

public interface IDownloadableRecordingModel
{
    Task<DownloadableRecordingResult.RecordingOffer?> GetCurrentPromo();

    Task<int> CountAvailableRecordings();

    Task DownloadContents();

    Task<bool> CheckShouldPromote();
}

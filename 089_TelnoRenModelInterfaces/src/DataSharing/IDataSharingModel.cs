/*
 * Reports the next run time, quota state, uploadable takes as int lists per key, and consent and
 * collect status.
 */
namespace TelnoRen.Model.Interfaces.DataSharing;

public interface IDataSharingModel
{
    Task<DateTime> GetNextExecutionTime();

    Task<bool> CheckQuotaExceeded();

    Task<Dictionary<string, List<int>>> GetAvailableTakesForUpload();

    bool CheckShouldAskForConsent();

    bool IsCollectActivated();
}

/*
 * Uploads one take file, with optional cancellation.
 */
namespace TelnoRen.Model.Interfaces.DataSharing;

public interface IDataSharingUploadModel
{
    Task UploadTakeAsync(FileInfo takeFile, CancellationToken cancellationToken = default);
}

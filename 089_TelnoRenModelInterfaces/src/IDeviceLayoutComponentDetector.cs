/*
 * Lists layout entry IDs to detect, and detects asynchronously for one given ID.
 */
namespace TelnoRen.Model.Interfaces {
    public interface IDeviceLayoutComponentDetector: IDisposable {
        IEnumerable<Guid> LayoutEntriesToDetect { get; }
        Task DetectDeviceAndUpdateLayout(Guid layoutIdToDetect);
    }
}

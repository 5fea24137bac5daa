/*
 * Disposable model exposing device setups as an observable stream of values.
 */
using TelnoRen.Model.Setup;

namespace TelnoRen.Model.Capture.BusinessLogic
{
    public interface IDeviceSetupModel : IDisposable
    {
        IObservable<DeviceSetup> Setup { get; }
    }
}

/*
 * Sends a fake shot asynchronously.
 */
using System.Threading.Tasks;

namespace MelraLin.Collect.Core.LaunchMonitor {
    public interface ILaunchMonitorReceiverFake {
        Task SendFakeShot();
    }
}

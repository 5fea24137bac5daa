/*
 * Busy state: a change event, a task for the busy period, and a write-only searching flag.
 */
using System.Threading.Tasks;

namespace TelnoRen.Model.Interfaces;

public interface ISystemBusyStateModel
{
    event Action<bool> BusyChanged;
    Task BusyTask { get; }
    bool IsSearching { set; }
}

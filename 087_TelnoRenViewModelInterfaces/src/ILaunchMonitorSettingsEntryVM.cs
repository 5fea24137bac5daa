/*
 * Contract for a ReactiveUI launch monitor entry with a fixed name and type and settable
 * selectable, connected and visible flags.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using ReactiveUI;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ILaunchMonitorSettingsEntryVM : IReactiveObject
    {
        string Name { get; }
        bool IsSelectable { get; set; }
        bool IsConnected { get; set; }
        LaunchMonitorType Type { get; }
        bool IsVisible { get; set; }
    }
}

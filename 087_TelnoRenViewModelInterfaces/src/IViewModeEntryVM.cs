/*
 * One view mode entry with read-only enabled and visibility flags.
 */
using MotionCatalyst.Settings.Gui;

namespace TelnoRen.ViewModel.Interfaces;

public interface IViewModeEntryVM : IDisposable
{
    ViewMode ViewMode { get; }
    bool IsEnabled { get; }
    bool Visibility { get; }
}

/*
 * One view mode option, with read-only flags for enabled and visibility.
 */
using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MotionCatalyst.Settings.Gui;
using System;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface IViewModeEntryVM : IDisposable
    {
        ViewMode ViewMode { get; }
        bool IsEnabled { get; }
        bool Visibility { get; }
    }
}

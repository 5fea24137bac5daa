/*
 * Describes one launch monitor in a settings list as a disposable reactive object. Its name, type,
 * identifier, selectability, visibility and error state are get-only. IsChecked is the only
 * settable member.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.DomainModel.Collect.LaunchMonitor;
using ReactiveUI;
using System;


namespace TelnoRen.ViewModel.Interfaces.Settings.Hardware
{
    public interface ILaunchMonitorSettingsEntryVM : IReactiveObject, IDisposable
    {
        string Name { get; }

        bool IsSelectable { get; }

        LaunchMonitorTypeEnum Type { get; }

        bool IsVisible { get; }

        bool IsChecked { get; set; }

        LaunchMonitorIdentifier Identifier { get; }

        string Error { get; }

        bool HasError { get; }
    }
}

/*
 * Contract for a ReactiveUI, disposable view model of launch monitor settings: enable flags set by
 * the user and by the license, a read-only list of monitors with a settable selection, a trigger
 * delay in milliseconds, and a use-as-trigger option. Logo, options and warning visibility are
 * partly read-only, so the implementation computes them.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;

namespace TelnoRen.ViewModel.Interfaces
{
    public interface ILaunchMonitorSettingsVM : IReactiveObject, IDisposable
    {
        bool IsLaunchMonitorEnabled { get; set; }
        bool LicenseLaunchMonitorEnabled { get; set; }
        bool CanEnableLaunchMonitor { get; set; }
        bool ShowGaldaRioLogo { get; set; }
        /// <summary>
        /// The flags, the warning text and ShowWarning are get-only, so the view cannot set them
        /// and they change only through the implementation.
        /// </summary>
        bool ShowBriteTixLogo { get; }
        bool ShowLaunchMonitorOptions { get; }
        string Warning { get; }
        bool ShowWarning { get; }
        int TriggerDelayMs { get; set; }
        /// <summary>
        /// A ReadOnlyObservableCollection lets the view watch additions and removals while only the
        /// owner can change the list.
        /// </summary>
        ReadOnlyObservableCollection<ILaunchMonitorSettingsEntryVM> LaunchMonitorsList { get; }
        ILaunchMonitorSettingsEntryVM SelectedLaunchMonitor { get; set; }
        bool IsUseAsTriggerChecked { get; set; }
    }
}

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using DynamicData;
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Text;
using MelraLin.Utils.Extensions;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Design
{
    public class LaunchMonitorSettingsDesignVM : ReactiveObject, ILaunchMonitorSettingsVM
    {
        /// <summary>
        /// Assigned through Bind's out parameter in the constructor, which is allowed for a
        /// readonly field there. It mirrors _launchMonitorsSource while the subscription kept in
        /// _subscriptions is alive.
        /// </summary>
        private readonly ReadOnlyObservableCollection<ILaunchMonitorSettingsEntryVM> _launchMonitorsList;
        private readonly SourceList<ILaunchMonitorSettingsEntryVM> _launchMonitorsSource = new SourceList<ILaunchMonitorSettingsEntryVM>();
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public ReadOnlyObservableCollection<ILaunchMonitorSettingsEntryVM> LaunchMonitorsList => _launchMonitorsList;

        /// <summary>
        /// These are auto-properties, so setting them raises no change notification even though the
        /// class derives from ReactiveObject.
        /// </summary>
        public ILaunchMonitorSettingsEntryVM SelectedLaunchMonitor { get; set; }

        public bool LicenseLaunchMonitorEnabled { get; set; }
        public bool CanEnableLaunchMonitor { get; set; }
        public bool IsLaunchMonitorEnabled { get; set; }
        public bool IsUseAsTriggerChecked { get; set; }
        public bool ShowGaldaRioLogo { get; set; }
        public bool ShowBriteTixLogo { get; }
        public bool ShowLaunchMonitorOptions { get; set; }
        /// <summary>
        /// Fixed text, and ShowWarning is always true, so a bound view always has a warning to
        /// show.
        /// </summary>
        public string Warning => "Example warning";
        public bool ShowWarning => true;

        public int TriggerDelayMs { get; set; }

        public LaunchMonitorSettingsDesignVM()
        {
            LicenseLaunchMonitorEnabled = true;
            CanEnableLaunchMonitor = true;
            IsUseAsTriggerChecked = true;
            ShowGaldaRioLogo = true;
            ShowBriteTixLogo = false;
            ShowLaunchMonitorOptions = true;
            TriggerDelayMs = 1500;

            // Items are added before Connect, so the first change set from the connection already
            // holds every entry.
            foreach (var v in EnumExtensions.GetValues<LaunchMonitorType>().Where(v => v != LaunchMonitorType.None))
            {
                _launchMonitorsSource.Add(new LaunchMonitorSettingsDesignEntryVM(v));
            }

            // Subscribe starts the binding. Its handle goes into _subscriptions so Dispose can
            // stop it.
            _subscriptions.Add(_launchMonitorsSource.Connect().Bind(out _launchMonitorsList).Subscribe());
        }

        public class LaunchMonitorSettingsDesignEntryVM : ReactiveObject, ILaunchMonitorSettingsEntryVM
        {
            /// <summary>
            /// Every entry is selectable, connected and visible, and its name comes from
            /// GetStringValue on the type.
            /// </summary>
            public LaunchMonitorSettingsDesignEntryVM(LaunchMonitorType type)
            {
                Type = type;
                IsSelectable = true;
                IsConnected = true;
                IsVisible = true;
                Name = type.GetStringValue();
            }

            public string Name { get; set; }
            public bool IsSelectable { get; set; }
            public bool IsConnected { get; set; }
            public LaunchMonitorType Type { get; }
            public bool IsVisible { get; set; }
        }

        /// <summary>
        /// Stops the binding before disposing the list it reads from.
        /// </summary>
        public void Dispose()
        {
            _subscriptions.Dispose();
            _launchMonitorsSource.Dispose();
        }
    }
}

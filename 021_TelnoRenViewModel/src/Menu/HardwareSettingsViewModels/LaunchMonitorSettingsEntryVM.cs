/*
 * Holds one launch monitor type's row in the settings list: a display name plus connected,
 * selectable and visible flags, each raising change notifications. The type is fixed when the row
 * is built.
 */
using MelraLin.Collect.Core.LaunchMonitor;
using MelraLin.MotionCatalyst.DomainModel.Text;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.HardwareSettingsViewModels
{
    public class LaunchMonitorSettingsEntryVM : ReactiveObject, ILaunchMonitorSettingsEntryVM
    {
        private bool _isConnected;
        private bool _isSelectable;
        private bool _isVisible;
        private string _name;

        public LaunchMonitorSettingsEntryVM(LaunchMonitorType type)
        {
            Type = type;
            IsVisible = true;
            // A new row starts visible, with its name taken from the type's StringEnum value.
            // Connected and selectable start false.
            Name = StringEnum.GetStringValue(type);
        }

        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public bool IsConnected
        {
            get => _isConnected;
            set => this.RaiseAndSetIfChanged(ref _isConnected, value);
        }

        public bool IsSelectable
        {
            get => _isSelectable;
            set => this.RaiseAndSetIfChanged(ref _isSelectable, value);
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set { this.RaiseAndSetIfChanged(ref _isVisible, value); }
        }

        public LaunchMonitorType Type { get; }
    }
}

/*
 * Adds an Override flag to SettingDesignVM. Unlike the base class's auto-properties, this flag
 * notifies views when it changes.
 */
using MelraLin.Utils.Extensions;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Design
{
    public class SettingOpenDesignVM : SettingDesignVM, ISettingOverrideVM
    {

        bool _override;

        public SettingOpenDesignVM()
        {
        }

        public bool Override
        {
            get { return _override; }
            // RaiseAndSetIfChanged writes _override and raises PropertyChanged only when the new
            // value differs, so setting true twice notifies only once.
            set { this.RaiseAndSetIfChanged(ref _override, value); }
        }
    }
}

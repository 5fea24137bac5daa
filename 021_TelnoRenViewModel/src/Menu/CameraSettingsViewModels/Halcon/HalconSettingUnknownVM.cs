/*
 * Fallback view model for settings that match no typed case in the factory, exposing the raw value
 * as a plain object.
 */
using System.Reactive.Linq;
using MelraLin.Video.Halcon.Settings;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;

#nullable enable

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels.Halcon
{
#pragma warning disable 1591
    public class HalconSettingUnknownVM : HalconSettingVM, ISettingExValueObjectVM
    {
        private readonly HSetting _hSetting;

        public HalconSettingUnknownVM(HSetting hSetting) : base(hSetting)
        {
            _hSetting = hSetting;
        }

        public object Value
        {
            // An unreadable setting shows a placeholder string and leaves the raw value untouched.
            get => _hSetting.CanRead.Value ? _hSetting.RawValue.O : "???";
            set => _hSetting.RawValue.O = value;
        }

        /// <summary>
        /// The Value setter raises no change notification, so bindings pick up a new raw value only
        /// when this runs.
        /// </summary>
        protected void Invalidated()
        {
            RaisePropertyChanged(nameof(Value));
        }
    }
#pragma warning restore 1591
}

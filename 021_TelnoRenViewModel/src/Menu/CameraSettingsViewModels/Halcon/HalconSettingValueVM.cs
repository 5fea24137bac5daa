/*
 * Generic view model for a typed setting's value. The setting's Value stream, with nulls dropped,
 * feeds a bindable property, and the accessors log failures instead of throwing.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using MelraLin.Video.Halcon.Settings;
using MelraLin.WpfFramework.VM;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Services.Logging;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels.Halcon
{
    public class HalconSettingValueVM<T> : HalconSettingVM, ISettingValueVM<T>
    {
        private readonly HSetting<T> _setting;
        private readonly ObservableAsPropertyHelper<T> _value;

        public HalconSettingValueVM(HSetting<T> setting) : base(setting)
        {
            _setting = setting;
            // Nulls are filtered out, so the property keeps the last non-null value. A stream
            // error is logged and ends updates.
            _value = _setting.Value
                .Where((v) => (v != null))
                .Catch((Exception e) =>
                {
                    Log.VM.Error(e, "Error when retrieving the Value property");
                    return Observable.Empty<T>();
                })
                .ToProperty(this, x => x.Value);
        }

        public T Value
        {
            get
            {
                try
                {
                    // An unreadable setting or any exception yields default(T), such as 0 for long
                    // or null for string.
                    return _setting.CanRead.Value ? _value.Value : default(T)!;
                }
                catch (Exception e)
                {
                    Log.Present.Warn(e, FormattableString.Invariant($"Failed to get {_setting.Def.Key}"));
                }

                return default(T)!;
            }
            set
            {
                try
                {
                    // A null assignment is ignored. Otherwise the setting is enabled before the
                    // write, and a failure in either step is logged, not rethrown.
                    if (value == null)
                        return;

                    IsEnabled = true;
                    _setting.SetValue((T) value);
                }
                catch (Exception e)
                {
                    Log.Present.Warn(e, FormattableString.Invariant($"Failed to set {_setting.Def.Key} = {value}"));
                }
            }
        }

    }
}

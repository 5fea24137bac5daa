/*
 * Wraps an array-valued Halcon setting for the view. Reads mirror the setting's observable value
 * through a ReactiveUI property helper, and writes go straight to the setting's SetValue. Failures
 * in either direction are logged instead of being thrown to the binding.
 */
using System;
using System.Reactive.Linq;
using MelraLin.Video.Halcon.Settings;
using ReactiveUI;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels.Halcon
{
    public class HalconSettingArrayVM<T> : HalconSettingVM, ISettingArrayVM<T>
    {
        private readonly HSettingArray<T> _setting;
        private readonly ObservableAsPropertyHelper<T[]> _value;

        public HalconSettingArrayVM(HSettingArray<T> setting)
            : base(setting)
        {
            _setting = setting;

            // If the source stream faults, the error is logged and swapped for an empty stream, so
            // Value keeps its last array and the view does not crash.
            _value = setting.Value
                .Catch((Exception e) =>
                       {
                           Log.VM.Error(e, $"Error when retrieving the {nameof(Value)} property");
                           return Observable.Empty<T[]>();
                       })
                .ToProperty(this, x => x.Value);
        }

        public T[] Value
        {
            get
            {
                try
                {
                    return _value.Value;
                }
                catch (Exception e)
                {
                    Log.Present.Warn(e, $"Failed to get {_setting.Def.Key}");
                }
                return default(T[]);
            }
            // A failed set is only logged as a warning and is not rethrown to the caller.
            set
            {
                try
                {
                    _setting.SetValue(value);
                }
                catch (Exception e)
                {
                    Log.Present.Warn(e, $"Failed to set {_setting.Def.Key} = {value}");
                }                
            }
        }
    }
}

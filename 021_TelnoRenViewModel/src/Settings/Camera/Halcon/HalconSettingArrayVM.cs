/*
 * Mirrors an array setting's observable value into a bindable Value property. Reads return the
 * last array the stream emitted, and writes are passed to the setting's SetValue. Failures in
 * either direction are logged as warnings rather than thrown to the binding.
 */
using MelraLin.Video.Halcon.Settings;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System;
using System.Reactive;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon
{
    public class HalconSettingArrayVM<T> : HalconSettingVM, ISettingArrayVM<T>
    {
        private readonly HSettingArray<T> _setting;
        private readonly ObservableAsPropertyHelper<T[]> _value;

        public HalconSettingArrayVM(HSettingArray<T> setting)
            : base(setting)
        {
            _setting = setting;

            _value = _setting.Value
                .Catch((Exception e) =>
                       {
                           Log.VM.Error(e, "Error when retrieving the Value property");
                           // An error ends the stream quietly, so Value keeps its last array
                           // instead of faulting the view.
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
                catch (Exception exception)
                {
                    Log.Present.Warn(exception, "Failed to get {0}", _setting.Def.Key);
                }
                return default(T[]);
            }
            set
            {
                try
                {
                    // The property is not set locally; it changes only once the setting's stream
                    // emits the new array.
                    _setting.SetValue(value);
                }
                catch (Exception exception)
                {
                    Log.Present.Warn(exception, "Failed to set {0} = {1}", _setting.Def.Key, value);
                }
            }
        }
    }
}

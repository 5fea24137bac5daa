/*
 * Generic typed value view model for device settings. The value streams into a cached property,
 * and reads return it only while the setting is readable. Writes enable the setting before storing
 * the value, and failures are logged rather than thrown.
 */
using System;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Interfaces.Settings;
using MelraLin.Video.Halcon.Settings;
using MotionCatalyst.Logging;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;

public class HalconSettingValueVM<T> : HalconSettingVM, ISettingValueVM<T>
{
    #region Member Variables (Private) --------------------------------------------------------------
    private readonly HSetting<T> _setting;
    private readonly ObservableAsPropertyHelper<T> _value;

    #endregion

    #region Constructors ----------------------------------------------------------------------------

    public HalconSettingValueVM(HSetting<T> setting) : base(setting)
    {
        _setting = setting;

        // Null emissions are dropped; for value types such as double the check never filters
        // anything.
        _value = _setting.Value
            .Where(v => v != null)
            // ReSharper disable once ExplicitCallerInfoArgument
            .Catch((Exception e) =>
            {
                Log.VM.Error(e, "Error when retrieving the Value property");
                return Observable.Empty<T>();
            })
            .ToProperty(this, x => x.Value);
    }

    #endregion

    #region Properties implementing 'ISettingValueVM' ----------------------------------------------------

    public T Value
    {
        get
        {
            try
            {
                // An unreadable setting gives default(T), for example 0 for long or null for
                // string. A read that throws is logged and yields the same default.
                return _setting.CanRead.Value ? _value.Value : default(T);
            }
            catch (Exception e)
            {
                Log.Present.Warn(e, $"Failed to get {_setting.Def.Key}");
            }

            return default;
        }
        set
        {
            try
            {
                if (value == null) return;
                // Enabling comes first, so a failing SetValue still leaves the setting enabled;
                // the exception is only logged.
                IsEnabled = true;
                _setting.SetValue(value);
            }
            catch (Exception e)
            {
                Log.Present.Warn(e, $"Failed to set {_setting.Def.Key} = {value}");
            }
        }
    }

    #endregion
}

/*
 * Exposes an array-valued Halcon setting as a reactive property. Arrays pushed by the setting's
 * Value stream are cached in an ObservableAsPropertyHelper and read back through Value. Writes go
 * straight to SetValue. Read and write failures are logged and swallowed.
 */
using System;
using System.Reactive.Linq;
using MelraLin.Utils;
using MelraLin.Video.Halcon.Settings;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using TelnoRen.ViewModel.Interfaces.Settings;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;
#pragma warning disable CA1031

public class HalconSettingArrayVM<T> : HalconSettingVM, ISettingArrayVM<T>
{
    private readonly HSettingArray<T> _setting;
    private readonly ObservableAsPropertyHelper<T[]?> _value;

    public HalconSettingArrayVM(HSettingArray<T> setting) : base(setting)
    {
        _setting = setting;

        // An error in the stream is logged and replaced by an empty sequence. The stream then
        // ends, and Value keeps the last array it received.
        var valueStream = _setting.Value
                                  .Catch<T[]?, Exception>(
                                      e =>
                                      {
                                          Log.VM.Error(e, "Error when retrieving the Value property");
                                          return Observable.Empty<T[]?>();
                                      }
                                  );

        // Until the first emission the helper holds default, so Value reads null.
        _value = valueStream.ToProperty(this, x => x.Value);
    }

    public T[]? Value
    {
        get
        {
            try
            {
                return _value.Value;
            }
            catch (Exception ex)
            {
                Log.Present.Warn(ex, $"Failed to get {_setting.Def.Key}");
            }

            return null;
        }
        set
        {
            try
            {
                _setting.SetValue(value!);
            }
            catch (Exception ex)
            {
                Log.Present.Warn(ex, $"Failed to set {_setting.Def.Key} = {value}");
            }
        }
    }
}

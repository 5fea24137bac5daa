/*
 * Adds range metadata and a reset action to a double numeric setting. The setting's NumericRange
 * stream feeds four separate pipelines, one each for Default, Min, Max and Step. Each pipeline
 * maps the range to one field, logs and ends on error, and caches its result in an
 * ObservableAsPropertyHelper that the matching getter reads. ResetToDefaultValueCommand calls the
 * setting's own reset and logs any failure.
 */
using System;
using System.Reactive.Linq;
using MelraLin.Video.Halcon.Devices;
using MelraLin.Video.Halcon.Settings;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;

namespace TelnoRen.ViewModel.Settings.Camera.Halcon;
#pragma warning disable CA1031

public sealed class HalconSettingDoubleRangeVM : HalconSettingDoubleVM, ISettingExValueDoubleRangeVM
{
    /// <summary>
    /// Each helper starts at null and holds the latest value its pipeline produced; after an error
    /// it keeps that last value.
    /// </summary>
    private readonly ObservableAsPropertyHelper<double?> _default;
    private readonly ObservableAsPropertyHelper<double?> _max;
    private readonly ObservableAsPropertyHelper<double?> _min;
    private readonly HSettingNumeric<double> _setting;
    private readonly ObservableAsPropertyHelper<double?> _step;

    public HalconSettingDoubleRangeVM(HSettingNumeric<double> setting) : base(setting)
    {
        _setting = setting;

        // Each pipeline subscribes to NumericRange on its own, so a failure in one leaves the
        // other three updating.
        _default = _setting.NumericRange
                           .Select(
                               v =>
                               {
                                   // A null range maps to null, so the property reads null instead
                                   // of v.Value throwing. For example, a range with Min 0, Max 10,
                                   // Step 0.5 and Default 2 gives 2 here.
                                   if (v is null)
                                   {
                                       return default(double?);
                                   }

                                   return v.Value.Default;
                               }
                           )
                           .Catch<double?, Exception>(
                               e =>
                               {
                                   // Empty ends the sequence without rethrowing, so the error
                                   // never reaches ToProperty and Default stays at its last value.
                                   Log.VM.Error(e, "Error when retrieving the Default value");
                                   return Observable.Empty<double?>();
                               }
                           )
                           .ToProperty(this, x => x.Default);

        _min = _setting.NumericRange
                       .Select(
                           v =>
                           {
                               if (v is null)
                               {
                                   return default(double?);
                               }

                               return v.Value.Min;
                           }
                       )
                       .Catch<double?, Exception>(
                           e =>
                           {
                               Log.VM.Error(e, "Error when retrieving the Min value");
                               return Observable.Empty<double?>();
                           }
                       )
                       .ToProperty(this, x => x.Min);

        _max = _setting.NumericRange
                       .Select(
                           v =>
                           {
                               if (v is null)
                               {
                                   return default(double?);
                               }

                               return v.Value.Max;
                           }
                       )
                       .Catch<double?, Exception>(
                           e =>
                           {
                               Log.VM.Error(e, "Error when retrieving the Max value");
                               return Observable.Empty<double?>();
                           }
                       )
                       .ToProperty(this, x => x.Max);

        _step = _setting.NumericRange
                        .Select(
                            v =>
                            {
                                if (v is null)
                                {
                                    return default(double?);
                                }

                                return v.Value.Step;
                            }
                        )
                        .Catch<double?, Exception>(
                            e =>
                            {
                                Log.VM.Error(e, "Error when retrieving the Step value");
                                return Observable.Empty<double?>();
                            }
                        )
                        .ToProperty(this, x => x.Step);
    }

    /// <summary>
    /// Reads the cached value; the setting itself is not called here.
    /// </summary>
    public double? Default => _default.Value;

    public double? Max => _max.Value;

    public double? Min => _min.Value;

    /// <summary>
    /// Null when the current range is null or no range has arrived yet.
    /// </summary>
    public double? Step => _step.Value;

    private System.Windows.Input.ICommand? _resetToDefaultValueCommand;

    /// <summary>
    /// Built lazily on first access and reused afterwards; the command wraps a synchronous call.
    /// </summary>
    public System.Windows.Input.ICommand ResetToDefaultValueCommand => _resetToDefaultValueCommand 
        ?? (_resetToDefaultValueCommand = ReactiveCommand.Create(ResetToDefaultValue));

    /// <summary>
    /// Exceptions from the reset are logged as warnings and swallowed, so executing the command
    /// never faults.
    /// </summary>
    private void ResetToDefaultValue()
    {
        try
        {
            _setting.ResetToDefaultValue();
        }
        catch (Exception ex)
        {
            Log.VM.Warn(ex, "Failed");
        }
    }
}

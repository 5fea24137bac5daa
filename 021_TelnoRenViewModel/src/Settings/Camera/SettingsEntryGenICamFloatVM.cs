/*
 * Binds a float GenICam camera node to a double-valued settings entry, in both directions. The
 * constructor fetches the node once as a shared stream, which yields null if the lookup throws a
 * GenICamNodeException. From that stream it derives the name and description properties. It
 * refreshes range, increment, enablement and value whenever the node changes or raises Updated.
 * Values announced through ValueChanged are written back to the latest non-null node if it is
 * writable. All subscriptions are held until Dispose.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using MelraLin.Video.GenICam;
using MelraLin.Video.GenICam.Exceptions;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using MelraLin.Utils.Extensions;
using DisposableGroup = TelnoRen.Utilities.DisposableGroup;

namespace TelnoRen.ViewModel.Settings.Camera;

public sealed class SettingsEntryGenICamFloatVM : SettingsEntryDoubleVM, IDisposable
{
  private readonly DisposableGroup _cd;
  private readonly ObservableAsPropertyHelper<string> _descriptionProp;
  private readonly ObservableAsPropertyHelper<string> _nameProp;
  private bool _isDisposed;


  public SettingsEntryGenICamFloatVM(IVideoSourceConfiguratorGenICam videoSourceConfigurator, string displayNameOverride, params string[] settingNames)
  {
    _cd = new DisposableGroup();

    if (settingNames.IsEmpty())
      throw new ArgumentException(nameof(settingNames));

    // Replay(1).RefCount() lets the four pipelines below share one node subscription, and gives
    // each late subscriber the current node.
    var setting = videoSourceConfigurator.GetSetting<IGenICamNodeFloat>(settingNames).Catch<IGenICamNodeFloat, GenICamNodeException>(_ => Observable.Return((IGenICamNodeFloat)null))
      .DisposePrevious().Replay(1).RefCount();

    // A non-null displayNameOverride is used even when the node is missing.
    _nameProp = setting.Select(v => displayNameOverride ?? v?.DisplayName).Catch<string, Exception>(e =>
    {
      Log.VM.Warn(e, "Failed to read display name for " + nameof(IGenICamNodeFloat));
      return Observable.Empty<string>(string.Empty);
    }).ToProperty(this, vm => vm.DisplayName);

    _descriptionProp = setting.Select(v => v?.Description).Catch<string, Exception>(e =>
    {
      Log.VM.Warn(e, "Failed to read description for " + nameof(IGenICamNodeFloat));
      return Observable.Empty<string>(string.Empty);
    }).ToProperty(this, vm => vm.Description);

    /*Event-based updating for SettingsEntryGenICamFloatVM*/
    setting
      .Select(v => v != null ? Observable
          .FromEvent<Action<IGenICamNode>, IGenICamNode>(h => v.Updated += h, h => v.Updated -= h)
          .StartWith(v) : Observable.Return((IGenICamNode)v))
      .Switch()
      .Select(v =>
      {
        // A missing node still arrives here as null, and UpdateFromNode handles that case.
        var node = (IGenICamNodeFloat)v;
        UpdateFromNode(node);
        return Unit.Default;
      }).RetryWithBackoffStrategy()
      .Catch((Exception e) =>
      {
        Log.VM.Warn(e, "Failed to read from settings node");
        return Observable.Empty<Unit>();
      })
      .Subscribe()
      .AddTo(_cd);

    // Converts the two-argument ValueChanged event into tuples, so that only the double in Item1
    // is used below.
    Observable.FromEvent<Action<double, bool>, Tuple<double, bool>>(
        conv => (d, b) => conv(Tuple.Create(d, b)),
        h => this.ValueChanged += h,
        h => this.ValueChanged -= h)
      .WithLatestFrom(setting.WhereNotNull(), (newValue, setting) =>
      {
        // A read-only node ignores the edit, but the value still passes downstream.
        if (setting.IsWritable)
        {
          // Narrowing to float can lose precision, so the stored value may differ slightly from
          // the entered double.
          setting.Value = (float)newValue.Item1;
        }

        return newValue.Item1;
      })
      .RetryWithBackoffStrategy()
      .Catch((Exception e) =>
      {
        Log.VM.Warn(e, "Failed to write to settings node");
        return Observable.Empty<double>();
      })
      .Subscribe()
      .AddTo(_cd);
  }


  public override string DisplayName => _nameProp.Value;
  public override string Description => _descriptionProp.Value;

  /// <summary>
  /// Optionally, allow for the maximum value to be overridden by a constant (if your GenICam implementation has artificial limits imposed on maxima, for example bit packed formats.
  /// </summary>
  public double? MaxOverride { get; set; }

/// <summary>
/// OR optionally, allow for the maximum value to be overridden by a function -- e.g. to not let the "working" value for format selection (done using Delegate views) to be altered in any way.
/// </summary>
  public Func<double, double> MaxOverrideFunc { get; set; }

  public void Dispose()
  {
    // A second call does nothing.
    if(_isDisposed) return;

    try
    {
      _nameProp.Dispose();
      _descriptionProp.Dispose();
      _cd.Dispose();
    }
    finally
    {
      // The flag is set in finally, so disposal is not retried even if it failed partway.
      _isDisposed = true;
    }

  }


  private void UpdateFromNode(IGenICamNodeFloat setting)
  {
    if (setting == null)
    {
      // Range, increment and value keep their previous values here.
      IsImplemented = false;
      IsAvailable = false;
      Enabled = false;
      return;
    }

    IsImplemented = setting.IsImplemented;
    IsAvailable = true;
    Enabled = setting.IsWritable;
    ShowSlider = setting.IsWritable;

    if (setting.IsReadable)
    {
      // A function override takes precedence over a constant override, which takes precedence over
      // the node's Max. For example, MaxOverride 4095 with a node Max of 65535 gives 4095.
      var max = MaxOverrideFunc?.Invoke(setting.Max) ?? MaxOverride ?? setting.Max;
      // double.IsNormal rejects zero, NaN, infinity and subnormal values, so a node minimum or
      // maximum of exactly 0 becomes null.
      Max = double.IsNormal(max) ? max : null;
      Min = double.IsNormal(setting.Min) ? setting.Min : null;
      if (setting.Increment is { } incr)
      {
        // An increment that is zero or not normal becomes double.MinValue, the same value used
        // when the node reports no increment.
        Increment = incr == 0 || !double.IsNormal(incr) ? double.MinValue : incr;
      }
      else
      {
        Increment = double.MinValue;
      }
      try
      {
        // The counter stays raised only while the node value is assigned. The finally block lowers
        // it even if reading setting.Value throws.
        Interlocked.Increment(ref SuppressValueUpdateCounter);
        Value = setting.Value;
        
      }
      finally
      {
        Interlocked.Decrement(ref SuppressValueUpdateCounter);
      }
    }
  }
}

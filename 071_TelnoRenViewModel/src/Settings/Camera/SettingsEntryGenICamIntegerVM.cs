using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using MelraLin.Video.GenICam;
using MelraLin.Video.GenICam.Exceptions;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using MelraLin.Utils.Extensions;

namespace TelnoRen.ViewModel.Settings.Camera;

public sealed class SettingsEntryGenICamIntegerVM : SettingsEntryLongVM, IDisposable
{
    private readonly DisposableGroup _cd = new(Array.Empty<IDisposable>());
    private bool _isDisposed;

    private readonly ObservableAsPropertyHelper<string> _nameProp;
    private readonly ObservableAsPropertyHelper<string> _descriptionProp;

    /// <summary>
    /// Hardware-reported maximum value for this GenICam integer node.
    /// </summary>
    private long? _hardwareMax;

    /// <summary>
    /// Optional override for the maximum value. When set, this value is used instead of the hardware maximum from GenICam.
    /// If <see cref="MaxOverrideFunc"/> is set, it takes precedence over this property.
    /// </summary>
    public long? MaxOverride { get; set; }

    /// <summary>
    /// Optional function to compute the maximum value. Takes the hardware-reported maximum as input.
    /// This takes precedence over <see cref="MaxOverride"/>. Use this when the max depends on the current hardware maximum,
    /// e.g. when using pixel binning: <c>hwMax =&gt; hwMax / 2</c>.
    /// </summary>
    public Func<long, long>? MaxOverrideFunc { get; set; }

    /// <summary>
    /// Re-evaluates <see cref="MinMaxValueVM.Max"/> using the current <see cref="MaxOverrideFunc"/>,
    /// and clamps <see cref="MinMaxValueVM.Value"/> if it exceeds the new maximum.
    /// Call this after changing settings that affect the max, e.g. pixel binning.
    /// </summary>
    public void RefreshMaxOverride()
    {
        // Nothing happens until a readable node has supplied a hardware max. Without a function,
        // MaxOverride is already applied in UpdateFromNode.
        if (_hardwareMax is null || MaxOverrideFunc is null)
            return;

        Max = MaxOverrideFunc(_hardwareMax.Value);

        // Value is snapped down to the increment by its setter, so the clamped value may end below
        // the new Max.
        if (Max.HasValue && Value > Max.Value)
        {
            Value = Max.Value;
        }
    }
    
    public override string DisplayName => _nameProp.Value;

    public override SettingsEntryType EntryType => SettingsEntryType.Long; // integer node: the Long entry type (the enum has no other integer kind)

    public override string? Description => _descriptionProp.Value;

    public override long Value
    {
        get => base.Value;
        set
        {
            if (Increment.HasValue)
            {
                long inc = Increment.Value;
                if (inc > 0)
                {
                    // The offset from Min is truncated toward zero, so the value lands on Min plus
                    // whole steps. With Min 3 and inc 4, 10 becomes 7.
                    value -= (value - (Min ?? 0)) % inc;
                }
            }
            base.Value = value;
        }
    }

    public SettingsEntryGenICamIntegerVM(IVideoSourceConfiguratorGenICam videoSourceConfigurator, string? displayNameOverride, params string[] settingNames)
    {
        if (settingNames.IsEmpty())
            throw new ArgumentException("settingNames");
            
        // Replay(1) with RefCount shares one node subscription among the name, description, update
        // and write pipelines, and late subscribers get the current node at once. A read failure
        // becomes a null node, which is shown as not implemented. GenICamNodeException failures
        // are not logged.
        IObservable<IGenICamNodeInteger?> setting = videoSourceConfigurator
            .GetSetting<IGenICamNodeInteger>(settingNames)
            .Catch<IGenICamNodeInteger, Exception>(e =>
            {
                if (e is not GenICamNodeException)
                    Log.VM.Warn(e, "Failed to read settings node for IGenICamNodeInteger");
                return Observable.Return<IGenICamNodeInteger?>(null);
            })
            .DisposePrevious()
            .Replay(bufferSize: 1)
            .RefCount();

        IObservable<string?> displayNameObs = setting
            .Select(v => displayNameOverride ?? v?.DisplayName)
            .Catch<string?, Exception>(e =>
            {
                Log.VM.Warn(e, "Failed to read display name for IGenICamNodeInteger");
                return Observable.Empty(string.Empty);
            });

        _nameProp = displayNameObs
            .ToProperty(this, vm => vm.DisplayName);

        IObservable<string?> descriptionObs = setting
            .Select(v => v?.Description)
            .Catch<string?, Exception>(e =>
            {
                Log.VM.Warn(e, "Failed to read description for IGenICamNodeInteger");
                return Observable.Empty(string.Empty);
            });

        _descriptionProp = descriptionObs
            .ToProperty(this, vm => vm.Description);

        // StartWith applies the node's current state immediately, and Updated events apply later
        // changes. Switch drops events from a previous node when a new one arrives.
        setting
            .Select(v => v != null
                ? Observable.FromEvent<IGenICamNode>(h => v.Updated += h, h => v.Updated -= h).StartWith((IGenICamNode)v)
                : Observable.Return((IGenICamNode?)v)
            )
            .Switch()
            .Select(v =>
            {
                UpdateFromNode((IGenICamNodeInteger?)v);
                return Unit.Default;
            })
            .RetryWithBackoffStrategy(strategy: n => MelraLin.Utils.Extensions.ObservableExtensions.ExponentialBackoff(n))
            .Catch<Unit, Exception>(e =>
            {
                Log.VM.Warn(e, "Failed to read from settings node");
                return Observable.Empty<Unit>();
            })
            .Subscribe()
            .AddTo(_cd);

        // WithLatestFrom discards value changes made before the first non-null node arrives.
        Observable.FromEvent<Action<long, bool>, Tuple<long, bool>>(
                conv => (d, b) => conv(Tuple.Create(d, b)),
                h => ValueChanged += h,
                h => ValueChanged -= h)
            .WithLatestFrom(setting.Where(v => v != null), (newValue, setting) =>
            {
                // On read-only nodes the change stays in the view model only and nothing is
                // written.
                if (setting.IsWritable)
                {
                    if (Increment.HasValue)
                    {
                        // This uses the same truncating snap as the Value setter, so the written
                        // value matches the displayed one.
                        setting.Value = newValue.Item1 - ((newValue.Item1 - (Min ?? 0)) % Increment.Value);
                    }
                    else
                    {
                        setting.Value = newValue.Item1;
                    }
                }
                return newValue.Item1;
            })
            .RetryWithBackoffStrategy(strategy: n => MelraLin.Utils.Extensions.ObservableExtensions.ExponentialBackoff(n))
            .Catch<long, Exception>(e =>
            {
                Log.VM.Warn(e, "Failed to write to settings node");
                return Observable.Empty<long>();
            })
            .Subscribe()
            .AddTo(_cd);
    }

    public void Dispose()
    {
        if (_isDisposed)
            return;
        
        try
        {
            _nameProp.Dispose();
            _descriptionProp.Dispose();
            _cd.Dispose();
        }
        finally
        {
            // The entry is marked disposed even if a Dispose call throws, so a second call does
            // not retry.
            _isDisposed = true;
        }
    }

    private void UpdateFromNode(IGenICamNodeInteger? setting)
    {
        if (setting is null)
        {
            // IsAvailable is left unchanged when there is no node.
            IsImplemented = false;
            Enabled = false;
            return;
        }
            
        IsImplemented = setting.IsImplemented;
        IsAvailable = true;
        Enabled = setting.IsWritable;
        ShowSlider = setting.IsWritable;

        if (setting.IsReadable)
        {
            // The raw hardware max is kept so RefreshMaxOverride can recompute Max later without
            // re-reading the node.
            _hardwareMax = setting.Max;
            // MaxOverrideFunc wins over MaxOverride, which wins over the hardware max. With a
            // hardware max of 4096 and hwMax => hwMax / 2, Max becomes 2048.
            Max = MaxOverrideFunc is null ? MaxOverride ?? setting.Max : MaxOverrideFunc(setting.Max);
            Min = setting.Min;

            if (setting.Increment is not null)
            {
                // A reported increment of 0 is mapped to 1, so the modulo in the Value setter and
                // in the write path never divides by zero.
                Increment = setting.Increment == 0 ? 1 : setting.Increment;
            }
            else
            {
                Increment = 1;
            }

            try
            {
                // The counter is raised around this assignment so a value read from the node is
                // marked as such. It is decremented in finally so an exception cannot leave
                // updates suppressed.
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

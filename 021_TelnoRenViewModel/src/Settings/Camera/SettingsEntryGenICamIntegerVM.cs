/*
 * Binds a numeric settings entry to a GenICam integer node that is looked up by name. The
 * constructor builds one shared, replayed stream of the node, which yields null when the lookup
 * throws GenICamNodeException. Display name and description are read from that stream, and the
 * entry is re-read from the node each time the node raises Updated. Values set on the view model
 * go back to the node through the ValueChanged event, trimmed to a multiple of Increment. All
 * subscriptions sit in one group that Dispose releases.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using MelraLin.Utils.Extensions;
using MelraLin.Video.GenICam;
using MelraLin.Video.GenICam.Exceptions;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using static MelraLin.Utils.Extensions.ObservableExtensions;

namespace TelnoRen.ViewModel.Settings.Camera;

public sealed class SettingsEntryGenICamIntegerVM : SettingsEntryLongVM, IDisposable
{
    private readonly DisposableGroup _cd = [];
    private bool _isDisposed;

    private readonly ObservableAsPropertyHelper<string> _nameProp;
    private readonly ObservableAsPropertyHelper<string> _descriptionProp;

    public SettingsEntryGenICamIntegerVM(IVideoSourceConfiguratorGenICam videoSourceConfigurator, string? displayNameOverride, params string[] settingNames)
    {
        // An empty name list throws before any lookup or subscription is made.
        if (settingNames.IsEmpty())
        {
            throw new ArgumentException("settingNames");
        }

        // Replay(1).RefCount lets the subscribers below share one lookup, and a late subscriber
        // still gets the latest node. The Catch turns a missing node into a single null, so the
        // entry is shown as not implemented rather than faulting.
        var setting = videoSourceConfigurator.GetSetting<IGenICamNodeInteger>(settingNames)
                                             .Catch((GenICamNodeException _) => Observable.Return<IGenICamNodeInteger?>(null))
                                             .DisposePrevious(true)
                                             .Replay(1).RefCount();

        // The override, when given, wins over the node's DisplayName. Any other error is logged,
        // and the property then receives no value.
        _nameProp = setting.Select(v => displayNameOverride ?? v?.DisplayName)
                    .Catch((Exception e) => { Log.VM.Warn(e, $"Failed to read display name for {nameof(IGenICamNodeInteger)}"); return Observable.Empty(string.Empty); })
                    .ToProperty(this, vm => vm.DisplayName)
                    .DisposeWith(_cd);

        _descriptionProp = setting.Select(v => v?.Description)
                    .Catch((Exception e) => { Log.VM.Warn(e, $"Failed to read description for {nameof(IGenICamNodeInteger)}"); return Observable.Empty(string.Empty); })
                    .ToProperty(this, vm => vm.Description)
                    .DisposeWith(_cd);

        // Auto-update this value from changes in setting
        setting.Select(v =>
        {
            if (v is null)
            {
                return Observable.Return<IGenICamNode?>(v);
            }
            // StartWith reads the node once right away, before any Updated event arrives. Switch
            // drops the handler on a previous node when a new node arrives.
            return Observable.FromEvent<IGenICamNode>(h => v.Updated += h, h => v.Updated -= h).StartWith(v);
        })
               .Switch()
               .Select(v =>
               {
                   var newSetting = (IGenICamNodeInteger?)v;
                   // On failure the stream is retried up to three times with exponential backoff,
                   // then the error is logged and updates stop.
                   UpdateFromNode(newSetting);
                   return Unit.Default;
               })
               .RetryWithBackoffStrategy(maxAttempts: 3, ExponentialBackoff)
               .Catch((Exception e) => { Log.VM.Warn(e, "Failed to read from settings node"); return Observable.Empty<Unit>(); })
               .Subscribe()
               .AddTo(_cd);

        // Auto push value to GenICam node
        Observable.FromEvent<Action<long, bool>, Tuple<long, bool>>(conv => (d, b) => conv(Tuple.Create(d, b)), h => ValueChanged += h, h => ValueChanged -= h)
            .WithLatestFrom(setting.WhereNotNull(), (newValue, setting) =>
            {
                // WithLatestFrom drops any change made before the first non-null node arrives. A
                // read-only node is never written.
                if (setting.IsWritable)
                {
                    if (Increment != null)
                    {
                        // For example, with Increment 4, a value of 10 writes 10 - 2 = 8.
                        setting.Value = newValue.Item1 - (newValue.Item1 % Increment.Value);
                    }
                    else
                    {
                        setting.Value = newValue.Item1;
                    }
                }

                return newValue.Item1;
            })
            .RetryWithBackoffStrategy(maxAttempts: 3, ExponentialBackoff)
            .Catch((Exception e) => { Log.VM.Warn(e, "Failed to write to settings node"); return Observable.Empty<long>(); })
            .Subscribe()
            .AddTo(_cd);
    }

    public override string DisplayName => _nameProp.Value;

    public override SettingsEntryType EntryType => SettingsEntryType.Number;

    public override string Description => _descriptionProp.Value;

    public override long Value
    {
        get => base.Value;
        set
        {
            // C# remainder keeps the sign of value, so the trim moves toward zero: with Increment
            // 5, 17 becomes 15 and -7 becomes -5.
            if (Increment != null && Increment is > 0)
            {
                // Set to nearest increment
                value = value - (value % Increment.Value);
            }

            base.Value = value;
        }
    }

    /// <summary>
    /// When set, used instead of the maximum reported by the node.
    /// </summary>
    public long? MaxOverride { get; set; }

    public void Dispose()
    {
        // Repeat calls do nothing. The finally marks the object disposed even if a disposal
        // throws.
        if (_isDisposed)
        {
            return;
        }

        try
        {
            _nameProp.Dispose();
            _descriptionProp.Dispose();
            _cd.Dispose();
        }
        finally
        {
            _isDisposed = true;
        }
    }

    private void UpdateFromNode(IGenICamNodeInteger? setting)
    {
        if (setting is null)
        {
            // With no node, the entry is disabled and IsAvailable is left as it was.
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
            // Min, Max and Increment are read only from a readable node. MaxOverride replaces the
            // node's maximum.
            Max = MaxOverride ?? setting.Max;
            Min = setting.Min;

            // A missing or zero increment becomes 1, so later modulo operations never divide by
            // zero.
            Increment = setting.Increment is null or 0 ? 1 : setting.Increment;

            try
            {
                // The counter is raised while Value is assigned from the node and lowered in
                // finally even if the read throws. Interlocked keeps the count consistent across
                // threads.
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

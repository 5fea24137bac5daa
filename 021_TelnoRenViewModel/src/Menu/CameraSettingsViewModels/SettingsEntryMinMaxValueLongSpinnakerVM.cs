/*
 * Binds one integer camera node, found through the configurator by the given names, to a slider
 * view model with a minimum, a maximum and a value. The node stream feeds the display name and
 * description. Each node it yields, and each Updated event of that node, refreshes availability,
 * range, increment and value through UpdateFromNode. Changes raised through ValueChanged are
 * paired with the latest non-null node and written back, snapped down to the increment. Both
 * pipelines retry three times with exponential backoff, then log a warning and stop. Dispose ends
 * both pipelines and the property helpers.
 */
using ReactiveUI;
using SpinnakerNET;
using SpinnakerNET.GenApi;
using TelnoRen.ViewModel.Interfaces;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Spinnaker;
using TelnoRen.Services.Logging;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    /// <inheritdoc />
    /// <summary>
    /// Spinnaker implementation for an integer setting with min/max values and a value slider.
    /// </summary>
    public class SettingsEntryMinMaxValueLongSpinnakerVM : SettingsEntryMinMaxValueVM<long>, IDisposable
    {
        /// <summary>
        /// Indicates whether this instance has been disposed.
        /// </summary>
        private bool _isDisposed;

        private readonly ObservableAsPropertyHelper<string> _nameProp;
        private readonly ObservableAsPropertyHelper<string> _descriptionProp;

        /// <summary>
        /// Holds both pipeline subscriptions so Dispose can end them together.
        /// </summary>
        private readonly CompositeDisposable _cd = new CompositeDisposable();

        /// <summary>
        /// Instantiates a setting from a specific first setting name. The following values are also read: -Max, -Min, and
        /// optionally -Inc
        /// </summary>
        /// <param name="videoSourceConfigurator"></param>
        /// <param name="displayNameOverride"></param>
        /// <param name="settingNames"></param>
        public SettingsEntryMinMaxValueLongSpinnakerVM(VideoSourceConfiguratorSpinnaker videoSourceConfigurator, string displayNameOverride,
            params string[] settingNames)
        {
            // An empty name list is rejected before any node lookup.
            if (settingNames.IsEmpty())
            {
                throw new ArgumentException(nameof(settingNames));
            }

            var settings = videoSourceConfigurator.GetSetting<IInteger>(settingNames);
            // A non-null override wins; otherwise the node's display name is used, or null when
            // there is no node.
            _nameProp = settings.Select(v => displayNameOverride ?? v?.DisplayName).ToProperty(this, vm => vm.DisplayName);
            _descriptionProp = settings.Select(v => v?.Description).ToProperty(this, vm => vm.Description);

            // The node's increment is used only when the node has a child whose name ends in
            // "_inc" or "Inc_Int", compared case-insensitively; a null node or null children gives
            // false.
            var hasIncrement = settings.Select(v => v?.Children?.Any(c =>
            {
                return c.Name.EndsWith("_inc", StringComparison.InvariantCultureIgnoreCase) ||
                       c.Name.EndsWith("Inc_Int", StringComparison.InvariantCultureIgnoreCase);
            }) ?? false);

            // Each node is turned into a stream of its Updated events, started with the node
            // itself so it is read at once. Switch drops the previous node's events when a new
            // node arrives, and a null node yields a single null so the entry is marked
            // unavailable.
            settings.Select(v => v != null
                    ? Observable
                        .FromEvent<NodeEventHandler, INode>(
                            h => { v.Updated += h; },
                            h => { v.Updated -= h; })
                        .StartWith(v)
                    : Observable.Return<INode>(null))
                .Switch()
                .WithLatestFrom(hasIncrement, (v, hasInc) =>
                {
                    // The cast is needed because Updated delivers an INode.
                    var setting = (IInteger)v;
                    UpdateFromNode(setting, hasInc);
                    return setting;
                })
                .RetryWithBackoffStrategy(3, n => MelraLin.Utils.Extensions.ObservableExtensions.ExponentialBackoff(n))
                .Catch((Exception e) =>
                {
                    Log.VM.Warn(e, "Failed to read from settings node");
                    return Observable.Empty<IInteger>();
                })
                .Subscribe()
                .AddTo(_cd);

            // The two arguments of ValueChanged are packed into a tuple, and only the long is
            // used. With CombineLatest, a node that arrives after a value change also receives the
            // last value.
            Observable
                .FromEvent<Action<long, bool>, Tuple<long, bool>>(
                    conv => ((l, b) => conv(new Tuple<long, bool>(l, b))),
                    h => ValueChanged += h,
                    h => ValueChanged -= h)
                .CombineLatest(settings.WhereNotNull(), (newValue, setting) =>
                {
                    if (setting.IsWritable)
                    {
                        if (Increment != null)
                        {
                            // Fix the step values from the GUI before updating the Spinnaker API
                            setting.Value = newValue.Item1 - (newValue.Item1 % Increment.Value);
                        }
                        else
                        {
                            setting.Value = newValue.Item1;
                        }
                    }

                    // The emitted value only keeps the pipeline typed; the subscriber ignores it.
                    return newValue.Item1;
                }).RetryWithBackoffStrategy(3, n => MelraLin.Utils.Extensions.ObservableExtensions.ExponentialBackoff(n))
                .Catch((Exception e) =>
                {
                    Log.VM.Warn(e, "Failed to write to settings node");
                    return Observable.Empty<long>();
                })
                .Subscribe()
                .AddTo(_cd);
        }

        public override string DisplayName => _nameProp.Value;
        public override string Description => _descriptionProp.Value;

        /// <inheritdoc />
        public override long Value
        {
            get { return base.Value; }
            set
            {
                // Fix the step values from the GUI
                if (Increment != null)
                {
                    // Rounding is skipped for a zero or negative increment, so the remainder never
                    // divides by zero here.
                    if (Increment.Value > 0)
                    {
                        value = value - (value % Increment.Value);
                    }
                }

                base.Value = value;
            }
        }

        /// <summary>
        /// # To implement the dispose pattern, we need to dispose ReactiveObject's own disposables
        /// </summary>
        public void Dispose()
        {
            // Repeated calls return without doing anything.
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
                // Set in finally, so a dispose that throws part way is still not run again.
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Updates the properties of this viewmodel from a node.
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="hasIncrement"></param>
        private void UpdateFromNode([SuppressMessage("ReSharper", "SuggestBaseTypeForParameter")] IInteger setting, bool hasIncrement)
        {
            // A null node marks the setting as absent, so it is neither available nor enabled.
            if (setting == null)
            {
                IsAvailable = false;
                Enabled = false;
                return;
            }

            Enabled = setting.IsWritable;
            IsAvailable = setting.IsImplemented;

            // Range, increment and value are refreshed only when the node is readable; otherwise
            // the earlier values stay.
            if (setting.IsReadable)
            {
                Max = setting.Max;
                Min = setting.Min;
                if (hasIncrement)
                {
                    var inc = setting.Increment;
                    if (inc == 0)
                    {
                        // A reported increment of 0 becomes 1, which keeps the remainder in the
                        // write path from dividing by zero.
                        Increment = 1;
                    }
                    else
                    {
                        Increment = inc;
                    }
                }
                else
                {
                    Increment = 1;
                }

                try
                {
                    // The counter stays raised only while the node's value is assigned.
                    // Interlocked keeps the count consistent across threads, and finally lowers it
                    // even if the setter throws.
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
}

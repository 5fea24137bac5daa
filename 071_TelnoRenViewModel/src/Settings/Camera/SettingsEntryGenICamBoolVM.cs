/*
 * Binds one boolean GenICam camera node, looked up by the given setting names, to a settings entry
 * in both directions. One shared node stream, built with Replay(1).RefCount, feeds the name,
 * description, read and write pipelines. Lookup failures become a null node, which marks the entry
 * unavailable. For reading, the node's current state and every Updated event pass through
 * UpdateFromNode. For writing, the base ValueChanged event is paired with the latest non-null node
 * and written when the node is writable. Dispose releases both properties and both subscriptions.
 */
using ReactiveUI;
using MelraLin.Video.GenICam;
using MelraLin.Video.GenICam.Exceptions;
using MotionCatalyst.Logging;
using MelraLin.Utils.Extensions;
using TelnoRen.Utilities;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace TelnoRen.ViewModel.Settings.Camera
{
    using TelnoRen.ViewModel.Interfaces.Settings.Camera;

    public sealed class SettingsEntryGenICamBoolVM : SettingsEntryBoolVM, IDisposable
    {
        private bool _isDisposed;
        private readonly ObservableAsPropertyHelper<string> _nameProp;
        private readonly ObservableAsPropertyHelper<string> _descriptionProp;

        public SettingsEntryGenICamBoolVM(IVideoSourceConfiguratorGenICam videoSourceConfigurator, string displayNameOverride, params string[] settingNames)
        {
            // At least one setting name is required.
            if (settingNames.IsEmpty())
                throw new ArgumentException(nameof(settingNames));

            // A GenICamNodeException is treated as expected and not logged, while other errors are
            // logged. Both cases emit null, so the entry shows as unavailable instead of faulting.
            // Replay(1) lets every later subscriber receive the latest node.
            var booleanNodeObservable = videoSourceConfigurator.GetSetting<IGenICamNodeBool>(settingNames)
                .Catch((Exception e) =>
                {
                    if (e is not GenICamNodeException)
                       Log.VM.Warn(e, "Failed to read settings node for IGenICamNodeBool");
                    return Observable.Return((IGenICamNodeBool?)null);
                })
                .DisposePrevious()
                .Replay(1)
                .RefCount();

            // A non-null displayNameOverride always wins. Without an override, a null node yields
            // a null name.
            _nameProp = booleanNodeObservable
                .Select(v => displayNameOverride ?? v?.DisplayName)
                .Catch((Exception e) =>
                {
                    Log.VM.Warn(e, "Failed to read display name for IGenICamNodeBool");
                    return Observable.Empty<string>(string.Empty);
                })
                .ToProperty(this, vm => vm.DisplayName);

            _descriptionProp = booleanNodeObservable
                .Select(v => v?.Description)
                .Catch((Exception e) =>
                {
                    Log.VM.Warn(e, "Failed to read description for IGenICamNodeBool");
                    return Observable.Empty<string>(string.Empty);
                })
                .ToProperty(this, vm => vm.Description);

            // Refresh our Boolean from the node whenever it is updated, this may happen manually or from other sources
            booleanNodeObservable.Select(v => v != null ? Observable.FromEvent<Action<IGenICamNode>, IGenICamNode>(h => v.Updated += h, h => v.Updated -= h).StartWith(v) : Observable.Return<IGenICamNode?>(v!))
                .Switch().Select(v =>
                {
                    // The cast is needed because Updated carries the base IGenICamNode type.
                    // Switch drops the old node's Updated subscription when a new node arrives.
                    var node = (IGenICamNodeBool?)v;
                    UpdateFromNode(node);
                    return node;
                })
                .RetryWithBackoffStrategy(3, n => MelraLin.Utils.Extensions.ObservableExtensions.ExponentialBackoff(n), null, null)
                .Catch((Exception e) =>
                {
                    // Reached after three retries with exponential backoff fail; the stream then
                    // completes, and refreshing from the node stops.
                    Log.VM.Warn(e, "Failed to read from settings node");
                    return Observable.Empty<IGenICamNodeBool?>();
                }).Subscribe().AddTo(_cd);

            // Only Item1 of the event's two booleans is used as the new value. WithLatestFrom
            // drops changes made before a non-null node has arrived. A read-only node is not
            // written to, but the value still flows on.
            Observable.FromEvent<Action<bool, bool>, Tuple<bool, bool>>(conv => (d, b) => conv(Tuple.Create(d, b)),
                h => ValueChanged += h, h => ValueChanged -= h)
                .WithLatestFrom(booleanNodeObservable.Where(v => v != null), (newValue, setting) =>
                {
                    if (setting.IsWritable)
                        setting.Value = newValue.Item1;
                    return newValue.Item1;
                })
                .RetryWithBackoffStrategy(3, n => MelraLin.Utils.Extensions.ObservableExtensions.ExponentialBackoff(n), null, null)
                .Catch((Exception e) =>
                {
                    Log.VM.Warn(e, "Failed to write to settings node");
                    return Observable.Empty<bool>();
                }).Subscribe().AddTo(_cd);
        }

        /// <summary>
        /// Field initializers run before the constructor body, so _cd already exists when the
        /// subscriptions are added to it.
        /// </summary>
        private readonly DisposableGroup _cd = new();

        public override string? DisplayName => _nameProp.Value;

        public override string? Description => _descriptionProp.Value;

        public void Dispose()
        {
            if (_isDisposed) return;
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

        #region Private methods

        /// <summary>
        /// A null node marks the entry unavailable and disabled, and leaves IsImplemented
        /// unchanged. An unreadable node keeps the current Value.
        /// </summary>
        private void UpdateFromNode(IGenICamNodeBool? setting)
        {
            if (setting == null)
            {
                IsAvailable = false;
                Enabled = false;
                return;
            }

            IsImplemented = setting.IsImplemented;
            IsAvailable = true;

            Enabled = setting.IsWritable;
            if (setting.IsReadable)
            {
                try
                {
                    // The counter is incremented in try and decremented in finally, so it returns
                    // to its earlier count even if reading setting.Value throws.
                    Interlocked.Increment(ref SuppressValueUpdateCounter);
                    Value = setting.Value;
                }
                finally
                {
                    Interlocked.Decrement(ref SuppressValueUpdateCounter);
                }
            }
        }

        #endregion
    }
}

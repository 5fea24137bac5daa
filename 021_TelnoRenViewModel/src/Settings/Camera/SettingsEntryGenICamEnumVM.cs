/*
 * Binds one GenICam enumeration node, looked up by setting names, to a settings entry that offers
 * a list of strings. One shared, replayed stream of the node feeds every pipeline: the display
 * name, the description, the live refresh of the base-class state, and write-back. The refresh
 * pipeline re-reads the node each time it raises Updated. The write pipeline turns each
 * ValueChanged event into a node write. Dispose ends these subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using MelraLin.Utils.Extensions;
using MelraLin.Video.GenICam;
using MelraLin.Video.GenICam.Exceptions;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using static MelraLin.Utils.Extensions.ObservableExtensions;

namespace TelnoRen.ViewModel.Settings.Camera
{
    public sealed class SettingsEntryGenICamEnumVM : SettingsEntryEnumerationVM, ISettingsEntryListStringVM, IDisposable
    {
        /// <summary>
        /// Holds the subscriptions of the refresh and write pipelines so Dispose can end them
        /// together.
        /// </summary>
        private readonly DisposableGroup _cd;
        private bool _isDisposed;

        private readonly ObservableAsPropertyHelper<string> _nameProp;
        private readonly ObservableAsPropertyHelper<string> _descriptionProp;

        public SettingsEntryGenICamEnumVM(
            IVideoSourceConfiguratorGenICam videoSourceConfigurator,
            string? displayNameOverride,
            params string[] settingNames)
        {
            _cd = [];

            if (settingNames.IsEmpty())
            {
                throw new ArgumentException(nameof(settingNames));
            }

            // A GenICamNodeException becomes a null node, which UpdateFromNode shows as
            // unavailable rather than as an error. Replay(1).RefCount() lets all four pipelines
            // share one upstream subscription, and a pipeline that subscribes later still receives
            // the latest node.
            var settingObs =
                videoSourceConfigurator
                    .GetSetting<IGenICamNodeEnum?>(settingNames)
                    .Catch((GenICamNodeException _) => Observable.Return<IGenICamNodeEnum?>(null))
                    .DisposePrevious()
                    .Replay(1)
                    .RefCount();

            _nameProp =
                settingObs
                    .Select(v => displayNameOverride ?? v?.DisplayName)
                    .Catch((Exception e) =>
                    {
                        Log.VM.Warn(e, "Failed to read display name for IGenICamNodeEnum");
                        return Observable.Empty<string>(string.Empty);
                    })
                    .ToProperty(this, vm => vm.DisplayName);

            _descriptionProp =
                settingObs
                    .Select(v => v?.Description)
                    .Catch((Exception e) =>
                    {
                        Log.VM.Warn(e, "Failed to read description for IGenICamNodeEnum");
                        return Observable.Empty<string>(string.Empty);
                    })
                    .ToProperty(this, vm => vm.Description);

            // A null node emits once, so the entry is marked unavailable. A real node emits at
            // once through StartWith and then on each Updated event. Switch drops the previous
            // node's event handler when a new node arrives.
            settingObs
               .Select(v =>
                        v == null
                        ? Observable.Return<IGenICamNode?>(v)
                        : Observable.FromEvent<IGenICamNode?>(h => v.Updated += h, h => v.Updated -= h).StartWith(v)
                        )
               .Switch()
               .Select(v =>
               {
                   var s = (IGenICamNodeEnum?)v;
                   UpdateFromNode(s);
                   return s;
               })
               .RetryWithBackoffStrategy(retryCount: 3, ExponentialBackoff)
               .Catch((Exception e) =>
               {
                   Log.VM.Warn(e, "Failed to read from settings node");
                   return Observable.Empty<IGenICamNode>();
               })
               .Subscribe()
               .AddTo(_cd);

            // Only the string half of ValueChanged is used, as the display name to select.
            // WithLatestFrom drops changes made before any non-null node has arrived.
            Observable.FromEvent<Action<string, bool>, Tuple<string, bool>>(
                conv => (d, b) => conv(Tuple.Create(d, b)),
                h => ValueChanged += h,
                h => ValueChanged -= h)
            .WithLatestFrom(
                settingObs.WhereNotNull(),
                (newValue, setting) =>
                {
                    // On a read-only node the change is ignored. First throws if no entry has that
                    // display name, and that error goes to the retry and Catch below.
                    if (setting.IsWritable)
                    {
                        setting.Value = setting.Entries.First(v => v.DisplayName == newValue.Item1);
                    }

                    return Unit.Default;
                })
            .RetryWithBackoffStrategy(retryCount: 3, ExponentialBackoff)
            .Catch((Exception e) =>
            {
                Log.VM.Warn(e, "Failed to write to settings node");
                return Observable.Empty<Unit>();
            })
            .Subscribe()
            .AddTo(_cd);
        }

        public override string DisplayName => _nameProp.Value;

        public override string Description => _descriptionProp.Value;

        /// <summary>
        /// Calling Dispose twice is harmless. The finally block marks the object disposed even if
        /// one of the disposals throws, so those disposals are not attempted again.
        /// </summary>
        public void Dispose()
        {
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

        /// <summary>
        /// Copies the node's state onto the base-class properties. With a null node, IsImplemented
        /// keeps its last value.
        /// </summary>
        private void UpdateFromNode(IGenICamNodeEnum? setting)
        {
            if (setting == null)
            {
                AvailableValues = new ReadOnlyCollection<string>([]);
                IsAvailable = false;
                Enabled = false;
                return;
            }

            IsImplemented = setting.IsImplemented;
            IsAvailable = true;
            Enabled = setting.IsWritable;

            // An unreadable node leaves the previous list and selected value unchanged, while
            // Enabled still follows IsWritable.
            if (setting.IsReadable)
            {
                AvailableValues = setting.Entries.Select(v => v.DisplayName).ToList().AsReadOnly();
                Value = setting.Value.DisplayName;
            }
        }
    }
}

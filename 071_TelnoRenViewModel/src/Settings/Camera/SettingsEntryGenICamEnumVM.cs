/*
 * Binds one enumeration-type GenICam camera setting, found by one or more names through a video
 * source configurator, to a settings-entry view model. The constructor builds one shared stream of
 * the node, and four subscriptions read from it: display name, description, update tracking and
 * write-back. Node updates copy entries, value and enabled state into the base view model.
 * ValueChanged events write the chosen entry back to the latest non-null node. Read failures
 * become a null node, which is shown as unavailable, and Dispose ends everything once.
 */
using MelraLin.Utils.Extensions;
using MelraLin.Video.GenICam;
using MelraLin.Video.GenICam.Exceptions;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Utilities;
using TelnoRen.ViewModel.Interfaces.Settings.Camera;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace TelnoRen.ViewModel.Settings.Camera
{
    public sealed class SettingsEntryGenICamEnumVM : SettingsEntryEnumerationVM, IDisposable
    {
        /// <summary>
        /// Holds the update-tracking and write-back subscriptions so that Dispose can end both
        /// together.
        /// </summary>
        readonly DisposableGroup _cd = new DisposableGroup();

        bool _isDisposed;

        readonly ReactiveUI.ObservableAsPropertyHelper<string> _nameProp;
        public override string DisplayName
        {
            get { return _nameProp.Value; }
        }

        readonly ReactiveUI.ObservableAsPropertyHelper<string> _descriptionProp;
        public override string Description
        {
            get { return _descriptionProp.Value; }
        }

        public SettingsEntryGenICamEnumVM(IVideoSourceConfiguratorGenICam videoSourceConfigurator, string displayNameOverride, params string[] settingNames)
        {
            if (settingNames.IsEmpty())
            {
                throw new ArgumentException(nameof(settingNames));
            }

            // Every lookup error becomes a null node, and only non-GenICam errors are logged.
            // Replay(1).RefCount(1) shares one upstream subscription and hands the latest node to
            // later subscribers such as WithLatestFrom.
            IObservable<IGenICamNodeEnum> s = videoSourceConfigurator.GetSetting<IGenICamNodeEnum>(settingNames)
                .Catch((Exception e) =>
                {
                    if (!(e is GenICamNodeException))
                    {
                        Log.VM.Warn(e, $"Failed to read settings node for {nameof(IGenICamNodeEnum)}");
                    }

                    return Observable.Return<IGenICamNodeEnum>(null);
                })
                .DisposePrevious()
                .Replay(1)
                .RefCount(1);

            // A non-null displayNameOverride always wins. Otherwise the node's own name is used,
            // or null while the node is missing.
            IObservable<string> name =
                s.Select(v => displayNameOverride ?? v?.DisplayName)
                    .Catch((Exception e) =>
                    {
                        Log.VM.Warn(e, $"Failed to read display name for {nameof(IGenICamNodeEnum)}");
                        return Observable.Empty(String.Empty);
                    });

            _nameProp = name.ToProperty(this, vm => vm.DisplayName);

            IObservable<string> description =
                s.Select(v => v?.Description)
                    .Catch((Exception e) =>
                    {
                        Log.VM.Warn(e, $"Failed to read description for {nameof(IGenICamNodeEnum)}");
                        return Observable.Empty(String.Empty);
                    });

            _descriptionProp = description.ToProperty(this, vm => vm.Description);

            // A null node emits once so that UpdateFromNode marks the entry unavailable. A real
            // node emits now and again on each Updated event. Switch drops the previous node's
            // handler when a new node arrives.
            s
                .Select(v => v == null
                    ? Observable.Return<IGenICamNode>(v)
                    : Observable.FromEvent<IGenICamNode>(h => v.Updated += h, h => v.Updated -= h).StartWith(v))
                .Switch()
                .Select(v =>
                {
                    IGenICamNodeEnum setting = (IGenICamNodeEnum)v;

                    UpdateFromNode(setting);

                    return setting;
                })
                .RetryWithBackoffStrategy(3, MelraLin.Utils.Extensions.ObservableExtensions.ExponentialBackoff)
                .Catch((Exception e) =>
                {
                    // An error that reaches here is logged and ends the stream, so later node
                    // updates stop reaching the view model.
                    Log.VM.Warn(e, $"Failed to read from settings node");

                    return Observable.Empty<IGenICamNode>();
                })
                .Subscribe()
                .AddTo(_cd);

            // Only the string half of ValueChanged is used, as an entry display name.
            // WithLatestFrom pairs each change with the newest non-null node, so changes made
            // before any node is read are dropped.
            Observable.FromEvent<Action<string, bool>, Tuple<string, bool>>((conv) => (d, b) => conv(Tuple.Create(d, b)),
                (h) => ValueChanged += h,
                (h) => ValueChanged -= h)
                .WithLatestFrom(s.Where(v => v != null),
                    (newValue, setting) =>
                    {
                        // The request is ignored when the node is not writable. First throws when
                        // no entry has that display name, and the retry and catch below handle
                        // that error.
                        if (setting.IsWritable)
                        {
                            //new value selected
                            setting.Value = setting.Entries.First(v => v.DisplayName == newValue.Item1);
                        }

                        return Unit.Default;
                    })
                .RetryWithBackoffStrategy(3, MelraLin.Utils.Extensions.ObservableExtensions.ExponentialBackoff)
                .Catch((Exception e) =>
                {
                    Log.VM.Warn(e, $"Failed to write to settings node");

                    return Observable.Empty<Unit>();
                })
                .Subscribe()
                .AddTo(_cd);
        }

        public void Dispose()
        {
            // Repeated calls return early. The flag is set in finally, so a dispose that throws is
            // not attempted again.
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

        void UpdateFromNode(IGenICamNodeEnum setting)
        {
            if (setting == null)
            {
                // An empty list rather than null keeps bound lists valid while the node is
                // missing.
                AvailableValues = new System.Collections.ObjectModel.ReadOnlyCollection<string>(new System.Collections.Generic.List<string>());
                IsAvailable = false;
                Enabled = false;
            }
            else
            {
                IsImplemented = setting.IsImplemented;
                IsAvailable = true;
                Enabled = setting.IsWritable;

                // Entries and the current value are copied only when the node is readable.
                // Otherwise the earlier values stay in place.
                if (setting.IsReadable)
                {
                    AvailableValues = setting.Entries.Select(v => v.DisplayName).ToList().AsReadOnly();
                    Value = setting.Value.DisplayName;
                }
            }
        }
    }
}

/*
 * Binds one enumeration node of a Spinnaker camera to a string-valued list entry. The
 * configurator's observable supplies the current IEnum node. Name and description follow that
 * node, and its Updated events refresh the choices, value and flags. The base entry's ValueChanged
 * events are written back to the node. Both pipelines retry and then log and stop, and Dispose
 * releases them together through one CompositeDisposable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MelraLin.Utils.Extensions;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using MelraLin.Utils;
using MelraLin.Video.Spinnaker;
using ReactiveUI;
using SpinnakerNET.GenApi;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    public class SettingsEntryListSpinnakerVM : SettingsEntryListValueVM<string>, IDisposable
    {
        private bool _isDisposed;
        readonly CompositeDisposable _cd = new CompositeDisposable();
        readonly ObservableAsPropertyHelper<string> _nameProp;
        readonly ObservableAsPropertyHelper<string> _descriptionProp;

        public SettingsEntryListSpinnakerVM(
            VideoSourceConfiguratorSpinnaker videoSourceConfigurator,
            string displayNameOverride,
            params string[] settingNames)
        {
            // An empty name list is rejected before any subscription is made.
            if(settingNames.IsEmpty()) throw new ArgumentException("settingNames");

            var setting = videoSourceConfigurator.GetSetting<IEnum>(settingNames);

            // A non-null override always wins; without one, a null node yields a null DisplayName.
            _nameProp = setting.Select(v => displayNameOverride ?? v?.DisplayName).ToProperty(this, vm => vm.DisplayName);
            _descriptionProp = setting.Select(v => v?.Description).ToProperty(this, vm => vm.Description);

            // Update all properties (except value) when the setting node changes
            setting
                .Select(v => v != null
                    ? Observable.FromEvent<NodeEventHandler, INode>(h => v.Updated += h, h => v.Updated -= h).StartWith(v)
                    : Observable.Return<INode>(null))
                .Switch()
                .Select(v =>
                {
                    // Switch drops the old node's Updated handler when a new node arrives, and
                    // StartWith reads each new node at once; a null node arrives here as null.
                    var s = (IEnum) v;
                    UpdateFromNode(s);
                    return s;
                })
                .RetryWithBackoffStrategy(
                    retryAttempts: 3,
                    strategy: n => MelraLin.Utils.Extensions.ObservableExtensions.ExponentialBackoff(n))
                .Catch((Exception e) =>
                {
                    // Once retries are exhausted the warning is logged and the sequence completes,
                    // so later node updates are no longer read.
                    Log.VM.Warn(e, "Failed to read from settings node");
                    return Observable.Empty<IEnum>();
                })
                .Subscribe()
                .AddTo(_cd);

            // Update node when value changes
            Observable.FromEvent<Action<string, bool>, Tuple<string, bool>>(
                    conv => (d, b) => conv(Tuple.Create(d, b)),
                    h => ValueChanged += h,
                    h => ValueChanged -= h)
                .CombineLatest(
                    setting.WhereNotNull(),
                    (newValue, node) => node.IsWritable ? node.Value = (EnumValue) newValue.Item1 : default(EnumValue))
                .RetryWithBackoffStrategy(
                    retryAttempts: 3,
                    strategy: n => MelraLin.Utils.Extensions.ObservableExtensions.ExponentialBackoff(n))
                .Catch((Exception e) =>
                {
                    // Through CombineLatest nothing is written until ValueChanged has fired, and a
                    // newly arrived node is also given the latest value; a read-only node yields
                    // default(EnumValue) instead.
                    Log.VM.Warn(e, "Failed to write to settings node");
                    return Observable.Empty<EnumValue>();
                })
                .Subscribe()
                .AddTo(_cd);
        }

        public override string DisplayName => _nameProp.Value;

        public override string Description => _descriptionProp.Value;

        public void Dispose()
        {
            if(_isDisposed) return;
            try
            {
                _nameProp.Dispose();
                _descriptionProp.Dispose();
                _cd.Dispose();
            }
            finally
            {
                // Set in finally so that a throwing disposal still marks the object disposed and
                // later calls return early.
                _isDisposed = true;
            }
        }

        void UpdateFromNode(IEnum setting)
        {
            if (setting == null)
            {
                AvailableValues = new ReadOnlyCollection<string>(new List<string>());
                IsAvailable = false;
                Enabled = false;
                return;
            }
            Enabled = setting.IsWritable;
            IsAvailable = setting.IsImplemented;
            // For an unreadable node, AvailableValues and Value keep their previous contents.
            if (setting.IsReadable)
            {
                AvailableValues = setting.Symbolics.ToList().AsReadOnly();
                Value = setting.Value;
            }
        }
    }
}

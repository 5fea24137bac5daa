/*
 * Binds one boolean camera setting node, looked up by name through the Spinnaker configurator, to
 * the bool settings entry in both directions. Name and description follow whichever node the
 * lookup currently yields. A read pipeline copies the node's state into the entry at once and
 * again on each Updated event. A write pipeline pushes Value changes to the node when it is
 * writable. Each pipeline retries three times with backoff, then logs the error and stops.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Spinnaker;
using ReactiveUI;
using SpinnakerNET;
using SpinnakerNET.GenApi;
using TelnoRen.Services.Logging;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
    public class SettingsEntryBoolValueSpinnakerVM : SettingsEntryBoolValueVM, IDisposable
    {
        private bool _isDisposed;
        private readonly ObservableAsPropertyHelper<string> _nameProp;
        private readonly ObservableAsPropertyHelper<string> _descriptionProp;

        public override string DisplayName => _nameProp.Value;
        public override string Description => _descriptionProp.Value;

        private readonly CompositeDisposable _cd = new CompositeDisposable();

        public SettingsEntryBoolValueSpinnakerVM(
            VideoSourceConfiguratorSpinnaker videoSourceConfigurator,
            string displayNameOverride,
            params string[] settingNames)
        {
            // At least one setting name is required for the lookup.
            if (settingNames.IsEmpty())
            {
                throw new ArgumentException(nameof(settingNames));
            }

            var settingsNode = videoSourceConfigurator.GetSetting<IBool>(settingNames);

            // The override always wins; without one the node's own name is used, or null while no
            // node is available.
            _nameProp = settingsNode
                .Select(v => displayNameOverride ?? v?.DisplayName)
	            .ToProperty(this, vm => vm.DisplayName);

            _descriptionProp = settingsNode
                .Select(v => v?.Description)
	            .ToProperty(this, vm => vm.Description);

			// Bind the value whenever the setting becomes available
	        settingsNode
				.Select(v =>
				{
					// Switch drops the Updated subscription of the previous node whenever the
					// lookup yields a new one.
					if (v != null)
					{
						// Wait until we have a value first, then start listening to the node updated
						return Observable.Return(v).Concat(Observable.FromEvent<NodeEventHandler, INode>(h => v.Updated += h, h => v.Updated -= h));
					}

					// A missing node still emits once, so UpdateFromNode marks the entry
					// unavailable and disabled.
					return Observable.Return<INode>(null);
				})
				.Switch()
				.Select(v =>
				{
					var setting = (IBool) v;
					UpdateFromNode(setting);
					return setting;
				})
				.RetryWithBackoffStrategy(3, n => MelraLin.Utils.Extensions.ObservableExtensions.ExponentialBackoff(n))
		        .Catch<IBool, Exception>(e =>
		        {
			        // Once the retries are used up, the stream completes, so the entry stops
			        // tracking the node.
			        Log.VM.Warn(e, "Failed to read from settings node");
			        return Observable.Empty<IBool>();
		        })
		        .Subscribe()
		        .AddTo(_cd);

			// Bind the value back to the written node value
			Observable.FromEvent<Action<bool, bool>, Tuple<bool, bool>>(conv => (d, b) => conv(Tuple.Create(d, b)), h => ValueChanged += h, h => ValueChanged -= h)
				.CombineLatest(settingsNode.WhereNotNull(), (newValue, setting) =>
				{
					// CombineLatest also runs when a new node arrives, so the last changed value
					// is written to the new node too. A read-only node is skipped.
					if (setting.IsWritable)
					{
						setting.Value = newValue.Item1;
					}

                    return newValue.Item1;
				})
				.RetryWithBackoffStrategy(3, n => MelraLin.Utils.Extensions.ObservableExtensions.ExponentialBackoff(n))
				.Catch<bool, Exception>(e =>
				{
					Log.VM.Warn(e, "Failed to write to settings node");
					return Observable.Empty<bool>();
				})
				.Subscribe()
				.AddTo(_cd);
        }

        private void UpdateFromNode(IBool setting)
        {
            // The current Value is left as it was when there is no node.
            if (setting == null)
            {
                IsAvailable = false;
                Enabled = false;
            }
            else
            {
                Enabled = setting.IsWritable;
                IsAvailable = setting.IsImplemented;
                if (setting.IsReadable)
                {
                    try
                    {
                        // The counter stays above zero only while the node value is copied into
                        // Value. Finally brings it back down even if reading the node or the
                        // setter throws.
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

        #region IDisposable

        public void Dispose()
        {
            // Repeated calls do nothing, and the flag is set even if disposal throws.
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
        #endregion
    }
}

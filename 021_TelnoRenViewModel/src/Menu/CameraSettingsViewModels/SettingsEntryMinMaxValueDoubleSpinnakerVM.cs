/*
 * Keeps a double-valued min/max settings entry in step with a Spinnaker float node from the video
 * source configurator. The node stream supplies the display name and description. Through each
 * node's Updated event, it also supplies the entry's availability, range, increment and value.
 * Values the entry raises through ValueChanged are written back to the latest non-null node. Both
 * pipelines pass errors through a backoff retry, then log a warning and end, and Dispose ends both
 * subscriptions.
 */
using MelraLin.Utils;
using MelraLin.Utils.Extensions;
using MelraLin.Video.Spinnaker;
using ReactiveUI;
using SpinnakerNET;
using SpinnakerNET.GenApi;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.Services.Logging;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace TelnoRen.ViewModel.Menu.CameraSettingsViewModels
{
	public class SettingsEntryMinMaxValueDoubleSpinnakerVM : SettingsEntryMinMaxValueVM<double>, IDisposable
	{
		private bool _isDisposed;
		private readonly CompositeDisposable _cd = new CompositeDisposable();

		private readonly ObservableAsPropertyHelper<string> _nameProp;
		public override string DisplayName => _nameProp.Value;
		private readonly ObservableAsPropertyHelper<string> _descriptionProp;
		public override string Description => _descriptionProp.Value;

		/// <summary>
		/// When set, this replaces the node's Max, but only on the next node update, because
		/// changing it does not refresh Max by itself.
		/// </summary>
		public double? MaxOverride { get; set; }

		public SettingsEntryMinMaxValueDoubleSpinnakerVM(VideoSourceConfiguratorSpinnaker videoSourceConfigurator, string displayNameOverride, params string[] settingNames)
		{
			if (settingNames.IsEmpty())
				throw new ArgumentException(nameof(settingNames));

			var node = videoSourceConfigurator.GetSetting<IFloat>(settingNames);

			_nameProp = node
				.Select(v => displayNameOverride ?? v?.DisplayName)
				.ToProperty(this, vm => vm.DisplayName);

			_descriptionProp = node
				.Select(v => v?.Description)
				.ToProperty(this, vm => vm.Description);

			// True when the node has a child whose name ends in "_inc" in any case; a null node or
			// null children give false.
			var hasInc = node.Select(v => v?.Children?.Any(c => c.Name.EndsWith("_inc", StringComparison.InvariantCultureIgnoreCase)) ?? false);

			//Monitor for changes in the node that our vm needs updated
			node
				.Select(v =>
				{
					// A null node is passed on as null, so the entry is marked unavailable and
					// disabled.
					if (v == null)
					{
						return Observable.Return<INode>(null);
					}

					// Emits the node at once and again on each Updated event; Switch drops the
					// previous node's handler when a new node arrives.
					return Observable.FromEvent<NodeEventHandler, INode>(
						h => v.Updated += h,
						h => v.Updated -= h)
						.StartWith(v);
				})
				.Switch()
				.WithLatestFrom(hasInc, (v, hasInc) =>
				{
					var setting = v as IFloat;
					// Applies the node to the entry as a side effect; the returned node is only
					// passed along.
					UpdateFromNode(setting, hasInc);
					return setting;
				})
				.RetryWithBackoffStrategy(3, n => MelraLin.Utils.Extensions.ObservableExtensions.ExponentialBackoff(n))
				.Catch((Exception e) =>
				{
					Log.VM.Warn(e, "Failed to read from settings node");
					return Observable.Empty<IFloat>();
				})
				.Subscribe()
				.AddTo(_cd);

			//Monitor for changes in the ViewModel's value
			Observable.FromEvent<Action<double, bool>, Tuple<double, bool>>
				(conv => (d, b) => conv(Tuple.Create(d, b)), h => this.ValueChanged += h, h => this.ValueChanged -= h)
				.CombineLatest(
					node.WhereNotNull(),
					(newValue, setting) =>
					{
						// CombineLatest also fires when a new node arrives, so the last entered
						// value is written to that node too; a read-only node skips the write but
						// the value is still emitted.
						if (setting.IsWritable)
							setting.Value = newValue.Item1;

						return newValue.Item1;
					})
				.RetryWithBackoffStrategy(3, n => MelraLin.Utils.Extensions.ObservableExtensions.ExponentialBackoff(n))
				.Catch((Exception e) =>
				{
					Log.VM.Warn(e, "Failed to write to settings node");
					return Observable.Empty<double>();
				})
				.Subscribe()
				.AddTo(_cd);
		}

		/// <summary>
		/// A second call returns early, and the flag is set even if a disposal throws.
		/// </summary>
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
				_isDisposed = true;
			}
		}

		private void UpdateFromNode(IFloat setting, bool hasIncrement)
		{
			if (setting == null)
			{
				// The previous range and value are left as they were.
				IsAvailable = false;
				Enabled = false;
				return;
			}

			Enabled = setting.IsWritable;
			IsAvailable = setting.IsImplemented;
			// An unreadable node changes only Enabled and IsAvailable.
			if (setting.IsReadable)
			{
				Max = MaxOverride ?? setting.Max;
				Min = setting.Min;
				if (hasIncrement)
				{
					var d = setting.Increment;
					// An increment of 0 is handled like a missing increment, and both give
					// float.MinValue.
					if (d == 0.0)
						Increment = float.MinValue;
					else
						Increment = d;
				}
				else
				{
					Increment = float.MinValue;
				}
				
				try
				{
					// The counter is non-zero while the node's value is assigned; the finally
					// keeps it balanced if the setter throws.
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

/*
 * Starts a capture whenever a trigger source in the capture model fires, or when called manually.
 * The constructor follows the model's capture sources, keeps those that are ITriggerSource, and
 * wraps each in a nested Trigger that hooks the source's Trigger event. DisposeMany disposes a
 * wrapper, and so unhooks it, when its source leaves the set or the subscription ends. Both paths
 * await StartCaptureAsync for a capture process task, then pass that task to a handler that only
 * logs its failure.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using MelraLin.MotionCatalyst.DomainModel.Collect;
using MelraLin.Utils;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.ProgramSettings;
using TelnoRen.Services.Logging;
using TelnoRen.Utilities;

namespace TelnoRen.Model.Capture
{
	public sealed class TriggerModel : IDisposable
	{
		public TriggerModel(ICaptureModel captureModel, IStartCaptureModel startCaptureModel, SettingsModel settingsModel)
		{
			if (captureModel == null)
			{
				throw new ArgumentNullException(nameof(captureModel));
			}

			if (settingsModel == null)
			{
				throw new ArgumentNullException(nameof(settingsModel));
			}

			_startCaptureModel = startCaptureModel ?? throw new ArgumentNullException(nameof(startCaptureModel));

			// The 'as' cast turns non-trigger sources into null and Filter drops them before
			// CreateTrigger, since Trigger's constructor throws on null.
			_triggersSub =
				captureModel.CaptureSources.Connect()
					.Transform(v => v as ITriggerSource)
					.Filter(v => v != null)
					.Transform(CreateTrigger)
					.DisposeMany()
					.SubCatchLog();
		}

		public void Dispose()
		{
			if (_isDisposed)
			{
				return;
			}

			// The finally block marks the model disposed even if ending the subscription throws,
			// so a second call does not retry.
			try
			{
				_triggersSub.Dispose();
			}
			finally
			{
				_isDisposed = true;
			}
		}

		public async Task InvokeSwingTriggerAsync()
		{
			Log.Model.Info("Manual trigger");
			// The awaited result is itself a task for the running capture process, so this method
			// returns once the start completes without waiting for the whole process.
			var captureProcessTask = await _startCaptureModel.StartCaptureAsync();
			HandleCaptureProcessFailure(captureProcessTask);
		}

		/// <summary>
		/// Async void lets the caller go on; any exception from the process is caught and logged
		/// here and never reaches the caller.
		/// </summary>
		private static async void HandleCaptureProcessFailure(Task captureProcessTask)
		{
			try
			{
				await captureProcessTask;
			}
			catch (Exception ex)
			{
				Log.Model.Error(ex, "Capture process failed");
			}
		}

		private Trigger CreateTrigger(ITriggerSource triggerSource)
		{
			return new Trigger(this, triggerSource);
		}

		private async Task HandleTriggerAsync(TimeSpan time)
		{
			var captureProcessTask = await _startCaptureModel.StartCaptureAsync(time);
			HandleCaptureProcessFailure(captureProcessTask);
		}

		#region Fields

		private readonly IStartCaptureModel _startCaptureModel;
		private readonly IDisposable _triggersSub;
		private bool _isDisposed;

		#endregion

		#region Trigger

		/// <summary>
		/// Links one trigger source's event to the owning model until disposed.
		/// </summary>
		private sealed class Trigger : IDisposable
		{
			public Trigger(TriggerModel triggerModel, ITriggerSource triggerSource)
			{
				_triggerModel = triggerModel ?? throw new ArgumentNullException(nameof(triggerModel));
				_triggerSource = triggerSource ?? throw new ArgumentNullException(nameof(triggerSource));

				_triggerSource.Trigger += TriggerSource_Trigger;
			}

			public void Dispose()
			{
				if (_isDisposed)
				{
					return;
				}

				try
				{
					_triggerSource.Trigger -= TriggerSource_Trigger;
				}
				finally
				{
					_isDisposed = true;
				}
			}

			private void TriggerSource_Trigger(TimeSpan time)
			{
				Log.Model.Info($"Trigger from {_triggerSource.GetType().Name}, time {time}");

				// The event handler is synchronous, so the async start runs without being awaited
				// here; the source's time becomes the trigger time for StartCaptureAsync.
				TaskUtils.RethrowExceptions(_triggerModel.HandleTriggerAsync(time));
			}

			#region Fields

			private readonly TriggerModel _triggerModel;
			private readonly ITriggerSource _triggerSource;
			private bool _isDisposed;

			#endregion
		}

		#endregion
	}
}

using MelraLin.Collect.Core.PressurePad;
using MelraLin.MotionCatalyst.DomainModel;
using MotionCatalyst.Logging;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace TelnoRen.Model.Collect.SensorPlate;

/// <summary>
/// Coordinates zero set baseline capture across multiple devices and handles user feedback
/// </summary>
public sealed class SensorPlateZeroSetCoordinator : ReactiveObject, IDisposable
{
	private static class BaselineConfig
	{
		/// <summary>
		/// Capture length passed to each device; the progress bar runs longer (2.5 s against 2 s)
		/// so it only fills after the devices should have finished sampling.
		/// </summary>
		public const double CaptureDurationSeconds = 2.0;
		/// <summary>
		/// Must stay at or above the capture duration, or CaptureZeroSetBaseline would run before
		/// the devices have collected their samples.
		/// </summary>
		public const double ProgressDurationMs = 2500.0;
		/// <summary>
		/// With a 2500 ms duration this gives about 25 progress updates, e.g. 0.04, 0.08 … up to
		/// 1.0.
		/// </summary>
		public const double UpdateIntervalMs = 100.0;
	}

	private readonly IReadOnlyCollection<IPressurePadDevice> _pressurePadDevices;
	private readonly CancellationTokenSource _disposeCts = new();
	private readonly CancellationToken _disposeToken;
	/// <summary>
	/// BehaviorSubject so late subscribers and the synchronous getters see the current value.
	/// </summary>
	private readonly BehaviorSubject<bool> _zeroSetInProgressSubject = new(false);
	private readonly BehaviorSubject<double> _zeroSetProgressSubject = new(0.0);
	private readonly BehaviorSubject<string> _statusTextSubject = new("No baseline set");
	private bool _isDisposed;

	public IObservable<string> StatusText => _statusTextSubject.AsObservable();
	public IObservable<bool> ZeroSetInProgress => _zeroSetInProgressSubject.AsObservable();
	public IObservable<double> ZeroSetProgress => _zeroSetProgressSubject.AsObservable();
	public IObservable<string> SetBaselineButtonText => _zeroSetInProgressSubject
		.Select(inProgress => inProgress ? "Setting Baseline..." : "Set Baseline");
	public IObservable<bool> CanSetBaseline => _zeroSetInProgressSubject.Select(inProgress => !inProgress);
	/// <summary>
	/// Saving happens only after a successful capture; a failed or cancelled capture saves nothing.
	/// </summary>
	public async System.Threading.Tasks.Task SetAndSaveZeroSetBaselineAsync(string? captureMetadata = null)
	{
		if (!await SetZeroSetBaselineAsync())
		{
			return;
		}

		foreach(var device in _pressurePadDevices)
		{
			try
			{
				// One device failing to save is logged and does not stop the others from being
				// saved.
				var savedFilePath = device.ZeroSetCapture.SaveZeroSetBaseline(null, captureMetadata);
				if (savedFilePath != null) 
				{ 
					Log.Model.Info($"Zero set baseline saved for device {device.Identifier} to {savedFilePath}");
				}
				else
				{
					Log.Model.Warn($"Failed to save zero set baseline for device {device.Identifier}");
				}
			}
			catch (Exception ex)
			{
				Log.Model.Error(ex, $"Error saving zero set baseline for device {device.Identifier}");
			}
		}

	}

	public SensorPlateZeroSetCoordinator(
		IReadOnlyCollection<IPressurePadDevice> pressurePadDevices)
	{
		_pressurePadDevices = pressurePadDevices ?? throw new ArgumentNullException(nameof(pressurePadDevices));
		// Copied once so the token stays readable after Dispose disposes the source.
		_disposeToken = _disposeCts.Token;

		// Subscribe to baseline state changes
		foreach (var device in _pressurePadDevices)
		{
			// Unsubscribed in Dispose; the devices would otherwise keep this instance alive
			// through the handler.
			device.ZeroSetCapture.ZeroSetBaselineStateChanged += OnBaselineStateChanged;
		}

		// Initialize status
		UpdateStatusText();
	}

	/// <summary>
	/// Sets zero set baseline across all pressure plate devices with user feedback
	/// </summary>
	public async Task<bool> SetZeroSetBaselineAsync()
	{
		try
		{
			// An empty device collection is reported as a failure rather than an instantly
			// finished capture.
			if (_pressurePadDevices.Count == 0)
			{
				Log.Model.Warn("No pressure pad devices available for zero set baseline capture");
				return false;
			}

			// Checked after the device count, so a disposed coordinator with no devices still logs
			// the warning.
			if (_isDisposed)
			{
				return false;
			}

			// Taken locally so the cancellation filter below tests the same token that was thrown
			// on.
			var token = _disposeToken;
			try
			{
				// Start the zero set baseline process with progress
				_zeroSetInProgressSubject.OnNext(true);
				_zeroSetProgressSubject.OnNext(0.0);

				Log.Model.Info($"Starting zero set baseline capture for {_pressurePadDevices.Count} device(s)");

				// Start capture on all devices
				foreach (var device in _pressurePadDevices)
				{
					device.ZeroSetCapture.StartZeroSetBaseline(BaselineConfig.CaptureDurationSeconds);
					Log.Model.Info($"Started automatic zero set baseline capture for device: {device.Identifier}");
				}

				// Progress animation with cancellation support
				var progressDuration = TimeSpan.FromMilliseconds(BaselineConfig.ProgressDurationMs);
				var startTime = DateTime.UtcNow;
				var updateInterval = TimeSpan.FromMilliseconds(BaselineConfig.UpdateIntervalMs);

				// Progress is computed from wall-clock time, so a slow Task.Delay skips steps
				// instead of stretching the bar.
				while (DateTime.UtcNow - startTime < progressDuration)
				{
					var elapsed = DateTime.UtcNow - startTime;
					// Clamped because elapsed can slightly exceed the duration before the loop
					// condition is rechecked.
					var progress = Math.Min(1.0, elapsed.TotalMilliseconds / progressDuration.TotalMilliseconds);
					_zeroSetProgressSubject.OnNext(progress);

					await Task.Delay(updateInterval);
					// Checked after each delay so disposal stops the loop within one update
					// interval.
					token.ThrowIfCancellationRequested();
				}

				_zeroSetProgressSubject.OnNext(1.0);
				// Lets subscribers render the full bar before it resets.
				await Task.Delay(100);

				// Mark progress as complete
				_zeroSetInProgressSubject.OnNext(false);
				// Progress resets before capturing, so the UI is idle while CaptureZeroSetBaseline
				// runs.
				_zeroSetProgressSubject.OnNext(0.0);

				// Stop if disposed before the baseline is captured
				token.ThrowIfCancellationRequested();

				// Capture baseline on all devices
				foreach (var device in _pressurePadDevices)
				{
					device.ZeroSetCapture.CaptureZeroSetBaseline(100);
					Log.Model.Info($"Completed zero set baseline capture for device: {device.Identifier}");
				}
				// Short pause after capture before reporting success to callers.
				await Task.Delay(200);

				Log.Model.Info("Zero set baseline capture completed for all devices");
				return true;
			}
			catch (OperationCanceledException) when (token.IsCancellationRequested)
			{
				// Returns false without an error log; disposal is an expected way to end the
				// capture.
				Log.Model.Info("Zero set baseline capture cancelled before the baseline was captured");
				return false;
			}
			catch (Exception ex)
			{
				Log.Model.Error(ex, "Failed to set zero set baseline");
				_zeroSetInProgressSubject.OnNext(false);
				_zeroSetProgressSubject.OnNext(0.0);
				return false;
			}
			finally
			{
				// Runs on every path, so the in-progress flag never stays true after a return or
				// exception.
				_zeroSetInProgressSubject.OnNext(false);
				_zeroSetProgressSubject.OnNext(0.0);
			}
		}
		catch (Exception ex)
		{
			Log.Model.Error(ex, "Failed to set zero set baseline");
			return false;
		}
	}

	/// <summary>
	/// Clears zero set baseline from all pressure plate devices
	/// </summary>
	/// <param name="deleteSavedFiles">If true, deletes saved baseline files from disk. If false, only clears in-memory baseline.</param>
	public void ClearZeroSetBaseline(bool deleteSavedFiles = false)
	{
		try
		{
			if (_pressurePadDevices.Count == 0)
			{
				Log.Model.Warn("No pressure pad devices available for zero set baseline reset");
				return;
			}

			// Always clear in-memory baseline
			ClearInMemoryBaseline();

			// Only delete saved files if explicitly requested (e.g., user-initiated reset)
			// If just clearing in-memory baseline, keep saved files so they can be restored if needed
			if (deleteSavedFiles)
			{
				DeleteSavedBaselineFiles();
				Log.Model.Info("Zero set baseline cleared and saved files deleted");
			}
			else
			{
				Log.Model.Info("Zero set baseline cleared, saved files preserved");
			}
		}
		catch (Exception ex)
		{
			Log.Model.Error(ex, "Failed to clear zero set baseline");
		}
	}

	/// <summary>
	/// Checks if any devices have saved baseline files on disk
	/// </summary>
	public bool HasSavedFiles() => _pressurePadDevices.Any(device => device.ZeroSetCapture.HasSavedZeroSetBaseline(null));

	/// <summary>
	/// Gets the current status text synchronously
	/// </summary>
	public string GetCurrentStatusText() => _statusTextSubject.Value;

	/// <summary>
	/// Gets the current in-progress state synchronously
	/// </summary>
	public bool GetIsInProgress() => _zeroSetInProgressSubject.Value;

	/// <summary>
	/// Handler for zero set baseline state changes
	/// </summary>
	private void OnBaselineStateChanged(PressurePadIdentifier identifier, bool isBaseCaptured)
	{
		Log.Model.Debug($"Baseline state changed for device {identifier}: {isBaseCaptured}");
		UpdateStatusText();
	}

	/// <summary>
	/// Updates the status text based on current baseline state
	/// </summary>
	private void UpdateStatusText()
	{
		try
		{
			// Snapshot so the count and the captured tally come from the same list.
			var devices = _pressurePadDevices.ToList();
			var deviceCount = devices.Count;

			if (deviceCount == 0)
			{
				_statusTextSubject.OnNext("No sensor devices found");
				return;
			}

			var baselineCapturedCount = devices.Count(d => d.ZeroSetCapture.IsZeroSetBaselineCaptured);
			Log.Model.Debug($"Updating baseline status: {baselineCapturedCount}/{deviceCount} devices have baseline captured");

			// Update status based on how many devices have baseline
			var statusText = baselineCapturedCount switch
			{
				0 => "No baseline set",
				var count when count == deviceCount => "Baseline set",
				_ => $"Baseline: {baselineCapturedCount}/{deviceCount} devices"
			};

			_statusTextSubject.OnNext(statusText);
		}
		catch (Exception ex)
		{
			Log.Model.Error(ex, "Error updating zero set status");
			// Any failure reading device state shows a neutral text instead of a stale one.
			_statusTextSubject.OnNext("Status unknown");
		}
	}

	/// <summary>
	/// Clears in-memory baseline from all devices
	/// </summary>
	private void ClearInMemoryBaseline()
	{
		foreach (var device in _pressurePadDevices)
		{
			device.ZeroSetCapture.ResetZeroSetBaseline();
			Log.Model.Info($"Zero set baseline cleared for pressure pad device: {device.Identifier}");
		}
	}

	/// <summary>
	/// Deletes saved baseline files from disk for all devices
	/// </summary>
	private void DeleteSavedBaselineFiles()
	{
		foreach (var device in _pressurePadDevices)
		{
			try
			{
				// A false result means there was nothing to delete, which is logged at debug level
				// rather than as an error.
				if (device.ZeroSetCapture.DeleteSavedZeroSetBaseline(null))
				{
					Log.Model.Info($"Saved zero set baseline file deleted for device: {device.Identifier}");
				}
				else
				{
					Log.Model.Debug($"No saved baseline file to delete for device: {device.Identifier}");
				}
			}
			catch (Exception ex)
			{
				Log.Model.Error(ex, $"Failed to delete saved baseline file for device: {device.Identifier}");
			}
		}
	}

	#region IDisposable Implementation

	public void Dispose()
	{
		// Repeated calls are ignored; the subjects must not be completed twice.
		if (_isDisposed)
		{
			return;
		}

		try
		{
			// Unsubscribe from events
			foreach (var device in _pressurePadDevices)
			{
				device.ZeroSetCapture.ZeroSetBaselineStateChanged -= OnBaselineStateChanged;
			}

			// Cancel any ongoing operations and dispose CTS
			_disposeCts.Cancel();
			// Cancel comes before Dispose so a running SetZeroSetBaselineAsync sees the
			// cancellation through its stored token.
			_disposeCts.Dispose();

			// Complete observables
			_zeroSetInProgressSubject.OnCompleted();
			_zeroSetProgressSubject.OnCompleted();
			_statusTextSubject.OnCompleted();
		}
		finally
		{
			// Set in finally so a throw during cleanup still marks the instance disposed.
			_isDisposed = true;
		}
	}

	#endregion
}

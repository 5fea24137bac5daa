/*
 * Turns one capture source entry into display-ready properties. Each property comes from an
 * observable of one entry property, mapped to text or a flag and bound through
 * ObservableAsPropertyHelper so change notifications follow the entry. Every pipeline logs any
 * exception and then completes, so the property keeps its last value instead of faulting. Dispose
 * releases all the helpers once, after which the nullable-backed getters fall back to their
 * defaults.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using MotionCatalyst.Logging;
using ReactiveUI;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.ViewModel.Interfaces;

namespace TelnoRen.ViewModel.Analysis;

public sealed class TakeDataSourceCaptureVM : ReactiveObject, ITakeDataSourceCaptureVM, IDisposable
{
	private bool _isDisposed;
	private ObservableAsPropertyHelper<double>? _serializeProgress;
	private ObservableAsPropertyHelper<string>? _state;
	private ObservableAsPropertyHelper<bool>? _isIndeterminateProp;
	private ObservableAsPropertyHelper<bool>? _isCompleteProp;
	private ObservableAsPropertyHelper<string>? _errorMessageProp;
	private ObservableAsPropertyHelper<bool>? _hasErrorMessageProp;
	private readonly ObservableAsPropertyHelper<string> _infoMessageProp;
	private readonly ObservableAsPropertyHelper<bool> _hasInfoMessageProp;

	public TakeDataSourceCaptureVM(ITakeCaptureSourceEntry takeCaptureSourceEntry)
	{
		// Only a null Name throws here, reported under the parameter's name.
		Name = takeCaptureSourceEntry.Name ?? throw new ArgumentNullException(nameof(takeCaptureSourceEntry));
		ToolTip = takeCaptureSourceEntry.Source.DetailedName;

		// A state missing from StateToFriendlyName throws inside Select; Catch logs it and
		// completes the stream, leaving State at its last text.
		_state = takeCaptureSourceEntry.WhenAnyValue(v => v.State).Select(StateToFriendlyName).Catch<string, Exception>(e =>
		{
			Log.VM.Error(e, "Error when retrieving state");
			return Observable.Empty<string>();
		}).ToProperty(this, x => x.State);

		// A null Info becomes an empty string, and the initial value is also empty, so InfoMessage
		// is never null while the helper exists.
		_infoMessageProp = takeCaptureSourceEntry.WhenAnyValue(v => v.Info).Select(e => e ?? string.Empty).Catch<string, Exception>(e =>
			{
				Log.VM.Error(e, "Error when retrieving the info message");
				return Observable.Empty<string>();
			})
			.ToProperty(this, x => x.InfoMessage, string.Empty);

		// Whitespace-only info counts as no message, so HasInfoMessage can be false while
		// InfoMessage is not empty.
		_hasInfoMessageProp = takeCaptureSourceEntry.WhenAnyValue(v => v.Info).Select(e => !string.IsNullOrWhiteSpace(e)).Catch<bool, Exception>(e =>
			{
				Log.VM.Error(e, "Error when determining whether there are info messages or not");
				return Observable.Empty<bool>();
			})
			.ToProperty(this, x => x.HasInfoMessage);

		_errorMessageProp = takeCaptureSourceEntry.WhenAnyValue(v => v.Error).Select(e => e?.Message ?? string.Empty).Catch<string, Exception>(e =>
			{
				Log.VM.Error(e, "Error when retrieving the error message");
				return Observable.Empty<string>();
			})
			.ToProperty(this, x => x.ErrorMessage, string.Empty);

		// True only when an error exists and its Message is not null; an error with an empty
		// message still counts.
		_hasErrorMessageProp = takeCaptureSourceEntry.WhenAnyValue(v => v.Error).Select(e => e?.Message is not null).Catch<bool, Exception>(e =>
			{
				Log.VM.Error(e, "Error when determining whether there are error messages or not");
				return Observable.Empty<bool>();
			})
			.ToProperty(this, x => x.HasErrorMessage);

		// Only the Finished state counts as complete; Failed, Cancelled and TimedOut stay false.
		_isCompleteProp = takeCaptureSourceEntry.WhenAnyValue(v => v.State).Select(v => v == TakeCaptureSourceEntryState.Finished).Catch<bool, Exception>(e =>
			{
				Log.VM.Error(e, "Error when determining whether capture is completed or not");
				return Observable.Empty<bool>();
			})
			.ToProperty(this, x => x.IsComplete);

		_serializeProgress = takeCaptureSourceEntry.WhenAnyValue(v => v.SerializeProgress)
			.Catch<double, Exception>(e =>
			{
				Log.VM.Error(e, "Error when determining progress");
				return Observable.Empty<double>();
			})
			.ToProperty(this, x => x.SerializeProgress);

		// SupportsProgress is read again on each progress change rather than observed. The value
		// is true when the source reports progress or progress has reached 1.
		var indeterminate = takeCaptureSourceEntry.WhenAnyValue(v => v.SerializeProgress).Select(v => takeCaptureSourceEntry.Source.SupportsProgress || v >= 1);
		// Negated, so IsIndeterminate is true only while the source lacks progress support and
		// progress is below 1: at 0.4 it is true, at 1.0 it is false.
		_isIndeterminateProp = indeterminate.Select(v => !v).Catch<bool, Exception>(e =>
			{
				Log.VM.Error(e, "Error when retrieving a value for the IsIndeterminate property");
				return Observable.Empty<bool>();
			})
			.ToProperty(this, v => v.IsIndeterminate);
	}

	public bool HasInfoMessage => _hasInfoMessageProp.Value;
	public string InfoMessage => _infoMessageProp.Value;
	/// <summary>
	/// These helpers are set to null by Dispose, after which the getters return false, an empty
	/// string or 0.
	/// </summary>
	public bool HasErrorMessage => _hasErrorMessageProp?.Value ?? false;
	public string ErrorMessage => _errorMessageProp?.Value ?? string.Empty;

	[SuppressMessage("Code analysis", "CA1721")]
	public bool IsComplete => _isCompleteProp?.Value ?? false;

	public string Name { get; }
	public string ToolTip { get; }

	[SuppressMessage("Code analysis", "CA1721")]
	public bool IsIndeterminate => _isIndeterminateProp?.Value ?? false;

	public double SerializeProgress => _serializeProgress?.Value ?? 0;

	public string State => _state?.Value ?? string.Empty;

	/// <summary>
	/// Throws ArgumentOutOfRangeException for any value not listed, which the State pipeline's
	/// Catch turns into a log entry.
	/// </summary>
	private string StateToFriendlyName(TakeCaptureSourceEntryState takeCaptureSourceEntryState)
	{
		switch (takeCaptureSourceEntryState)
		{
			case TakeCaptureSourceEntryState.NotStarted: return "Not started";
			case TakeCaptureSourceEntryState.CaptureCollecting: return "Collecting";
			case TakeCaptureSourceEntryState.CaptureCollected: return "Collected";
			case TakeCaptureSourceEntryState.CaptureSerializing: return "Encoding";
			case TakeCaptureSourceEntryState.CaptureSerialized: return "Encoded";
			case TakeCaptureSourceEntryState.Saving: return "Saving";
			case TakeCaptureSourceEntryState.TimedOut: return "Timed out";
			// Failed and Cancelled show the enum member name as is.
			case TakeCaptureSourceEntryState.Failed:
			case TakeCaptureSourceEntryState.Cancelled:
				return takeCaptureSourceEntryState.ToString();
			case TakeCaptureSourceEntryState.Finished: return "Finished";
			default:
				throw new ArgumentOutOfRangeException(nameof(takeCaptureSourceEntryState), takeCaptureSourceEntryState, null);
		}
	}

	public void Dispose()
	{
		// Makes repeated calls do nothing.
		if (_isDisposed)
			return;

		try
		{
			_infoMessageProp.Dispose();
			_hasInfoMessageProp.Dispose();
			_errorMessageProp?.Dispose();
			// Clearing the field makes the matching getter return its default after disposal.
			_errorMessageProp = null;
			_hasErrorMessageProp?.Dispose();
			_hasErrorMessageProp = null;
			_state?.Dispose();
			_state = null;
			_serializeProgress?.Dispose();
			_serializeProgress = null;
			_isIndeterminateProp?.Dispose();
			_isIndeterminateProp = null;
			_isCompleteProp?.Dispose();
			_isCompleteProp = null;
		}
		finally
		{
			// Set in finally, so a throwing disposal still marks the instance as disposed and
			// later calls skip the remaining helpers.
			_isDisposed = true;
		}
	}
}

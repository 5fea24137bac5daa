/*
 * Base for per-source capture problem checks. Derived classes set Description and Severity, then
 * raise or clear IsProblemDetected from Update or from their own subscriptions. Property changes
 * are published through ReactiveUI, and each change of IsProblemDetected to true writes one
 * warning naming the source, severity and description.
 */
using MelraLin.Utils.Types;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.Model.Interfaces.Capture;
using TelnoRen.Utilities;
using System.Reactive.Linq;

namespace TelnoRen.Model.Capture;

public abstract class CaptureSourceProblemHeuristicBase : ReactiveObject, ICaptureModelProblemHeuristic
{
	private string _description;
	private bool _isDisposed;
	private bool _isProblemDetected;
	private SeverityEnum _severity;
	private readonly IDisposable _logWarningSub;

	public abstract void Update(
		TimeInterval triggerTimeInterval,
		TimeSpan triggerTime);
	
	protected readonly ICaptureModelSource CaptureModelSource;

	protected CaptureSourceProblemHeuristicBase(ICaptureModelSource captureModelSource)
	{
		this.CaptureModelSource = captureModelSource ?? throw new ArgumentNullException(nameof(captureModelSource));

		// WhenAnyValue also emits the current value, which starts false. DistinctUntilChanged plus
		// the true filter log once per false-to-true transition, not on every Update. Severity and
		// Description are read at log time, so they must be set before the flag.
		_logWarningSub = this.WhenAnyValue(v => v.IsProblemDetected)
			.DistinctUntilChanged()
			.Where(v => v)
			.Subscribe(_ =>
			{
				global::MotionCatalyst.Logging.Log.Model.Warn(
					$"{SourceName}: Problem detected, Severity: {Severity}, Description: {Description}");
			});
	}
	public string SourceName => CaptureModelSource.Name;

	public bool IsProblemDetected
	{
		get => _isProblemDetected;
		protected set => this.RaiseAndSetIfChanged(ref _isProblemDetected, value);
	}

	public string Description
	{
		get => _description;
		protected set => this.RaiseAndSetIfChanged(ref _description, value);
	}
	
	public SeverityEnum Severity
	{
		get => _severity;
		protected set => this.RaiseAndSetIfChanged(ref _severity, value);
	}

	public virtual void Dispose()
	{
		if (_isDisposed)
		{
			return;
		}

		// The finally block marks the instance disposed even if disposing the subscription throws,
		// so a second Dispose returns at once.
		try
		{
			_logWarningSub.Dispose();
		}
		finally
		{
			_isDisposed = true;
		}
	}
}

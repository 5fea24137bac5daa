using System;
using System.ComponentModel;
using System.Reactive.Linq;
using MelraLin.Utils.Types;
using MotionCatalyst.Logging;
using ReactiveUI;
using Splat;
using TelnoRen.Model.Interfaces;

namespace TelnoRen.Model.Capture.ProblemHeuristic
{
    /// <summary>
    /// |------------|--------------------------------|----------|
    /// | SP Source  | Problem                        | Severity |
    /// |------------|--------------------------------|----------|
    /// | Camera     | Wi-Fi connection               | Warning  |
    /// | Camera     | Very low framerate (<30% SINGLE BALL CAMERA CAPTURE) | Critical |
    /// | Camera     | Very high latency (>500 ms)    | Warning  |
    /// | Foot Pads  | Wi-Fi connection               | Warning  |
    /// | Foot Pads  | Bluetooth connected            | Info     |
    /// | Foot Pads  | OpenField cannot be determined | Critical |
    /// | Radar      | Not connected                  | Info     |
    /// | TeeMachine | Not connected                  | Info     |
    /// | Ballistic  | Not connected                  | Info     |
    /// | Launch     | Not ready (automatic motor power/camera shooter configured) | Critical |
    /// | Putting    | Not connected                  | Info     |
    /// | Putting    | Camera missing                 | Info     |
    /// | Putting    | Stimp Table missing            | Info     |
    /// |------------|--------------------------------|----------|
    /// </summary>
    public abstract class CaptureSourceProblemHeuristicBase: ReactiveObject, ICaptureModelProblemHeuristic
    {
        protected readonly ICaptureModelSource CaptureModelSource;
        private string _description;
        private string _shortDescription;
        private bool _isDisposed;
        private bool _isProblemDetected;
        private SeverityEnum _severity;
        private readonly IDisposable _logWarningSub;
        private string _technicalDetails = string.Empty;
        private static readonly TimeSpan DefaultHysteresisDuration = TimeSpan.FromSeconds(1);
        private TimeSpan? _problemClearedTime;

        /// <summary>
        /// This can be the camera name, or foot pad name, or tee machine, etc.
        /// </summary>
        public string SourceName => CaptureModelSource.Name;

        /// <summary>
        /// Problem detected means this captute source provider implementation will update its description, severity and problem detection.
        /// </summary>
        public bool IsProblemDetected
        {
            get => _isProblemDetected;
            // ReSharper disable once PropertyCanBeMadeInitOnly.Global
            protected set => this.RaiseAndSetIfChanged(ref _isProblemDetected, value);
        }

        /// <summary>
        /// Used for user notification message, and logging when the problem was seen for the first time
        /// </summary>
        public string Description
        {
            get => _description;
            // ReSharper disable once PropertyCanBeMadeInitOnly.Global
            protected set => this.RaiseAndSetIfChanged(ref _description, value);
        }

        public SeverityEnum Severity
        {
            get => _severity;
            // ReSharper disable once PropertyCanBeMadeInitOnly.Global
            protected set => this.RaiseAndSetIfChanged(ref _severity, value);
        }

        public string ShortDescription
        {
            get => _shortDescription ?? Description;
            // ReSharper disable once PropertyCanBeMadeInitOnly.Global
            protected set => this.RaiseAndSetIfChanged(ref _shortDescription, value);
        }

        /// <summary>
        /// Technical details about the diagnostic / measurement (e.g. "Source 3, Level 1, Count 12")
        /// </summary>
        public string TechnicalDetails
        {
            get => _technicalDetails;
            // ReSharper disable once PropertyCanBeMadeInitOnly.Global
            protected set => this.RaiseAndSetIfChanged(ref _technicalDetails, value);
        }

        /// <summary>
        /// Unique identifier for this diagnostic instance.
        /// </summary>
        public abstract string HeuristicId { get; }

        /// <summary>
        /// Icon to display for this alert
        /// </summary>
        public abstract string IconName { get; }

        /// <summary>
        /// Problem tooltip text.
        /// </summary>
        public virtual string TooltipText => Description;

        /// <summary>
        /// Guidance on how to repair the issue
        /// </summary>
        public virtual string RepairGuidance => string.Empty;

        /// <summary>
        /// Link to documentation
        /// </summary>
        public virtual string HelpUrl => string.Empty;

        /// <summary>
        /// Whether the user can dismiss this alert
        /// </summary>
        public virtual bool IsDismissible => Severity == SeverityEnum.Info;
        
        /// <summary>
        /// Returns the configured hysteresis duration. When a problem clears, the diagnostic
        /// remains visible for this long before actually changing state.
        /// </summary>
        protected virtual TimeSpan HysteresisDuration => DefaultHysteresisDuration;

        protected CaptureSourceProblemHeuristicBase(ICaptureModelSource captureModelSource)
        {
            CaptureModelSource = captureModelSource ?? throw new ArgumentNullException(nameof(captureModelSource));

            // Logs once per transition to detected; repeated true values do not log again.
            _logWarningSub = this.WhenAnyValue(v => v.IsProblemDetected)
                .DistinctUntilChanged()
                .Where(v => v)
                .Subscribe(_ =>
                {
                    Log.Model.Warn($"{SourceName}: Problem detected, Severity: {Severity}, Description: {Description}");
                });
        }

        public abstract void Update(TimeInterval triggerTimeInterval, TimeSpan triggerTime);

        /// <summary>
        /// Sets problem detection with hysteresis. When transitioning from detected to not-detected,
        /// the diagnostic stays visible for <see cref="HysteresisDuration"/> after the state change.
        /// </summary>
        protected void SetProblemDetected(bool problemDetected, TimeSpan currentTime)
        {
            // Clearing records the time; a return within HysteresisDuration is ignored, so a
            // flapping problem does not reappear at once.
            if (problemDetected)
            {
                // Suppress re-showing if problem clears and returns within hysteresis window
                if (_problemClearedTime.HasValue &&
                    (currentTime - _problemClearedTime.Value) < HysteresisDuration)
                    return;

                _problemClearedTime = null;
                IsProblemDetected = true;
            }
            else
            {
                // Start hysteresis countdown when problem clears
                if (IsProblemDetected)
                    _problemClearedTime = currentTime;

                IsProblemDetected = false;
            }
        }

        /// <summary>
        /// Resets hysteresis state. Call from subclass Update when a problem is explicitly cleared (e.g. reset pressed).
        /// </summary>
        protected void ResetHysteresis()
        {
            _problemClearedTime = null;
        }

        public virtual void Dispose()
        {
            if (_isDisposed) return;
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
}

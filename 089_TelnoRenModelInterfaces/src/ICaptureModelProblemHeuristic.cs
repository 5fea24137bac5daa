/*
 * A reactive, disposable, loggable problem check. It exposes severity and display texts, an
 * optional help URL and icon name, and whether it can be dismissed.
 */
using ReactiveUI;

namespace TelnoRen.Model.Interfaces {
    public interface ICaptureModelProblemHeuristic: IReactiveObject, IDisposable, Splat.IEnableLogger {
        string Description { get; }
        bool IsProblemDetected { get; }
        SeverityEnum Severity { get; }
        string SourceName { get; }
        string ShortDescription { get; }
        string TechnicalDetails { get; }
        string TooltipText { get; }
        string RepairGuidance { get; }
        string? HelpUrl { get; }
        string HeuristicId { get; }
        bool IsDismissible { get; }
        string? IconName { get; }

        /// <summary>
        /// Receives the trigger time interval and trigger time that determine what is checked.
        /// </summary>
        void Update(MelraLin.Utils.Types.TimeInterval triggerTimeInterval, TimeSpan triggerTime);
    }
}

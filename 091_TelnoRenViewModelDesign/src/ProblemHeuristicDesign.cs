/*
 * Implements ICaptureModelProblemHeuristic as a plain settable holder for sample problems. Update
 * and Dispose do nothing, so IsProblemDetected changes only when it is assigned directly.
 */
namespace TelnoRen.ViewModel.Design;

using System;
using System.ComponentModel;
using MelraLin.DomainModel.Core;
using MelraLin.MotionCatalyst.DomainModel;
using MelraLin.Utils.Types;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Capture;

public sealed class ProblemHeuristicDesign : ReactiveObject, ICaptureModelProblemHeuristic
{
    /// <summary>
    /// These are plain auto-properties, so despite the ReactiveObject base, setting them raises no
    /// change notification.
    /// </summary>
    public string SourceName { get; set; }

    public bool IsProblemDetected { get; set; }

    public string Description { get; set; }
    public string ShortDescription { get; set; }
    public string TechnicalDetails { get; set; }
    public string TooltipText { get; set; }
    public string RepairGuidance { get; set; }
    public string HelpUrl { get; set; }
    public string HeuristicId { get; set; }

    public void Update(TimeInterval triggerTimeInterval, TimeSpan triggerTime)
    {
    }

    public SeverityEnum Severity { get; set; }

    /// <summary>
    /// IconName "Alert" and IsDismissible true apply unless an object initializer sets them; the
    /// initializers in AnalysisCaptureDesignVM set only Description and Severity.
    /// </summary>
    public string IconName { get; set; } = "Alert";
    public bool IsDismissible { get; set; } = true;

    public void Dispose()
    {
    }
}

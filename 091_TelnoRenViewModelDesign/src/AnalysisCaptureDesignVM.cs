/*
 * Builds a fixed, two-level tree of sample capture sources, each carrying sample problem
 * heuristics, and exposes its top level read-only. The constructor first fills a SourceList of
 * device sources. It then attaches that list to one top-level source in an ObservableCollection
 * and wraps the collection. The remaining members are constants, initializer defaults or
 * auto-properties, and the commands are never assigned, so they stay null.
 */
namespace TelnoRen.ViewModel.Design;

using System.Collections.ObjectModel;
using DynamicData;

using MelraLin.WpfFramework.Commands;
using MelraLin.Utils.Types;
using MelraLin.MotionCatalyst.DomainModel.Protocol;
using ReactiveUI;
using TelnoRen.Model.Interfaces;
using TelnoRen.ViewModel.Design.Analysis;
using TelnoRen.ViewModel.Design.DebugViewer;
using TelnoRen.ViewModel.Interfaces;
using TelnoRen.ViewModel.Interfaces.Analysis;
using TelnoRen.ViewModel.Interfaces.Analysis.DataVisuals;
using TelnoRen.ViewModel.Interfaces.Assessment;
using TelnoRen.ViewModel.Interfaces.Capture;
using System;
using System.Reactive.Subjects;
using System.Windows.Input;
using static System.Net.Mime.MediaTypeNames;

public sealed class AnalysisCaptureDesignVM : ReactiveObject, IAnalysisCaptureVM
{
    public AnalysisCaptureDesignVM()
    {
        // These two device entries, "Force Plate" and "Pressure Pad", are not exposed directly;
        // they become the DevicesSourceList of the "Sensor Plate" source below, giving the nested
        // level.
        var captureModelSourcesList = new SourceList<ICaptureModelSourceWithConnection>();
        captureModelSourcesList.Add(new CaptureModelSourceVMDesign(
            new ICaptureModelProblemHeuristic[]{

                new ProblemHeuristicDesign(){
                    Description = "Not receiving data",
                    Severity = Model.Interfaces.SeverityEnum.Warning
                },
                new ProblemHeuristicDesign(){
                    Description = "Not connected",
                    Severity = Model.Interfaces.SeverityEnum.Error
                },
        })
        {
            Name = "Force Plate"
        });

        captureModelSourcesList.Add(new CaptureModelSourceVMDesign(new ICaptureModelProblemHeuristic[]{

                new ProblemHeuristicDesign(){
                        Description = "Not connected",
                        Severity = Model.Interfaces.SeverityEnum.Error
                },
            })
        {
            Name = "Pressure Pad"
        });

        // Top level: "Sensor Plate" with one warning and the nested devices, then "Video" with one
        // error, in that order.
        var captureModelSources = new ObservableCollection<ICaptureModelSource>();

        captureModelSources.Add(new CaptureModelSourceVMDesign(new ICaptureModelProblemHeuristic[]{

                new ProblemHeuristicDesign(){
                    Description = "Not receiving data",
                    Severity = Model.Interfaces.SeverityEnum.Warning,
                },
        })
        {
            Name = "Sensor Plate",
            DevicesSourceList = captureModelSourcesList
        });

        captureModelSources.Add(new CaptureModelSourceVMDesign(new ICaptureModelProblemHeuristic[]{

                new ProblemHeuristicDesign(){
                        // The message is literal sample text; nothing computes the percentage or
                        // the frame counts.
                        Description = "Dropping frames, 190/2000 frames dropped (X%)",
                        Severity = Model.Interfaces.SeverityEnum.Error
                },
            })
        {
            Name = "Video"
        });

        // The wrapper reflects its inner collection, but no reference to captureModelSources is
        // kept after the constructor, so the exposed list stays at two items.
        this.CaptureModelSources = new ReadOnlyObservableCollection<ICaptureModelSource>(captureModelSources);

        this.CaptureOptions = new CaptureOptionsDesignVM();
    }

    public double FillBufferProgress { get; } = 0.5; // 0.0 to 1.0

    public bool CanEnable { get; set; }
    public bool CanManualTrigger { get; private set; }
    public bool IsArmButtonChecked { get; set; }
    /// <summary>
    /// Same 0.0 to 1.0 scale as FillBufferProgress: 0.7 shows gathering 70% done, and the arc is
    /// shown half full.
    /// </summary>
    public double GatherProgress { get; } = 0.7;
    public double ArcProgress { get; } = 0.5;
    public bool ShowArc { get; } = true;

    /// <summary>
    /// These command properties are never assigned here, so bindings receive null.
    /// </summary>
    public ICommand ManualTriggerCommand { get; private set; }
    public ICommand CountdownTriggerCommand { get; private set; }
    public ICommand ToggleArmCommand { get; private set; }

    public ITakeCaptureVM ActiveCaptureVM { get; private set; }

    public bool ShowCaptureProgress { get; set; }

    public double FillBufferDurationRemainingSeconds { get; private set; }

    public bool IsReadyToCapture { get; private set; }

    /// <summary>
    /// The "3s" text matches BufferingSecondsRemaining of 3, but the two values are not linked;
    /// changing one leaves the other as it was.
    /// </summary>
    public string CaptureInfoText { get; set; } = "Buffering 3s";

    public string State { get; private set; }

    public ReadOnlyObservableCollection<ICaptureModelSource> CaptureModelSources { get; }

    public TrafficLightStateEnum TrafficLightState { get; set; } = TrafficLightStateEnum.Ready;

    /// <summary>
    /// Declared for the interface and never raised by this class.
    /// </summary>
    public event Action ShowSwitchStudentOrGroupDropdownEvent;

    public ICaptureOptionsVM CaptureOptions { get; }

    public bool ShowCaptureInfoText { get; set; }
    public bool ShowSelectSportButton { get; set; }
    public bool ShowManualTriggerButton { get; set; }

    public ICaptureCountdownTriggerVM CountdownTriggerVM { get; set; }

    public ICommand ToggleTrafficLightExpandedCommand { get; private set; }

    public bool IsTrafficLightExpanded { get; set; } = true;

    public bool HasBlockingError { get; set; }
    /// <summary>
    /// HasAnyProblem starts true and HasBlockingError starts false; neither is derived from the
    /// severities of the sample heuristics.
    /// </summary>
    public bool HasAnyProblem { get; set; } = true;

    public ICommand ToggleShowTechnicalDetailsCommand { get; private set; }

    public bool ShowTechnicalDetails { get; set; } = true;

    public int BufferingSecondsRemaining { get; set; } = 3;
    public Handedness? HandednessOverride { get; set; } = null;

    /// <summary>
    /// Empty, so calling it any number of times has no effect.
    /// </summary>
    public void Dispose()
    {
    }
}

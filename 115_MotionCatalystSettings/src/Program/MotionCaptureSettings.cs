using MelraLin.MotionCatalyst.DomainModel.Analysis;
using MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals.MotionCapture;

namespace MotionCatalyst.Settings.Program;

/// <summary>
/// Pose inference settings; constructor values are the defaults when they are absent from the saved
/// file.
/// </summary>
public sealed class MotionCaptureSettings : SettingsFile<MotionCaptureSettings>
{
    public MotionCaptureSettings()
    {
        ShowMotionCaptureLive = false;
        ShowMotionCapturePlayback = false;

        // Default of 12.
        BatchSize = 12;

        // Both thresholds default to 0.7.
        DetectionConfidenceThreshold = 0.7f;
        JointConfidenceThreshold = 0.7f;
        MotionCaptureTools = new();

        // TensorRT by default, with FP16 off; either model can override the provider through its
        // own ModelInferenceSettings.
        ExecutionProvider            = ExecutionProviderEnum.TensorRT;
        TensorRTUseFP16              = false;
        PersonDetectModelSettings    = new();
        PoseModelSettings            = new();
        PersonDetectModel            = PersonDetectModelEnum.Nano;
        PreprocessingStrategy        = PreprocessingStrategyEnum.Auto;
    }

    public int BatchSize { get; set; }

    public PreprocessingStrategyEnum PreprocessingStrategy { get; set; }

    public float DetectionConfidenceThreshold { get; set; }

    public float JointConfidenceThreshold { get; set; }

    public bool ShowMotionCaptureLive { get; set; }

    public bool ShowMotionCapturePlayback { get; set; }

    public MotionCaptureToolsSettings MotionCaptureTools { get; set; }

    /// <summary>
    /// Which hardware execution provider to use for model inference.
    /// </summary>
    public ExecutionProviderEnum ExecutionProvider { get; set; }

    /// <summary>
    /// When <see cref="ExecutionProviderEnum.TensorRT"/> is active, controls whether FP16
    /// half-precision inference is used.
    /// </summary>
    public bool TensorRTUseFP16 { get; set; }

    /// <summary>Per-model inference settings for the person-detect model.</summary>
    public ModelInferenceSettings PersonDetectModelSettings { get; set; }

    /// <summary>Per-model inference settings for the pose model.</summary>
    public ModelInferenceSettings PoseModelSettings { get; set; }

    /// <summary>
    /// Which model variant to use for person detection.
    /// </summary>
    public PersonDetectModelEnum PersonDetectModel { get; set; }

    public sealed class MotionCaptureToolsSettings
    {
        public MotionCaptureToolsSettings()
        {
            IsSkeletonChecked = false;
            IsCenterOfMassChecked = false;
        }

        public bool IsSkeletonChecked { get; set; }

        public bool IsCenterOfMassChecked { get; set; }

    }

    /// <summary>
    /// Per-model inference settings: an optional execution-provider override.
    /// </summary>
    public sealed class ModelInferenceSettings
    {
        /// <summary>
        /// When set, overrides <see cref="MotionCaptureSettings.ExecutionProvider"/> for this model only.
        /// </summary>
        public ExecutionProviderEnum? OverrideExecutionProvider { get; set; }
    }
}

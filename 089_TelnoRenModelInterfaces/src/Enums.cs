namespace TelnoRen.Model.Interfaces
{
    /// <summary>
    /// Explicit values pin the numeric meaning if these are stored or compared as integers.
    /// </summary>
    public enum SystemStateEnum
    {
        Initialized = 0,
        Playback = 1,
        Capture = 2,

        // Names the 110 state/work models and Gui use for the same states (ISystemStateModel
        // implementer SystemStateModel): no take open, a take open for review, a capture under
        // way. ToString may print an alias.
        NoSession = Initialized,
        Idle = Playback,
        Replay = Playback,
        PreparingToCapture = Capture,
        Record = Capture,
        Running = Capture,
        Live = Capture,

        /// <summary>
        /// A pinned take beside the capture (data boxes in Pinned mode); set by no model.
        /// </summary>
        Pinned = 3,

        // Names the 110 Analysis settings models use for the same states (NO_TAKE/REVIEW/LIVE of
        // MotionCaptureSettingsModel, None of MotionCaptureCoMSettingsModel, LiveAnalyzing/Starting
        // of ForceVectorSettingsModel/UserWeightModel). ToString may print an alias.
        None = Initialized,
        NO_TAKE = Initialized,
        REVIEW = Playback,
        LIVE = Capture,
        LiveAnalyzing = Capture,
        Starting = Capture,

        /// <summary>
        /// Live view with the capture stopped (ForceVectorSettingsModel shows it with the live
        /// flag, apart from Playback); set by no model.
        /// </summary>
        Stopped = 4,

        // 071 HotKeyVM: the state with no session (global hotkeys only, capture may start from it).
        // ToString may print the alias.
        Exit = Initialized,

        /// <summary>
        /// Live buffering before a capture (071 Assessment/AssessmentVM, 021 AnalysisModeVM keep the
        /// view mode apart from Capture); set by no model.
        /// </summary>
        Buffering = 5,

        /// <summary>
        /// An assessment under way (071 Assessment/SelectActivityVM); set by no model.
        /// </summary>
        Assessing = 6
    }

    public enum ViewPort
    {
        A = 0,
        B = 1
    }
}

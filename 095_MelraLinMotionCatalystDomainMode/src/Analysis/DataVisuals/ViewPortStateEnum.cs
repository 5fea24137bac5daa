namespace MelraLin.MotionCatalyst.DomainModel.Analysis.DataVisuals
{
    /// <summary>
    /// Which viewport a state refers to. Unknown is value 0, so an unset value never maps to a real
    /// viewport.
    /// </summary>
    public enum ViewPortStateEnum
    {
        Unknown,
        AnalysisA,
        AnalysisB,
        Live,
        // Names the analysis and playback code uses for the same viewports (aliases).
        None = Unknown,
        A = AnalysisA,
        B = AnalysisB,
        PlaybackA = AnalysisA,
        PlaybackB = AnalysisB
    }

}

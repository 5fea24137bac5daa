namespace TelnoRen.ViewModel.Interfaces;

/// <summary>
/// Layout modes of the analysis screen; the trailing comments say how many status panels and swings
/// each shows.
/// </summary>
public enum MultiViewModeEnum 
{
    SingleSwing,                // One statusPanel & one swing
    TwoSwing,                   // Two statusPanel & two swings
    /// <summary>
    /// The JustVideo variants drop the data graph and comparison selector of the matching mode.
    /// </summary>
    SingleSwingJustVideo,       // One statusPanel, one swing No Data Graph / comparison Selector
    TwoSwingJustVideo,          // Two statusPanel, two swings No Data Graph/Comparison selector
    LaunchMonitorView,          // Launch monitor only 
    LargeDataBox,               // Large data box with two swings
    VideoOverlayMode,           // Video overlay mode
    Detailed,                   // Detailed view mode
    LargeDataBoxJustVideo       // Large data box with just video (no data boxes)

}

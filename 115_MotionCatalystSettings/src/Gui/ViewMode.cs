namespace MotionCatalyst.Settings.Gui
{
    public enum ViewMode
    {
        /// <summary>
        /// Undefined is value 0 and is the default.
        /// </summary>
        Undefined,
        SingleSwing, //Data centric view of a single swing
        Compare, //Data centric, all data, specifically setup for comparing the data of two swings (same horizontal space, etc.)
        DataCentric,
        Overlay,
        Detailed,
        // Main window modes 110 Entries/AnalysisEntryGraphMultipleForces tests for.
        Analysis = 6,
        Video = 7,
        // Names 110 FeatureFlags/Categories/DataBoxLayoutFlagsModel uses. ToString may print an alias.
        SingleView = SingleSwing,
        DataCentricView = DataCentric,
        CompareView = Compare,
        DetailedView = Detailed,
        OverlayView = Overlay
    }
}

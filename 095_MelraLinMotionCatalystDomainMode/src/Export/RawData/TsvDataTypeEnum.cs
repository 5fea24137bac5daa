using System;

namespace MelraLin.MotionCatalyst.DomainModel.Export.RawData
{
    /// <summary>
    /// Bits start at 1 &lt;&lt; 1. Bit 0 is unused and None is 0.
    /// </summary>
    [Flags]
    public enum TsvDataTypeEnum
    {
        None = 0,
        Force = 1 << 1,
        Pressure = 1 << 2,
        LaunchMonitor = 1 << 3,
        KeyMetrics = 1 << 4,
        GolfFacts = 1 << 5,
        CoPDistribution = 1 << 6,
        Bookmarks = 1 << 7,
        PressureData = 1 << 8,
        CoPVelocity = 1 << 9,
        VerticalForceByPressure = 1 << 10,
        Video = 1 << 11,
        Metadata = 1 << 12,
        DeviceLayout = 1 << 13,
        /// <summary>
        /// RawData leaves out KeyMetrics and PressureData. Both are added back only in All.
        /// </summary>
        RawData = Force | Pressure | LaunchMonitor | GolfFacts | CoPDistribution | Bookmarks
            | CoPVelocity | VerticalForceByPressure | Video | Metadata | DeviceLayout,
        All = RawData | KeyMetrics | PressureData,
        // 110 Export/RawData/TsvDataExporter. ToString may print an alias.
        ForceData = Force,
        // 021 Dialogs/ExportDataDialogVM's names for its three data options (raw data, key metrics,
        // pressure data). ToString may print an alias.
        AllRawData = RawData,
        AllKeyMetrics = KeyMetrics,
        ClubPresetData = PressureData,
        // 071 Library/ExplorerMenuVM's explorer export (with the single key metrics file): every kind above; this
        // enum holds no computed-only kinds to leave out. ToString may print an alias.
        AllNonComputed = All
    }
}

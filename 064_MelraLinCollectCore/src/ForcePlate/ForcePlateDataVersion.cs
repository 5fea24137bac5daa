namespace MelraLin.Collect.Core.ForcePlate
{
    /// <summary>
    /// Firmware data versions; each value selects the matching channel layout in
    /// ForcePlateDataChannels.
    /// </summary>
    public enum ForcePlateDataVersion
    {
        /// <summary>V1 of the data with GenGo fw 1.9 installed.</summary>
        V0,

        /// <summary>v2 of the data with GenGo fw 2.0 +</summary>
        V1,
        
        /// <summary>v3 of the data with forces and moments converted by firmware.</summary>
        V2,
    }
}

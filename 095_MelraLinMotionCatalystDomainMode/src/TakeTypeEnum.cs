namespace MelraLin.MotionCatalyst.DomainModel
{
    /// <summary>
    /// Origin of a take. CreatedLocal is 0 and the default.
    /// </summary>
    public enum TakeTypeEnum
    {
        CreatedLocal,
        ImportedFromTake,
        ImportedVideo,
        ImportedFromWebsite,
        ImportedFromV1,
        ImportedFromJC,
        // A take calculated from other takes (110 Entries/AnalysisEntryPelviRa).
        Derived = 6,
    }
}

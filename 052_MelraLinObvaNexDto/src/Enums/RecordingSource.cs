namespace MelraLin.ObvaNex.Dto.Enums
{
    /// <summary>
    /// Where a recording came from.
    /// </summary>
    public enum RecordingSource
    {
        Community = 0,
        PromotionalOffer = 1,
        Store = 2
    }
}

namespace MelraLin.ObvaNex.Dto.Enums
{
    /// <summary>
    /// Where a recording came from.
    /// </summary>
    public enum RecordingSource
    {
        Community = 0,
        PromotionalOffer = 1,
        Store = 2,
        // Sources the recording explorer of TelnoRen.ViewModel (071 ObvaNexExplorerVM) lists apart:
        // swings from the cloud recorder and tour swings (new values).
        CloudRecorder = 3,
        GolfTour = 4,
    }
}

namespace MelraLin.MotionCatalyst.DomainModel.DataSharing.Collect
{
    /// <summary>
    /// Values start at 1, so 0 means neither stage.
    /// </summary>
    public enum StageEnum
    {  
        Exported = 1,
        Uploaded = 2,
        // The name 110 Entities/Takes/TakeCollectExtensions uses when a take is picked for sharing.
        Extracted = Exported
    }
}

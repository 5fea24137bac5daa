namespace MelraLin.MotionCatalyst.DomainModel.Analysis.FootPrints
{
    /// <summary>
    /// NotAvailable is 0 and the default, so a stance with no computed orientation reads as
    /// NotAvailable.
    /// </summary>
    public enum StanceOrientation
    {
        NotAvailable,
        Neutral,
        Closed,
        Open,
        // Depth-based orientations the stance samples set: the front foot clearly ahead (Front) or
        // behind (Back) beyond the neutral depth tolerance.
        Back,
        Front
    }
}

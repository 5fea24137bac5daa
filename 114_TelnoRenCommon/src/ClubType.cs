namespace TelnoRen.Common
{
    // IMPORTANT: ClubType Natural Ordering is the UI order
    public enum ClubType
    {
        /// <summary>
        /// Values number from 0, so an unset ClubType reads as Driver, not None.
        /// </summary>
        Driver,
        Wood,
        Hybrid,
        Iron,
        Wedge,
        Putter,
        Other,
        None
    }
}

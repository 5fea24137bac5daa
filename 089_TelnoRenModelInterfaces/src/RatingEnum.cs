/*
 * Rating scale from unrated up to three stars.
 */
namespace TelnoRen.Model.Interfaces
{
    public enum RatingEnum
    {
        /// <summary>
        /// Zero is the enum default, so an unset rating reads as Unrated.
        /// </summary>
        Unrated = 0,
        OneStar,
        TwoStars,
        ThreeStars
    }
}

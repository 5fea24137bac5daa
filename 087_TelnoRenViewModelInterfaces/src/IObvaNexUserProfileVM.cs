using System;

namespace TelnoRen.ViewModel.Interfaces
{
    /// <summary>
    /// User's profile
    /// </summary>
    public interface IObvaNexUserProfileVM
    {
        /// <summary>
        /// Get user's birth date
        /// </summary>
        DateTime? BirthDate { get; }

        /// <summary>
        /// Gets user's city, town or locality name
        /// </summary>
        string CityTownLocality { get; }

        /// <summary>
        /// Gets user's email
        /// </summary>
        string Email { get; }

        /// <summary>
        /// Gets user's first name
        /// </summary>
        string FirstName { get; }

        /// <summary>
        /// Gets user's formatted name
        /// </summary>
        string FormattedName { get; }

        /// <summary>
        /// Gets user's gender
        /// </summary>
        string Gender { get; }

        /// <summary>
        /// Gets user's handicap
        /// </summary>
        decimal? Handicap { get; }

        /// <summary>
        /// Gets user's height
        /// </summary>
        decimal? Height { get; }

        /// <summary>
        /// Gets user's last name
        /// </summary>
        string LastName { get; }

        /// <summary>
        /// Gets mobile phone number
        /// </summary>
        string MobilePhone { get; }

        /// <summary>
        /// URL to the user's profile image or null if not found
        /// </summary>
        string ProfilePictureUrl { get; }

        /// <summary>
        /// URL to the user's profile thumbnail image or null if not found
        /// </summary>
        string ThumbnailUrl { get; }

        /// <summary>
        /// The unique user ID on ObvaNex or -1 if unknown
        /// </summary>
        int UserId { get; }
    }
}

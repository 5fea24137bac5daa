/*
 * A user profile as received from the online service: an id, names, a country code, a picture URL
 * and its thumbnails.
 */
namespace TelnoRen.Licensing.Core.Api.Online
{
    public class OnlineUserProfileDto
    {
        /// <summary>
        /// Leaves every property at its default so the object can be filled in property by
        /// property.
        /// </summary>
        public OnlineUserProfileDto()
        {

        }

        /// <summary>
        /// Sets only the id, names and picture URL. CountryIsoCode2 and ProfilePictureThumbnails
        /// stay null.
        /// </summary>
        public OnlineUserProfileDto(int userId, string firstName, string lastName, string profilePictureUrl)
        {
            UserId = userId;
            FirstName = firstName;
            LastName = lastName;
            ProfilePictureUrl = profilePictureUrl;
        }

        public int UserId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string ProfilePictureUrl { get; set; }
        public string CountryIsoCode2 { get; set; }
        public OnlineThumbnailDto[] ProfilePictureThumbnails { get; set; }
    }
}

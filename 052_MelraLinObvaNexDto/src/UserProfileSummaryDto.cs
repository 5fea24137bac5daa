/*
 * Brief user view, used by SignUpResultDto and UserRecordingRelationDto, with id, name, picture
 * and country.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class UserProfileSummaryDto
    {
        public UserProfileSummaryDto() {}

        /// <summary>
        /// CountryIsoCode2 and ProfilePictureThumbnails are not constructor parameters and stay
        /// null until assigned.
        /// </summary>
        public UserProfileSummaryDto(int userId, string firstName, string lastName, string profilePictureUrl)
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

        public ThumbnailDto[] ProfilePictureThumbnails { get; set; }
    }
}

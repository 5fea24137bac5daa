/*
 * Bundles the profile and password needed to register a user; both stay null with the empty
 * constructor.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class CreateUserDto
    {
        public UserProfileDto UserProfile { get; set; }
        public string Password { get; set; }

        public CreateUserDto()
        {
        }

        public CreateUserDto(UserProfileDto userProfile, string password)
        {
            UserProfile = userProfile;
            Password = password;
        }
    }
}

/*
 * Returns the profile of a registered user; the empty constructor leaves UserProfile null.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class CreateUserSuccessDto
    {
        public UserProfileDto UserProfile { get; set; }

        public CreateUserSuccessDto()
        {
        }

        public CreateUserSuccessDto(UserProfileDto userProfile)
        {
            UserProfile = userProfile;
        }
    }
}

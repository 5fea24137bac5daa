/*
 * Value type holding the profile picture URL from a user update.
 */
namespace MelraLin.ObvaNex.Client.Api.User
{
    public struct UpdateUserResult
    {
        public string ProfilePictureUrl { get; set; }
    }
}

/*
 * Carries a user name and password for sign-in.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class SignInDto
    {
        public string Password { get; set; }
        public string UserName { get; set; }
    }
}

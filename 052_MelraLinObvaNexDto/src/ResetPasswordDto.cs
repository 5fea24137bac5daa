/*
 * Carries the email address for a password reset request.
 */
namespace MelraLin.ObvaNex.Dto
{
    public class ResetPasswordDto
    {
        public string Email { get; set; }
    }
}

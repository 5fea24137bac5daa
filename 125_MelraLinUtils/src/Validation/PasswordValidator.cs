/*
 * Checks a password and returns flags that describe what is wrong with it, or None.
 */
using MelraLin.Utils.Extensions;

namespace MelraLin.Utils.Validation
{
    public class PasswordValidator
    {
        public static PasswordValidationErrorType GetPasswordValidationErrors(string password)
        {
            PasswordValidationErrorType result = PasswordValidationErrorType.None;

            if (string.IsNullOrWhiteSpace(password))
            {
                return PasswordValidationErrorType.Empty;
            }

            // Any length outside 8 to 1024 characters adds the Length flag; whitespace-only input
            // has already returned Empty above.
            if (password.Length < 8 || password.Length > 1024)
            {
                result |= PasswordValidationErrorType.Length;
            }           

            return result;
        }
    }
}

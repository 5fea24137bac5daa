using System;

namespace MelraLin.Utils.Extensions
{
    /// <summary>
    /// What is wrong with a password; None when it passes. A flags value, so several checks can be
    /// reported at once.
    /// </summary>
    [Flags]
    public enum PasswordValidationErrorType
    {
        None = 0,
        Empty = 1,
        Length = 2,
    }
}

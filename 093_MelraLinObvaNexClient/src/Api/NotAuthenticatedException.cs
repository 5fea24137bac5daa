using System;

namespace MelraLin.ObvaNex.Client.Api
{
    /// <summary>
    /// Raised when a call needs a signed-in user and the session is not (or no longer)
    /// authenticated.
    /// </summary>
    public class NotAuthenticatedException : Exception
    {
    }
}

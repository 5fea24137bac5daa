using System;

namespace MeXCore
{
    /// <summary>
    /// Thrown when the session player is asked for something its current state does not allow.
    /// </summary>
    [Serializable]
    public class MxIllegalPlayerStateException : Exception
    {
        public MxIllegalPlayerStateException(string message)
            : base(message)
        {
        }
    }
}

using System;

namespace ZalreTro
{
    /// <summary>
    /// Exception thrown when transformation converter can not convert frame of 
    /// source frame size into frame of destination frame size.
    /// </summary>
    public class MxWrongFrameSizeException : Exception
    {
        /// <summary>
        /// Thrown when a frame of the source size cannot be converted into a frame of the
        /// destination size.
        /// </summary>
        public MxWrongFrameSizeException(string msg, Exception e)
            : base(msg, e)
        {
        }

        public MxWrongFrameSizeException(string msg)
            : base(msg)
        {
        }
    }
}

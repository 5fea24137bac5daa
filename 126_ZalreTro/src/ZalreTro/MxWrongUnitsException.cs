using System;

namespace ZalreTro
{
    /// <summary>
    /// Exception is thrown if some unit conversion can not be performed.
    /// </summary>
    public class MxWrongUnitsException : Exception
    {
        /// <summary>
        /// Thrown when a unit conversion cannot be performed.
        /// </summary>
        public MxWrongUnitsException(string msg, Exception e)
            : base(msg, e)
        {
        }

        public MxWrongUnitsException(string msg)
            : base(msg)
        {
        }
    }
}

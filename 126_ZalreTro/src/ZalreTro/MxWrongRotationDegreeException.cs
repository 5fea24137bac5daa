using System;

namespace ZalreTro
{
    /// <summary>
    /// Exception thrown when new transformation can not be obtained with given arguments.
    /// </summary>
    public class MxWrongRotationDegreeException : Exception
    {
        /// <summary>
        /// Used by addTransformation for angles that are not multiples of 90 degrees.
        /// </summary>
        public MxWrongRotationDegreeException(string msg, Exception e)
            : base(msg, e)
        {
        }
    }
}

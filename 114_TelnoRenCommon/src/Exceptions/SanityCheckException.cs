/*
 * Exception type for failed internal consistency checks; the parameterless constructor supplies a
 * default message, and an inner exception is optional.
 */
using System;

namespace TelnoRen.Common.Exceptions
{
    public class SanityCheckException : Exception
    {
        public SanityCheckException()
            : this("Sanity check of values failed. This indicates an error in the implementation.")
        {
            
        }

        public SanityCheckException(string message, Exception e = null)
            : base(message, e)
        {

        }
    }
}

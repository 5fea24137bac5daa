/*
 * Abstract exception base whose Message begins with the Prefix each subclass supplies; subclasses
 * only pass the message through and override Prefix.
 */
using System;
using System.Diagnostics;

namespace TelnoRen.Common.Exceptions
{
    public abstract class BaseCustomException : Exception
    {
        #region Constructor
        [DebuggerStepThrough]
        protected BaseCustomException(string message) : base(message)
        {
        }

        [DebuggerStepThrough]
        protected BaseCustomException(string message, Exception innerException) : base(message, innerException)
        {
        }
        #endregion

        #region Data Members

        public override string Message
        {
            get
            {
                if (Prefix.Length > 0)
                {
                    // Stripping any copies first keeps the prefix from doubling: with prefix "X: "
                    // and message "X: bad" the result is "X: bad"; copies deeper in the message
                    // are removed too.
                    return Prefix + base.Message.Replace(Prefix, "");
                }

                return base.Message;
            }
        }

        public abstract string Prefix { get; }
        #endregion
    }
}
